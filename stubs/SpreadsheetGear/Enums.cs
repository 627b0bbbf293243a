// Replacement for SpreadsheetGear's enums that the code names: the file formats a workbook is
// saved in, and the reference style of an address.
namespace SpreadsheetGear
{
  public enum FileFormat
  {
    Excel8,            // .xls (Excel 97-2003)
    OpenXMLWorkbook    // .xlsx
  } // FileFormat

  public enum ReferenceStyle
  {
    A1,
    R1C1
  } // ReferenceStyle
}
