/*
 * Configures the import of a UN-origin blacklist from XML into the blacklist_file_imported table
 * by overriding the ImportFromXml members for the row node, the origin value and a map from XML
 * keys to target columns. Each map entry gives the column name, its SQL type, a display alias from
 * resources, whether it is required, and optionally a length limit and a default. Two entries also
 * translate the node text into a number. Document types are translated through a static table of
 * identification types, which is loaded on first use and shared by every instance of this class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WELVOLIA.Common;
using WELVOLIA.Common.Entrances.Enums;
using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common.Entrances
{
  public class OnuBlackListImport : ImportFromXml
  {
    #region Class Attributes

    /// <summary>
    /// This holds the cached identification types, with a blank row of id -1 inserted first. It
    /// stays null until GetDocTypeFor first runs and is then reused for the life of the process.
    /// </summary>
    static DataTable _dtDocTypes;

    #endregion

    #region Constructors

    public OnuBlackListImport(String logFile)
      : base(logFile)
    {
      // The log file path is stored in FileOut as well as passed to the base constructor.
      FileOut = logFile;
    }

    public OnuBlackListImport() : base() { }

    #endregion

    #region Properties

    public override String TableName
    {
      get { return "blacklist_file_imported"; }
    }
    
    public override ENUM_BLACKLIST_ORIGIN Origin
    {
      get { return ENUM_BLACKLIST_ORIGIN.ONU; }
    }

    public override string RootNode
    {
      get { return "INDIVIDUALS/INDIVIDUAL"; }
    }

    public override ColumnDictionary ColumnMatches
    {
      get
      {
        // A new dictionary is built on every read, so the resource strings are looked up again
        // each time, and the LISTED_ON default takes DateTime.Now at the moment this property is
        // read.
        return new ColumnDictionary() {
            {
             "FIRST_NAME", new ColumnDefinition() {
                ColumnName = "blkf_name",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_NAME"),
                ColumnType = System.Data.SqlDbType.NVarChar,
                Required = false,
                MaxLength = 50,
              }
            },
            {
             "SECOND_NAME", new ColumnDefinition() {
                ColumnName = "blkf_middle_name",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_MIDDLENAME"),
                ColumnType = System.Data.SqlDbType.NVarChar,
                Required = false,
                MaxLength = 50,
                DefaultValue = " "
              }
            },
            {
              "THIRD_NAME", new ColumnDefinition() {
                ColumnName = "blkf_lastname_1",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME1"),
                ColumnType = System.Data.SqlDbType.NVarChar,
                Required = false,
                MaxLength = 50,
                DefaultValue = " "
              }
            },
            {
              "FOURTH_NAME", new ColumnDefinition() {
                ColumnName = "blkf_lastname_2",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME2"),
                ColumnType = System.Data.SqlDbType.NVarChar,
                Required = false,
                MaxLength = 50,
                DefaultValue = " "
              }
            },
            {
              "INDIVIDUAL_DOCUMENT/TYPE_OF_DOCUMENT", new ColumnDefinition() {
                ColumnName = "blkf_document_type",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_TYPE"),
                ColumnType = System.Data.SqlDbType.Int,
                Required = true,
                EnumTranslation = x =>
                {
                  // The document type text becomes an identification type id, or -1 when no type
                  // matches.
                  return GetDocTypeFor(x);
                },
                DefaultValue = (int)-1
              }
            },
            {
              "INDIVIDUAL_DOCUMENT/NUMBER", new ColumnDefinition() {
                ColumnName = "blkf_document",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_NUMBER"),
                ColumnType = System.Data.SqlDbType.NVarChar,
                Required = true,
                MaxLength = 20,
                DefaultValue = "0"
              }
            },
            {
              "LISTED_ON", new ColumnDefinition() {
                ColumnName = "bklf_exclusion_date",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_DATE"),
                ColumnType = System.Data.SqlDbType.DateTime,
                Required = true,
                DefaultValue = DateTime.Now
              }
            },
            {
              "REASON_TYPE", new ColumnDefinition() {
                ColumnName = "bklf_reason_type",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_REASON_TYPE"),
                ColumnType = System.Data.SqlDbType.SmallInt,
                EnumTranslation = X =>
                {
                  // The reason goes through GetInclusionReasonFor, which does not use the text it
                  // is given.
                  return GetInclusionReasonFor(X);
                },
                Required = false
              }
            },
            {
              "UN_LIST_TYPE", new ColumnDefinition() {
                ColumnName = "bklf_reason_description",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_REASON_EXCLUSION"),
                ColumnType = System.Data.SqlDbType.NVarChar,
                Required = true,
                MaxLength = 50,
                DefaultValue = ""
              }
            },
            {
             "DURATION", new ColumnDefinition() {
                ColumnName = "bklf_exclusion_duration",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_DURATION"),
                ColumnType = System.Data.SqlDbType.Int,
                Required = false,
                DefaultValue = 9999
              }
            }
        };
      }
    }

    #endregion

    #region Private functions

    /// <summary>
    /// This returns an ENUM_BLACKLIST_REASON value as an int. The argument is overwritten with
    /// "ONU" before the lookup, so every call gives the same result: the value stored under the key
    /// ONU in EnumHelper's dictionary, or OTHER if that key is absent or the lookup throws.
    /// </summary>
    private int GetInclusionReasonFor(string InclusionReasonText)
    {
      try
      {
        Dictionary<string, System.Enum> dicRestul;
        dicRestul = EnumHelper.ToDictionary<ENUM_BLACKLIST_REASON>();
        InclusionReasonText = "ONU";
        if (dicRestul.ContainsKey(InclusionReasonText))
        {
          return (int)(ENUM_BLACKLIST_REASON)dicRestul[InclusionReasonText];
        }
        else
        {
          return (int)ENUM_BLACKLIST_REASON.OTHER;
        }
      }
      catch (Exception)
      {
        return (int)ENUM_BLACKLIST_REASON.OTHER;
      }
    }

    /// <summary>
    /// Maps UN document type text, compared trimmed and case-insensitively, to an identification
    /// type id. PASSPORT looks for a type described as PASSPORT and then PASAPORTE, NATIONAL
    /// IDENTIFICATION NUMBER looks for DNI, and anything else looks for OTHER and then OTRO. A
    /// result of -1 means no match.
    /// </summary>
    private int GetDocTypeFor(string DocTypeString)
    {
      int _retVal;

      _retVal = -1;

      // The table is loaded once. The row inserted at position 0 gives id -1 a row of its own,
      // with -1 in the first column and an empty second column.
      if (_dtDocTypes == null)
      {
        _dtDocTypes = IdentificationTypes.GetIdentificationTypes(true, false);
        DataRow _drNew = _dtDocTypes.NewRow();
        _drNew[0] = -1;
        _drNew[1] = "";
        _dtDocTypes.Rows.InsertAt(_drNew, 0);
      }

      // Example: " Passport " trims and upper-cases to PASSPORT. If the types hold only a row
      // described as Pasaporte, the second lookup returns that row's id.
      if (DocTypeString.Trim().ToUpperInvariant() == "PASSPORT")
      {
        _retVal = FindInTypes("PASSPORT");
        if (_retVal < 0)
        {
          _retVal = FindInTypes("PASAPORTE");
        }
      }
      else if (DocTypeString.Trim().ToUpperInvariant() == "NATIONAL IDENTIFICATION NUMBER")
      {
        _retVal = FindInTypes("DNI");
      }
      else
      {
        _retVal = FindInTypes("OTHER");
        if (_retVal < 0)
        {
          _retVal = FindInTypes("OTRO");
        }
      }

      return _retVal;
    }

    /// <summary>
    /// A linear search over the cached rows compares the second column, trimmed and upper-cased,
    /// with the key. It returns the first column of the first match, which must hold a boxed int
    /// for the cast to succeed, or -1 when nothing matches. It needs the cache to be loaded first.
    /// </summary>
    private int FindInTypes(string key)
    {
      foreach (DataRow Dr in _dtDocTypes.Rows)
      {
        if (Dr[1].ToString().Trim().ToUpperInvariant().Equals(key.Trim().ToUpperInvariant()))
        {
          return (int)Dr[0];
        }
      }
      return -1;
    }

    #endregion
  }
}
