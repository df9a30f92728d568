/*
 * Runs the program through its own entry point, capturing console output, against a temporary
 * folder of result logs written by the base class. It then checks what was printed, the text
 * summary and the two worksheets of the workbook. Run swaps Console.Out around the call and puts
 * it back afterwards, because the process has a single console writer.
 */
using System;
using System.IO;
using ClosedXML.Excel;
using SqlScripterLogReport.Generators;
using Xunit;

namespace SqlScripterLogReport.Tests
{
  /// <summary>
  /// Each job runs through the program's own entry point, as a user starts it.
  /// </summary>
  public class JobTests : LogFolder
  {
    /// <summary>
    /// Returns the captured output split into lines, with blank lines dropped, so the assertions
    /// compare only lines that have text.
    /// </summary>
    private static string[] Run(params string[] args)
    {
      // The current writer is kept so that it can be restored once the program returns.
      var console = Console.Out;
      var output = new StringWriter();
      Console.SetOut(output);
      try
      {
        // Main is static, so the target is null. The args array is wrapped in an object[] so that
        // it arrives as Main's single string[] parameter.
        typeof(ReportGenerator).Assembly.EntryPoint.Invoke(null, new object[] { args });
      }
      finally
      {
        // This runs in finally so that a throwing run still leaves later tests writing to the real
        // console.
        Console.SetOut(console);
      }

      return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void Start_WithoutFolder_PrintsBannerThenUsage()
    {
      var output = Run();

      // With no folder argument, the expected output is just two lines: the banner and then the
      // usage text.
      Assert.Equal(new[] { "SqlScripterLogReport v1.0.0.0 - SqlScripterLogReport", "Uso: SqlScripterLogReport <path>" },
        output);
    }

    [Fact]
    public void MetadataLogs_GiveTextAndWorkbookSummaries()
    {
      // The log sits two folders deep, and the expected count of 1 shows that it is still found.
      // "Sales" comes from the file name and prefixes every kept line.
      WriteLog(Path.Combine("servers", "one", "Metadata.Sales.Result.txt"),
        "Comparing Sales",
        "-Tables",
        " [dbo].[Customers]\tOK\t 1,234 1,234",
        " [dbo].[Orders]\tDIFFERENT\t 3,000 2,990",
        " Orphans\tMISSING",
        "- |",
        " CREATE TABLE a",
        " CREATE TABLE b",
        "------ Totales",
        " [dbo].[Customers]\tOK",
        "Tablas: 3");

      var output = Run(Folder);

      // The last printed line names the workbook file.
      Assert.Equal("\tMetadataCompare_summary.xlsx", output[^1]);
      // The Customers line in the first section, marked OK with matching counts, is missing. The
      // OK line after "------ Totales" is kept.
      Assert.Equal(new[]
      {
        "============================",
        "Directorio buscado: " + Folder,
        "============================",
        "============================",
        "Archivos encontrados Metadata*.Result.txt: 1",
        "============================",
        "** Sales - Resumen **",
        "Sales - -Tables",
        "Sales -  [dbo].[Orders]\tDIFFERENT\t 3,000 2,990",
        "Sales -  Orphans\tMISSING",
        "Sales - - |",
        "Sales -  CREATE TABLE a",
        "Sales -  CREATE TABLE b",
        "Sales - ------ Totales",
        "Sales -  [dbo].[Customers]\tOK",
        "Sales - Tablas: 3"
      }, ReadReport("MetadataCompare_summary.txt"));

      using var workbook = new XLWorkbook(Path.Combine(Folder, "MetadataCompare_summary.xlsx"));
      var summary = workbook.Worksheet("Resumen");
      Assert.Equal("Directorio buscado: " + Folder, summary.Cell(1, 1).Value);
      Assert.Equal("Archivos encontrados Metadata*.Result.txt: 1", summary.Cell(2, 1).Value);
      // After the two header rows, the Resumen sheet holds only a marker row and the lines from
      // "------ Totales" on.
      Assert.Equal(new object[] { "Sales", "Resumen" }, RowValues(summary, 3, 2));
      Assert.Equal(new object[] { "Sales", "------ Totales" }, RowValues(summary, 4, 2));
      Assert.Equal(new object[] { "Sales", " [dbo].[Customers]\tOK" }, RowValues(summary, 5, 2));
      Assert.Equal(new object[] { "Sales", "Tablas: 3" }, RowValues(summary, 6, 2));
      Assert.True(summary.Cell(7, 1).IsEmpty());

      var report = workbook.Worksheet("Reporte");
      Assert.Equal("Reporte", report.Table("Reporte").Name);
      Assert.Equal(
        new object[] { "Database", "Type", "Owner", "Object", "Status 1", "Status 2", "Value 1", "Value 2" },
        RowValues(report, 1, 8));
      // "[dbo].[Orders]" splits into owner and object, and "-Tables" becomes the section. "3,000"
      // is read as the number 3000.
      Assert.Equal(new object[] { "Sales", "Tables", "dbo", "Orders", "DIFFERENT", "", 3000.0, 2990.0 },
        RowValues(report, 2, 8));
      // A name without brackets goes to Object and leaves Owner empty.
      Assert.Equal(new object[] { "Sales", "Tables", "", "Orphans", "MISSING", "", "", "" }, RowValues(report, 3, 8));
      // Lines after "- |" become rows with the status "Diff" and the raw line in Status 2.
      Assert.Equal(new object[] { "Sales", "Tables", "", "", "Diff", " |", "", "" }, RowValues(report, 4, 8));
      Assert.Equal(new object[] { "Sales", "Tables", "", "", "Diff", " CREATE TABLE a", "", "" },
        RowValues(report, 5, 8));
      Assert.Equal(new object[] { "Sales", "Tables", "", "", "Diff", " CREATE TABLE b", "", "" },
        RowValues(report, 6, 8));
      // The Totales lines do not become report rows.
      Assert.True(report.Cell(7, 1).IsEmpty());
    }

    [Fact]
    public void StoredProcedureLogsInSubfolders_GiveTextAndWorkbookSummaries()
    {
      // Only the DIFFERENT procedure should reach either summary.
      WriteLog(Path.Combine("hr", "spCompare.Hr.Result.txt"),
        "-Procedures",
        " [dbo].[spGet]\tOK",
        " [dbo].[spPut]\tDIFFERENT",
        "------",
        "Procedimientos: 2");

      Run(Folder);

      // The first four lines, which hold the folder banner, are skipped.
      Assert.Equal(new[]
      {
        "Archivos encontrados sp*result.txt: 1",
        "============================",
        "** Hr - Resumen **",
        "Hr - -Procedures",
        "Hr -  [dbo].[spPut]\tDIFFERENT",
        "Hr - ------",
        "Hr - Procedimientos: 2"
      }, ReadReport("SpCompare_summary.txt")[4..]);

      using var workbook = new XLWorkbook(Path.Combine(Folder, "SpCompare_summary.xlsx"));
      var report = workbook.Worksheet("Reporte");
      Assert.Equal(new object[] { "Hr", "Procedures", "dbo", "spPut", "DIFFERENT" }, RowValues(report, 2, 5));
      Assert.True(report.Cell(3, 1).IsEmpty());
    }
  }
}
