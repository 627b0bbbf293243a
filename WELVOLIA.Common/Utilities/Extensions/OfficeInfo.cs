/*
 * Detects Microsoft Office on the local machine. GetOfficeExcelVersion starts a hidden Excel
 * instance through COM interop, reads its version and maps it to a release name. IsInstalled
 * checks whether an application's COM class key is registered under HKEY_CLASSES_ROOT.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace WELVOLIA.Common.Utilities.Extensions
{
  public static class OfficeInfo
  {
    public enum MSOfficeApplications
    {
      Access,
      Excel,
      Word
    }

    public static string GetOfficeExcelVersion()
    {
      String versionName;
      String result;
      try
      {
        versionName = "";
        // Creating the Application object starts an Excel process, so Quit and ReleaseComObject
        // follow straight after the version is read to keep that process from staying open.
        Excel.Application ExcelApp = new Excel.ApplicationClass();
        ExcelApp.Visible = false;
        result = ExcelApp.Version.ToString();
        ExcelApp.Quit();
        Marshal.ReleaseComObject(ExcelApp);
        // Maps the internal version number to the release year; e.g. "14.0" gives "2010".
        switch (result)
        {
          case "7.0":
            versionName = "95";
            break;
          case ("8.0"):
            versionName = "97";
            break;
          case "9.0":
            versionName = "2000";
            break;
          case "10.0":
            versionName = "2002";
            break;
          case "11.0":
            versionName = "2003";
            break;
          case "12.0":
            versionName = "2007";
            break;
          case "14.0":
            versionName = "2010";
            break;
          case "15.0":
            versionName = "2013";
            break;
          // 2016 and every release since report "16.0".
          case "16.0":
            versionName = "2016";
            break;
          // Any version not listed, such as "13.0", falls here.
          default:
          versionName = "Too Old!";
            break;
        }

        result = versionName;
      }
      catch (Exception)
      {
        // Any failure, such as Excel not being installed so that the COM object cannot be created,
        // yields "0" instead of a release name.
        result = "0";
      }

      return result;
    }

    public static bool IsInstalled(MSOfficeApplications app)
    {
      string subkeyName = string.Empty;

      switch (app)
      {
        case MSOfficeApplications.Access:
            subkeyName = "Access.Application";
            break;

        case MSOfficeApplications.Excel:
            subkeyName = "Excel.Application";
            break;

        case MSOfficeApplications.Word:
            subkeyName = "Word.Application";
            break;

        default:
            subkeyName = "";
            break;
      }

      // Checks only that the class key exists; it neither starts the application nor checks its
      // version.
      return (Registry.ClassesRoot.OpenSubKey(subkeyName) != null);
    } // IsInstalled
  } //OfficeInfo


}
