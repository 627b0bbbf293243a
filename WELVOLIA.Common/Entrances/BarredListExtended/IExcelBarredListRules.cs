/*
 * Rules for reading a barred list from a SpreadsheetGear workbook: check that it has data, extract
 * header fields and test them against the mandatory ones, then build entries while reporting
 * progress per row.
 */
using SpreadsheetGear;
using System.Collections.Generic;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  public interface IExcelBarredListRules
  {
    bool ExistData(IWorkbook excel);

    bool DeleteAllBeforeImport { get; }

    IList<string> GetFields(IWorkbook excel);

    bool ContainMandatoryFields(IList<string> fields);

    IList<string> GetMandatoryFields();

    IList<BarredList> GetData(IWorkbook excel, ImportEventArgs response, ExcelBarredListRules.NotifyRowUpdated rowupdated);
  }
}
