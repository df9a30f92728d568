/*
 * Builds a two-sheet Excel workbook from comparison log lines. Title, Header and Summary write
 * straight onto the first sheet as they are called. Line and DiffLine only parse each log line
 * into a buffered row, and they track the largest status and number counts seen so far. Dispose
 * then calls WriteLines, which adds a second sheet with columns sized from those maximums, writes
 * the buffered rows, wraps them in a table and saves to the path whose earlier file the
 * constructor deleted. Nothing reaches disk until Dispose runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace SqlScripterLogReport.Generators
{
  public class ExcelReportGenerator : ReportGenerator
  {
    private readonly XLWorkbook workbook;
    /// <summary>
    /// Column cursor that AddCell reads and advances; it is only positioned explicitly in
    /// WriteLines.
    /// </summary>
    private int currentCol;
    /// <summary>
    /// Next free row of the current sheet; it restarts at 1 when WriteLines switches to the second
    /// sheet.
    /// </summary>
    private int currentRow = 1;
    private IXLWorksheet worksheet;
    private readonly string path;
    /// <summary>
    /// Largest count of parsed numbers in any row, which sets how many "Value" columns the report
    /// sheet gets.
    /// </summary>
    private int numIntegerColumns;
    /// <summary>
    /// Largest count of status texts in any row, which sets how many "Status" columns the report
    /// sheet gets.
    /// </summary>
    private int numStatusColumns;
    /// <summary>
    /// Last title cell seen; it carries over into every later row, across lines, until another
    /// title cell replaces it.
    /// </summary>
    private string currentTitle = "";
    /// <summary>
    /// Header column count, used for the table range and for column autofit.
    /// </summary>
    private int width = 2;
    private readonly List<MetadataTableRow> tableRows = new List<MetadataTableRow>();

    /// <summary>
    /// Matches "[owner].[object]" with an optional uppercase word after it, e.g. "[dbo].[Orders] U"
    /// gives owner "dbo" and object "Orders"; the trailing word is captured but not stored.
    /// </summary>
    private readonly Regex tableNameRegex =
      new Regex("^\\s*\\[([^]]+)\\]\\.\\[([^]]+)\\]\\s*([A-Z]+)?\\s*$");

    private readonly Regex numbersRegex = new Regex("^[\\s\\d,.]+$");
    /// <summary>
    /// A title cell is a dash followed by a word character, e.g. "-Tables".
    /// </summary>
    private readonly Regex titleRegex = new Regex("^-\\w");
    /// <summary>
    /// Cells made only of spaces, pipes and dashes are separators and produce nothing.
    /// </summary>
    private readonly Regex discardRegex = new Regex("^[\\s|-]+$");

    public ExcelReportGenerator(string outputPath, string filename)
    {
      path = Path.Combine(outputPath, filename);
      if (File.Exists(path))
        File.Delete(path);

      workbook = new XLWorkbook();
      // Titles, headers and summary lines land on this sheet while the input is being processed.
      worksheet = workbook.Worksheets.Add("Resumen");
    }

    protected override void Summary(string databaseName, string line)
    {
      var leftCell = worksheet.Cell(currentRow, 1);
      leftCell.Style.Font.FontName = "Consolas";
      leftCell.Style.Font.Bold = true;
      leftCell.Style.Fill.BackgroundColor = XLColor.Almond;
      leftCell.Value = databaseName;

      var rightCell = worksheet.Cell(currentRow, 2);
      rightCell.Style.Font.FontName = "Consolas";
      rightCell.Style.Font.Bold = true;
      rightCell.Style.Fill.BackgroundColor = XLColor.Almond;
      rightCell.Value = line;

      currentRow += 1;
    }

    protected override void Header(string text)
    {
      var cell = worksheet.Cell(currentRow, 1);
      cell.Value = text;
      cell.Style.Font.Bold = true;
      // Merging columns 1 and 2 lets the header span both the database and the text columns.
      worksheet.Range(currentRow, 1, currentRow, 2).Merge();
      currentRow += 1;
    }

    private IXLCell AddCell(object value, bool isNumeric = false)
    {
      var cell = worksheet.Cell(currentRow, currentCol);
      cell.Style.Font.FontName = "Consolas";
      if (isNumeric)
      {
        // The built-in "#,##0" format shows thousands separators with no decimals.
        cell.Style.NumberFormat.SetNumberFormatId((int)XLPredefinedFormat.Number.IntegerWithSeparator);
        cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
      }
      else
      {
        cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
        // The "@" text format stops Excel from turning strings that look like numbers or dates
        // into other values.
        cell.Style.NumberFormat.Format = "@";
      }

      cell.Value = value;

      // Moving the cursor right lets consecutive calls fill a row from left to right.
      currentCol += 1;
      return cell;
    }

    private void WriteLines()
    {
      worksheet = workbook.Worksheets.Add("Reporte");
      currentCol = 1;
      currentRow = 1;
      AddCell("Database");
      AddCell("Type");
      AddCell("Owner");
      AddCell("Object");

      for (var c = 0; c < numStatusColumns; c++)
      {
        AddCell("Status " + (c + 1));
      }

      for (var c = 0; c < numIntegerColumns; c++)
      {
        AddCell("Value " + (c + 1));
      }

      // For example, 2 status columns and 3 value columns give 4 + 2 + 3 = 9.
      width = currentCol - 1;
      currentRow += 1;

      foreach (var tableRow in tableRows)
      {
        // Rows that carry nothing beyond the database and title are skipped.
        if (string.IsNullOrEmpty(tableRow.OwnerName) && string.IsNullOrEmpty(tableRow.ObjectName) &&
            string.IsNullOrEmpty(tableRow.OwnerName) && !tableRow.StatusList.Any() && !tableRow.NumbersList.Any())
          continue;
        currentCol = 1;
        AddCell(tableRow.DatabaseName);
        AddCell(tableRow.Title);
        AddCell(tableRow.OwnerName);
        AddCell(tableRow.ObjectName);
        foreach (var s in tableRow.StatusList)
        {
          AddCell(s);
        }

        // Numbers start at the first Value column even when this row has fewer statuses than the
        // maximum; with 2 status columns they begin at column 7.
        currentCol = 5 + numStatusColumns;
        foreach (var num in tableRow.NumbersList)
        {
          AddCell(num, true);
        }

        currentRow += 1;
      }

      // The range covers the header row plus every written row, because currentRow already points
      // one past the last row.
      worksheet.Range(1, 1, currentRow - 1, width).CreateTable("Reporte");
    }

    protected override void Line(string databaseName, string line)
    {
      // Each tab-separated cell is tested in order as title, bracketed name, numbers or separator,
      // and otherwise kept as a status.
      var cells = line.Split(new[] { '\t' });
      var row = new MetadataTableRow
      {
        DatabaseName = databaseName
      };
      foreach (var s in cells)
      {
        if (titleRegex.IsMatch(s))
        {
          currentTitle = s.Substring(1).Trim();
          continue;
        }

        var tableNameMatch = tableNameRegex.Match(s);
        if (tableNameMatch.Success)
        {
          row.OwnerName = tableNameMatch.Groups[1].Value;
          row.ObjectName = tableNameMatch.Groups[2].Value;
          continue;
        }

        if (numbersRegex.IsMatch(s))
        {
          // One numeric cell may hold several space-separated numbers, and each becomes its own
          // value.
          var numbersSplit = s.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
          foreach (var num in numbersSplit)
          {
            // Commas and dots are stripped before parsing, so "1,234" and "1.234" both become
            // 1234.
            row.NumbersList.Add(long.Parse(string.Join("", num.Split(new[] { ',', '.' }))));
          }

          continue;
        }

        if (discardRegex.IsMatch(s))
          continue;

        row.StatusList.Add(s.Trim());
      }

      row.Title = currentTitle;
      // When no bracketed name was found, the first status text is used as the object name
      // instead.
      if (string.IsNullOrEmpty(row.OwnerName) && string.IsNullOrEmpty(row.ObjectName) && row.StatusList.Count > 0)
      {
        row.ObjectName = row.StatusList[0];
        row.StatusList.RemoveAt(0);
      }

      tableRows.Add(row);

      // These maximums only grow, so the column layout fits the widest row seen.
      numIntegerColumns = Math.Max(numIntegerColumns, row.NumbersList.Count);
      numStatusColumns = Math.Max(numStatusColumns, row.StatusList.Count);
    }

    /// <summary>
    /// Records a row whose statuses are "Diff" and the line text with a leading dash removed, so at
    /// least two status columns must exist.
    /// </summary>
    protected override void DiffLine(string databaseName, string line)
    {
      var row = new MetadataTableRow
      {
        DatabaseName = databaseName
      };
      row.StatusList.Add("Diff");
      if (line.StartsWith("-"))
        line = line.Substring(1);
      row.StatusList.Add(line);
      row.Title = currentTitle;
      tableRows.Add(row);
      if (numStatusColumns < 2)
        numStatusColumns = 2;
    }

    protected override void Title(string databaseName, string title)
    {
      var cell = worksheet.Cell(currentRow, 1);
      cell.Value = databaseName;
      cell.Style.Font.FontSize = 18;
      cell.Style.Font.Bold = true;

      cell = worksheet.Cell(currentRow, 2);
      cell.Value = title;
      cell.Style.Font.FontSize = 18;
      cell.Style.Font.Bold = true;
      currentRow += 1;
    }

    public override void Dispose()
    {
      WriteLines();
      // worksheet now refers to the report sheet, so only its columns are autofitted.
      for (int col = 1; col <= width; col++)
      {
        worksheet.Column(col).AdjustToContents();
      }

      workbook.SaveAs(path);
      workbook.Dispose();
    }

    /// <summary>
    /// Buffered parse of one log line, written out by WriteLines.
    /// </summary>
    private class MetadataTableRow
    {
      public string DatabaseName;
      public string OwnerName, ObjectName;
      public string Title;
      public readonly List<string> StatusList = new List<string>();
      public readonly List<long> NumbersList = new List<long>();
    }
  }
}
