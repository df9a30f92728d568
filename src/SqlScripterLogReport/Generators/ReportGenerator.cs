/*
 * Template that turns comparison result files into a report. Process searches a directory
 * recursively, case-insensitively, for files matching a glob, writes two headers, then scans each
 * file and passes its lines to abstract callbacks that subclasses render. Once a line starting
 * with "------" appears, that line and every later one go to Summary. Before that, a "- |" line
 * and the two lines after it go to DiffLine. Other lines that start with whitespace followed by a
 * non-space, or with a dash, go to Line unless they are marked OK.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlScripterLogReport.Generators
{
  public abstract class ReportGenerator : IDisposable
  {
    /// <summary>
    /// The match is anchored at the end of the full path, e.g. "sp.Sales.Result.txt" yields the
    /// database "Sales"; files that don't match are skipped.
    /// </summary>
    private readonly Regex resultsFileRegex =
      new Regex("([^.]+)\\.([^.]+)\\.Result\\.txt$", RegexOptions.Compiled);

    protected abstract void DiffLine(string databaseName, string line);

    protected abstract void Summary(string databaseName, string line);

    protected abstract void Header(string text);

    protected abstract void Line(string databaseName, string line);

    protected abstract void Title(string databaseName, string title);

    public abstract void Dispose();

    public void Process(string inputPath, string glob)
    {
      var dirInfo = new DirectoryInfo(inputPath);
      FileInfo[] finfo = dirInfo.GetFiles(glob,
        new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive, RecurseSubdirectories = true });
      Header("Directorio buscado: " + dirInfo.FullName);
      Header($"Archivos encontrados {glob}: " + finfo.Length);
      foreach (var fileSystemInfo in finfo)
      {
        GenerateCompareSummary("Resumen", fileSystemInfo);
      }
    }

    private bool TryGetDatabaseNameFromResultsFile(string filename, out string databaseName)
    {
      var m = resultsFileRegex.Match(filename);
      if (m.Success == false)
      {
        databaseName = null;
        return false;
      }

      databaseName = m.Groups[2].Value;
      return true;
    }

    private void GenerateCompareSummary(string title, FileSystemInfo fileSystemInfo)
    {
      var fileLines = File.ReadLines(fileSystemInfo.FullName).ToArray();
      // OK lines have either a tab-delimited OK cell or a trailing OK, and they are left out of
      // the report.
      var equalsRegex = new Regex("^\\s\\S.+(\\tOK\\s*\\t|\\sOK$)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
      var diffRegex = new Regex(@"^-\s*\|\s*$");
      var relevantRegex = new Regex(@"^(?:\s\S|-)");
      if (!TryGetDatabaseNameFromResultsFile(fileSystemInfo.FullName, out var databaseName))
        return;
      Title(databaseName, title);
      // Once set, this flag is never cleared, so the rest of the file is summary.
      bool startCounting = false;
      int toCount = 0;
      foreach (var line in fileLines)
      {
        if (line.StartsWith("------"))
        {
          startCounting = true;
        }

        if (startCounting)
        {
          Summary(databaseName, line);
        }
        else if (diffRegex.IsMatch(line))
        {
          DiffLine(databaseName, line);
          // The two lines after a diff marker are also reported as diff lines, whatever their
          // content.
          toCount = 2;
        }
        else if (toCount-- > 0)
        {
          DiffLine(databaseName, line);
        }
        else if (!equalsRegex.IsMatch(line) && relevantRegex.IsMatch(line))
        {
          Line(databaseName, line);
        }
      }
    }
  }
}
