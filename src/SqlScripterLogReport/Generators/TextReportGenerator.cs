/*
 * Writes the report as plain text: headers framed by rules of equals signs, titles wrapped in
 * asterisks, and every line written as "database - text". An existing output file is deleted
 * first, and the writer is closed in Dispose.
 */
using System.IO;

namespace SqlScripterLogReport.Generators
{
  public class TextReportGenerator : ReportGenerator
  {
    private readonly StreamWriter newDoc;

    public TextReportGenerator(string outputPath, string filename)
    {
      var path = Path.Combine(outputPath, filename);
      if (File.Exists(path))
        File.Delete(path);
      newDoc = new StreamWriter(Path.Combine(outputPath, filename));
    }


    /// <summary>
    /// Diff and summary lines get no format of their own in this generator.
    /// </summary>
    protected override void DiffLine(string databaseName, string line)
    {
      Line(databaseName, line);
    }

    protected override void Summary(string databaseName, string line)
    {
      Line(databaseName, line);
    }

    protected override void Header(string text)
    {
      newDoc.WriteLine("============================");
      newDoc.WriteLine(text);
      newDoc.WriteLine("============================");
    }

    protected override void Line(string databaseName, string line)
    {
      newDoc.WriteLine(databaseName + " - " + line);
    }

    protected override void Title(string databaseName, string title)
    {
      newDoc.WriteLine("** " + databaseName + " - " + title + " **");
    }

    public override void Dispose()
    {
      newDoc.Dispose();
    }
  }
}
