/*
 * Reports on the local Office install. GetOfficeExcelVersion starts a hidden Excel instance
 * through COM interop and maps its Version string to a release year. IsInstalled checks whether
 * the application's ProgID key exists under HKEY_CLASSES_ROOT, without starting anything.
 */
using System;
using Microsoft.Win32;
using Microsoft.Office.Interop.Excel;

namespace WELVOLIA.Common.Utilities.Extensions
{
  public static class OfficeInfo
  {
    public enum MSOfficeApplications
    {
      Access = 0,
      Excel = 1,
      Word = 2,
    }

    public static string GetOfficeExcelVersion()
    {
      string officeName;
      try
      {
        officeName = string.Empty;
        // Creating the COM object fails when Excel is absent or cannot start; the catch then
        // returns "0".
        ApplicationClass excel = new ApplicationClass();
        excel.Visible = false;
        var verionNumber = excel.Version;
        // Maps the internal version to a year, e.g. "14.0" → "2010"; any string not listed, "13.0"
        // included, gives "Too Old!".
        switch (verionNumber)
        {
          case "7.0":
            officeName = "95";
            break;
          case "8.0":
            officeName = "97";
            break;
          case "9.0":
            officeName = "2000";
            break;
          case "10.0":
            officeName = "2002";
            break;
          case "11.0":
            officeName = "2003";
            break;
          case "12.0":
            officeName = "2007";
            break;
          case "14.0":
            officeName = "2010";
            break;
          case "15.0":
            officeName = "2013";
            break;
          case "16.0":
            officeName = "2016";
            break;
          default:
            officeName = "Too Old!";
            break;
        }
        verionNumber = officeName;
      }
      catch (Exception)
      {

        officeName = "0";
      }

      
      return officeName;
    }

    public static bool IsInstalled(MSOfficeApplications app)
    {
      string appName = String.Empty;
      switch (app)
      {
        case MSOfficeApplications.Access:
          appName = "Access.Application";
          break;
        case MSOfficeApplications.Excel:
          appName = "Excel.Application";
          break;
        case MSOfficeApplications.Word:
          appName = "Word.Application";
          break;
        default:
          appName = "";
          break;
      }
      // True only when the ProgID key can be opened, for example "Excel.Application".
      return Registry.ClassesRoot.OpenSubKey(appName) != null;
    }
  }
}
