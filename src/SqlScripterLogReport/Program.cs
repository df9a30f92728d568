/*
 * Prints the version banner, then takes one directory argument and writes four reports into that
 * same directory. For each of the txt and xlsx formats it produces one report over sp*result.txt
 * files and one over Metadata*.Result.txt files. Generators are created by reflection through
 * their (outputPath, filename) constructor, and they are disposed at the end of each using block,
 * which is when the Excel workbook is saved.
 */
using System;
using SqlScripterLogReport.Generators;

namespace SqlScripterLogReport
{
  internal static class Program
  {
    private static void Main(string[] args)
    {
      Console.WriteLine(AssemblyVersionHelper.GetVersionBanner()); // Mostrar versión al inicio

      if (args.Length != 1)
      {
        Console.WriteLine("Uso: SqlScripterLogReport <path>");
        return;
      }

      var path = args[0];
      var outputPath = args[0];
      foreach (var (ext, cls) in new[]
      {
        Tuple.Create("txt", typeof(TextReportGenerator)),
        Tuple.Create("xlsx", typeof(ExcelReportGenerator))
      })
      {
        Console.WriteLine("\t" + "SpCompare_summary." + ext);
        // Activator needs a public constructor taking two strings; the cast fails if the type is
        // not a ReportGenerator.
        using (var spCompareGenerator =
          (ReportGenerator)Activator.CreateInstance(cls, outputPath, "SpCompare_summary." + ext))
        {
          spCompareGenerator.Process(path, "sp*result.txt");
        }

        Console.WriteLine("\t" + "MetadataCompare_summary." + ext);
        using (var metadataGenerator =
          (ReportGenerator)Activator.CreateInstance(cls, outputPath, "MetadataCompare_summary." + ext))
        {
          metadataGenerator.Process(path, "Metadata*.Result.txt");
        }
      }
    }
  }
}
