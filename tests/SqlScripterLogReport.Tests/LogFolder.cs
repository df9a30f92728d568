using System;
using System.IO;
using ClosedXML.Excel;
using Xunit;

// ClosedXML measures text through libgdiplus; the tests keep to one thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SqlScripterLogReport.Tests
{
  /// <summary>
  /// A temporary folder of result logs, removed when the test is done.
  /// </summary>
  public abstract class LogFolder : IDisposable
  {
    protected readonly string Folder = Directory.CreateTempSubdirectory("logreport").FullName;

    protected void WriteLog(string relativePath, params string[] lines)
    {
      var path = Path.Combine(Folder, relativePath);
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllLines(path, lines);
    }

    protected string[] ReadReport(string filename)
    {
      return File.ReadAllLines(Path.Combine(Folder, filename));
    }

    protected static object[] RowValues(IXLWorksheet sheet, int row, int width)
    {
      var values = new object[width];
      for (var col = 1; col <= width; col++)
        values[col - 1] = sheet.Cell(row, col).Value;
      return values;
    }

    public void Dispose()
    {
      Directory.Delete(Folder, true);
    }
  }
}
