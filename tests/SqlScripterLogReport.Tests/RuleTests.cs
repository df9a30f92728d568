/*
 * Calls the text and Excel generators directly on a Metadata glob, without going through the entry
 * point. The first test pins down which log lines the text summary keeps. The second test pins
 * down how the workbook splits a line's cells into columns.
 */
using System.IO;
using ClosedXML.Excel;
using SqlScripterLogReport.Generators;
using Xunit;

namespace SqlScripterLogReport.Tests
{
  /// <summary>
  /// The rules the summaries rest on: which lines ReportGenerator keeps, and how
  /// ExcelReportGenerator turns cells into columns.
  /// </summary>
  public class RuleTests : LogFolder
  {
    private const string Glob = "Metadata*.Result.txt";

    [Fact]
    public void LineSorting_DropsEqualAndIrrelevantLinesButKeepsDiffBlocksAndUnmatchedNamesCount()
    {
      // This file counts toward the two files found, but its DIFFERENT line produces no section.
      WriteLog("Metadata.Result.txt", " [dbo].[Lost]\tDIFFERENT");
      // The lines dropped are the unindented one, the one indented by two spaces, lowercase "ok"
      // with equal values, and OK after a space. "[BOOK]" is kept. After "- |", the OK line for C
      // and the unindented line are kept, but the OK line for D is dropped.
      WriteLog("Metadata.Sales.Result.txt",
        "Not indented",
        "  Two spaces",
        " [dbo].[A]\tok\t 1 1",
        " [dbo].[B] OK",
        " [dbo].[BOOK]",
        "- |",
        " [dbo].[C]\tOK",
        "Not indented either",
        " [dbo].[D]\tOK");

      // The using statement disposes the generator before the report is read.
      using (var generator = new TextReportGenerator(Folder, "out.txt"))
        generator.Process(Folder, Glob);

      Assert.Equal(new[]
      {
        "Archivos encontrados Metadata*.Result.txt: 2",
        "============================",
        "** Sales - Resumen **",
        "Sales -  [dbo].[BOOK]",
        "Sales - - |",
        "Sales -  [dbo].[C]\tOK",
        "Sales - Not indented either"
      }, ReadReport("out.txt")[4..]);
    }

    [Fact]
    public void CellParsing_SplitsOwnerObjectStatusesSectionsAndLongValues()
    {
      // "1.200" becomes 1200. 3,000,000,000 is above the int range and still reads whole. "-Views"
      // shares its line with an object, and the "--" cell is skipped.
      WriteLog("Metadata.Sales.Result.txt",
        " [dbo].[T] TABLE\t | \tA\tB\t 1.200 3,000,000,000 2,999,999,999",
        "-Views\t [dbo].[V]\tMISSING",
        " [dbo].[W]\t--\t 7");

      using (var generator = new ExcelReportGenerator(Folder, "out.xlsx"))
        generator.Process(Folder, Glob);

      using var workbook = new XLWorkbook(Path.Combine(Folder, "out.xlsx"));
      var report = workbook.Worksheet("Reporte");
      // Because one row carries three values, the header grows to "Value 3" and stops there.
      Assert.Equal("Value 3", report.Cell(1, 9).Value);
      Assert.True(report.Cell(1, 10).IsEmpty());
      Assert.Equal(new object[] { "Sales", "", "dbo", "T", "A", "B", 1200.0, 3000000000.0, 2999999999.0 },
        RowValues(report, 2, 9));
      Assert.Equal(new object[] { "Sales", "Views", "dbo", "V", "MISSING", "", "", "", "" }, RowValues(report, 3, 9));
      Assert.Equal(new object[] { "Sales", "Views", "dbo", "W", "", "", 7.0, "", "" }, RowValues(report, 4, 9));
    }
  }
}
