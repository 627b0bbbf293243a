/*
 * Rules for reading a barred list from a SpreadsheetGear workbook: data presence, header fields,
 * mandatory field checks, and row extraction.
 */
using SpreadsheetGear;
using System.Collections.Generic;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  public interface IExcelBarredListRules
  {
    bool ExistData(IWorkbook excel);
    IList<string> GetFields(IWorkbook excel);
    bool ContainMandatoryFields(IList<string> fields);
    IList<string> GetMandatoryFields();
    IList<BarredList> GetData(IWorkbook excel);
  }
}
