using SpreadsheetGear;
using System;
using System.Collections.Generic;
using WELVOLIA.Common.Entrances.Enums;
using WELVOLIA.Common.Utilities.Extensions;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  /// <summary>
  /// Rules for barred list files in excel format
  /// </summary>
  public class ExcelBarredListRules : IExcelBarredListRules
  {
    #region Attributes

    private IList<String> m_mandatoryFields;

    #endregion

    #region Constructor

    public ExcelBarredListRules()
    {
      // Header names come from resources, trimmed and lower-cased to match GetFields.
      m_mandatoryFields = new List<String>();

      m_mandatoryFields.Add(Resource.String("STR_FRM_BLACKLIST_IMPORT_FIRST_NAME").Trim().ToLowerInvariant());
      m_mandatoryFields.Add(Resource.String("STR_FRM_BLACKLIST_IMPORT_LAST_NAME").Trim().ToLowerInvariant());
      m_mandatoryFields.Add(Resource.String("STR_FRM_BLACKLIST_IMPORT_BIRTH_DATE").Trim().ToLowerInvariant());
      m_mandatoryFields.Add(Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_START_DATE").Trim().ToLowerInvariant());
      m_mandatoryFields.Add(Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_END_DATE").Trim().ToLowerInvariant());
      m_mandatoryFields.Add(Resource.String("STR_FRM_BLACKLIST_IMPORT_BAR_TYPE").Trim().ToLowerInvariant());
      m_mandatoryFields.Add(Resource.String("STR_FRM_BLACKLIST_IMPORT_ACTION").Trim().ToLowerInvariant());
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Verify that exist data into file
    /// </summary>
    /// <param name="excel">Excel object</param>
    /// <returns>True if exist data, else False</returns>
    public Boolean ExistData(IWorkbook excel)
    {
      IWorksheet _sheet;

      if (excel == null)
      {
        return false;
      }

      if (excel.Worksheets == null)
      {
        return false;
      }

      // Only the first worksheet is ever read.
      _sheet = excel.Worksheets[0];

      if (_sheet == null)
      {
        return false;
      }

      if (_sheet.UsedRange.CurrentRegion == null)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    ///  It gets all field names
    /// </summary>
    /// <param name="sheet">First worksheet</param>
    /// <returns>All fieldNames in file</returns>
    public IList<String> GetFields(IWorkbook excel)
    {
      int _idx;
      IRange _cells;
      IList<String> _fieldsName = new List<String>();

      if (this.ExistData(excel))
      {
        _cells = excel.Worksheets[0].UsedRange.CurrentRegion;
        _idx = 0;

        for (int _column = 0; _column < _cells.ColumnCount; _column++)
        {
          // Row 0 of the region is taken as the header; names are trimmed and lower-cased so
          // matching ignores case and spaces.
          _fieldsName.Add(_cells[_idx, _column].Text.Trim().ToLowerInvariant());
        }
      }

      return _fieldsName;
    }

    /// <summary>
    /// Verify if the fileds list contains all mandatory fields
    /// </summary>
    /// <param name="fields">List of fields to verify</param>
    /// <returns>True if contains all fields, otherwise False</returns>
    public Boolean ContainMandatoryFields(IList<String> fields)
    {
      foreach (String _fieldName in m_mandatoryFields)
      {
        // Exact match after normalising; extra columns are allowed.
        if (!fields.Contains(_fieldName))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Return all names for mandatory fields
    /// </summary>
    /// <returns>List with all mandatory fields</returns>
    public IList<String> GetMandatoryFields()
    {
      return m_mandatoryFields;
    }

    /// <summary>
    /// It gets all item in file
    /// </summary>
    /// <param name="sheet">First worksheet</param>
    /// <returns>All items from file</returns>
    public IList<BarredList> GetData(IWorkbook excel)
    {
      IList<BarredList> _dataRows = new List<BarredList>();

      if (this.ExistData(excel))
      {
        IRange _cells;
        IList<String> _fields;
        BarredList _row;
        String _propertyName;
        String _value;

        _fields = this.GetFields(excel);

        _cells = excel.Worksheets[0].UsedRange.CurrentRegion;

        // Starting in row 1 because row 0 have fieldNames
        for (int _rowIndex = 1; _rowIndex < _cells.RowCount; _rowIndex++)
        {
          _row = BarredListFactory.Create();

          // Columns are read by header position; unknown headers and empty cells are skipped,
          // leaving factory defaults.
          for (int _idx = 0; _idx < _fields.Count; _idx++)
          {
            try
            {
              _propertyName = _row.GetPropertyName(_fields[_idx]);

              if (String.IsNullOrEmpty(_propertyName))
              {
                continue;
              }

              _value = _cells[_rowIndex, _idx].Text.Trim();

              if (String.IsNullOrEmpty(_value))
              {
                continue;
              }

              _row.Set(_propertyName, _value);
            }
            catch (Exception ex)
            { 
              Log.Exception(ex);
            }
          }
          // Called after every cell of the row is set; every data row is added, even an empty one.
          _row.Set();
          _dataRows.Add(_row);
        }
      }

      return _dataRows;

    }
    #endregion
  }
}
