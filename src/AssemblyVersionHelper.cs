/*
 * Builds a one-line banner from the executing assembly's name, its four-part version and its
 * company attribute. The company part is left empty when the assembly has no company attribute.
 */
using System;
using System.Globalization;
using System.Reflection;

public static class AssemblyVersionHelper
{
  public static string GetVersionBanner()
  {
    var asm = Assembly.GetExecutingAssembly();
    var version = asm.GetName().Version;
    var appName = asm.GetName().Name;
    var companyAttr = asm.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
    var company = companyAttr.Length > 0 ? ((AssemblyCompanyAttribute)companyAttr[0]).Company : "";
    return string.Format(CultureInfo.InvariantCulture,
      $"{appName} v{version.Major}.{version.Minor}.{version.Build}.{version.Revision} - {company}");
  }
}
