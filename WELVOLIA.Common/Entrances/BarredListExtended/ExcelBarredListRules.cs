using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SpreadsheetGear;
using Bralavia.Common.BarredListExtended;
using Bralavia.Common.BarredListExtended.Model;
using WELVOLIA.Common.Entrances.BarredListExtended.Model;
using WELVOLIA.Common.Entrances.BarredListExtended.Factory;
using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  /// <summary>
  /// Rules for reading a barred-list spreadsheet: only the first worksheet is read, its first row
  /// holds the column names, and every mandatory column must be present.
  /// </summary>
  public class ExcelBarredListRules : IExcelBarredListRules
  {
    #region Attributes

    IList<string> m_mandatoryFields;
    ImportEventArgs m_response;
    
    /// <summary>
    /// Always false, so an import adds to the stored entries and never clears them first.
    /// </summary>
    public bool DeleteAllBeforeImport { get { return false; } }
    #endregion

    #region Constructor
    public ExcelBarredListRules()
    {
      // Names are trimmed and lower-cased here, the same way GetFields normalizes the file
      // headers, so a header matches regardless of case or surrounding spaces. The expected
      // headers are the current resource strings, so they depend on the loaded language.
      m_mandatoryFields = new List<string>();
      m_mandatoryFields.Add(Resource.String("STR_FRM_BLACKLIST_IMPORT_FIRST_NAME").Trim().ToLowerInvariant());
      m_mandatoryFields.Add(Resource.String("STR_FRM_BLACKLIST_IMPORT_LAST_NAME").Trim().ToLowerInvariant());
      m_mandatoryFields.Add(Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_START_DATE").Trim().ToLowerInvariant());
      m_mandatoryFields.Add(Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_END_DATE").Trim().ToLowerInvariant());
      m_mandatoryFields.Add(Resource.String("STR_FRM_BLACKLIST_IMPORT_BAR_TYPE").Trim().ToLowerInvariant());
      m_mandatoryFields.Add(Resource.String("STR_FRM_BLACKLIST_IMPORT_ACTION").Trim().ToLowerInvariant());

      m_response = ImportEventArgsFactory.Create();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// returns false if the data this is null or does not have data on the first sheet, otherwise the value is true
    /// </summary>
    /// <param name="excel">the file excel that is imported</param>
    /// <returns>return true if the file has data on the first sheet, otherwise returns false.</returns>
    public bool ExistData(IWorkbook excel)
    {
      if (excel == null) { return false; }
      if (excel.Worksheets == null) { return false; }
      // Only the first worksheet is checked; any later sheets are never read.
      IWorksheet worksheet = excel.Worksheets[0];
      if (worksheet == null) { return false; }
      if (worksheet.UsedRange.CurrentRegion == null) { return false; }
      return true;
    }
    /// <summary>
    /// Get fields excel file
    /// </summary>
    /// <param name="excel">excel file to import</param>
    /// <returns>list with fields from file</returns>
    /// <remarks>get fields lowercase</remarks>
    public IList<string> GetFields(IWorkbook excel)
    {
      IRange rangeExcel;
      IList<string> listFields = new List<string>();

      if (ExistData(excel))
      {
        // CurrentRegion is the block of filled cells around the used range, so a fully empty row
        // or column can end the region early.
        rangeExcel = excel.Worksheets[0].UsedRange.CurrentRegion;
        int row = 0;
        for (int column = 0; column < rangeExcel.ColumnCount; column++)
        {
          // Row 0 of the region is the header row. Empty header cells are added as empty strings,
          // which keeps each list index in step with its column index.
          listFields.Add(rangeExcel[row, column].Text.Trim().ToLowerInvariant());
        }
      }
      return listFields;
    }
    /// <summary>
    /// Check that exists all mandatory fields
    /// </summary>
    /// <param name="fields">fields from the file</param>
    /// <returns>true if every mandatory field is present</returns>
    public bool ContainMandatoryFields(IList<string> fields)
    {
      foreach (string mandatory in m_mandatoryFields)
      {
        // Names are compared exactly, so a header must equal the lower-cased resource string, for
        // example "first name" and not "firstname". Extra or duplicate columns do not make this
        // fail.
        if (!fields.Contains(mandatory)) { return false; }
      }
      return true;
    }
    /// <summary>
    /// Get Mandatory Fields
    /// </summary>
    /// <returns>list with mandatory field names</returns>
    public IList<string> GetMandatoryFields()
    {
      return m_mandatoryFields;
    }
    /// <summary>
    /// Extract data from excel file
    /// </summary>
    /// <param name="excel">file to import</param>
    /// <param name="response">global class to notifiy the form current status</param>
    /// <param name="param">notifier method</param>
    /// <returns>list with registries from the file excel</returns>
    public IList<BarredList> GetData(IWorkbook excel, ImportEventArgs response, NotifyRowUpdated param)
    {
      // Returns an empty list when the workbook has no data on the first sheet.
      IList<BarredList> data = new List<BarredList>();

      if (ExistData(excel))
      {
        IRange rangeExcel;
        IList<string> listFields = GetFields(excel);

        rangeExcel = excel.Worksheets[0].UsedRange.CurrentRegion;
        BarredList barredListItem;
        String columnName;
        String columnValue;
        string formatDate = Format.DateTimeCustomFormatString(false, false);
        m_response.ProcessType = ImportEventArgs.EnumImportProcesType.READING;
        // RowCount includes the header row. For a region of 101 rows, rows 1 to 100 are read as
        // records.
        m_response.RowCount = rangeExcel.RowCount;
        m_response.PendingRows = rangeExcel.RowCount;

        /// rowNumber is 1 because the first row has the columns names
        for (Int32 rowNumber = 1 /*ROW NUMBER*/; rowNumber < rangeExcel.RowCount; rowNumber++)
        {
          barredListItem = BarredListFactory.Create();
          for (Int32 columnNumber = 0; columnNumber < listFields.Count; columnNumber++)
          {
            try
            {
              // Headers that map to no property give an empty name, and those columns are skipped.
              columnName = barredListItem.GetPropertyName(listFields[columnNumber]);
              if (!string.IsNullOrEmpty(columnName))
              {
                columnValue = rangeExcel[rowNumber, columnNumber].Text.Trim();
                // An empty cell leaves the property at its default, so BarType and Action stay
                // Unknown unless the file sets them.
                if (!string.IsNullOrEmpty(columnValue))
                {
                  // The birth date is the only column that adds to ProcessedOk or ProcessedErrors
                  // when a value is read. Other columns count only when Set throws.
                  if (columnName == "BirthDate")
                  {
                    CultureInfo culture = CultureInfo.CurrentCulture;
                    DateTime dateResult = new DateTime();

                    if (!DateTime.TryParse(columnValue, culture, DateTimeStyles.None, out dateResult))
                    {
                      m_response.ProcessedErrors++;
                      columnValue = string.Empty;
                      // The invalid birth date is dropped and the row continues with the next
                      // column; the record keeps a null BirthDate.
                      continue;
                    }
                    columnValue = dateResult.ToShortDateString();
                    DateTime excelResult = new DateTime();
                    if (!DateTime.TryParseExact(columnValue, formatDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out excelResult))
                    {
                      m_response.ProcessedErrors++;
                      columnValue = string.Empty;
                      continue;
                    }
                    columnValue = excelResult.ToShortDateString();
                    barredListItem.Set(columnName, columnValue);
                    m_response.ProcessedOk++;
                  }
                  else
                  {
                    barredListItem.Set(columnName, columnValue);
                  }
                }
              }
            }
            catch (Exception ex)
            {
              m_response.ProcessedErrors++;
              Bralavia.Logger.Log.Exception(ex);
            }
          }
          m_response.PendingRows--;
          param(m_response);
          // Runs after every column is set, so the exclusion duration is worked out from the dates
          // that were read.
          barredListItem.Set();
          data.Add(barredListItem);
        }
      }
      return data;
    }
    #endregion

    #region Delegates
    public delegate void NotifyRowUpdated(ImportEventArgs eventArgs);
    #endregion
  }

}
