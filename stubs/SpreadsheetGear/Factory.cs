// Replacement for SpreadsheetGear.Factory: creates an empty workbook or opens an xls/xlsx file,
// through NPOI. The file is read into memory, so it stays free for IWorkbook.Save to overwrite.
using System;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;

namespace SpreadsheetGear
{
  public static class Factory
  {
    // A new workbook with one empty sheet ("Sheet1"), in the xlsx model (SaveToStream converts it
    // when asked for Excel8).
    public static IWorkbook GetWorkbook()
    {
      XSSFWorkbook _book;

      _book = new XSSFWorkbook();
      _book.CreateSheet("Sheet1");

      return new Workbook(_book, null);
    } // GetWorkbook

    // Opens an existing xls or xlsx file; a missing or unreadable file throws.
    public static IWorkbook GetWorkbook(String FileName)
    {
      NPOI.SS.UserModel.IWorkbook _book;
      Byte[] _bytes;

      if (FileName == null)
      {
        throw new ArgumentNullException("FileName");
      }

      _bytes = File.ReadAllBytes(FileName);
      using (MemoryStream _ms = new MemoryStream(_bytes))
      {
        _book = WorkbookFactory.Create(_ms);
      }

      if (_book.NumberOfSheets == 0)
      {
        _book.CreateSheet("Sheet1");
      }

      return new Workbook(_book, FileName);
    } // GetWorkbook
  } // Factory
}
