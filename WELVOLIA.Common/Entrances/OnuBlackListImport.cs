/*
 * Describes how the ONU list XML is loaded into the blacklist_file_imported table for the
 * ImportFromXml base. Each INDIVIDUALS/INDIVIDUAL node is a record root, and ColumnMatches ties
 * each XML element name or path to a column with its type, length, required flag and default.
 * GetDocTypeFor turns the document type text into an identification type id. It does this by
 * searching a static table of identification types that is shared by all instances and loaded on
 * first use.
 */
using System;
using System.Data;
using WELVOLIA.Common.Entrances.Enums;
using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common.Entrances
{
  public class OnuBlackListImport : ImportFromXml
  {
    #region Static

    /// <summary>
    /// Shared across every instance and filled only once, on the first GetDocTypeFor call, so later
    /// changes to identification types are not picked up.
    /// </summary>
    private static DataTable _dtDocTypes = null;

    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="logFile"></param>
    /// <param name="idType"></param>
    public OnuBlackListImport(String logFile, Int32 idType)
      : base(logFile)
    {
      // The base constructor also receives the log path; FileOut and IdType are then set here for
      // this import.
      this.FileOut = logFile;
      this.IdType = idType;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public OnuBlackListImport()
    {
    }

    /// <summary>
    /// Property TableName
    /// </summary>
    public override String TableName
    {
      get { return "blacklist_file_imported"; }
    }

    /// <summary>
    /// Property Origin
    /// </summary>
    public override Bralavia.Constants.Legacy.ENUM_BLACKLIST_ORIGIN Origin
    {
      get { return Bralavia.Constants.Legacy.ENUM_BLACKLIST_ORIGIN.ONU; }
    }

    /// <summary>
    /// Property IdType
    /// </summary>
    public override Int32 IdType { get; set; }

    /// <summary>
    /// Property RootNode
    /// </summary>
    public override String RootNode
    {
      get { return "INDIVIDUALS/INDIVIDUAL"; }
    }

    /// <summary>
    /// Property ColumnMatches
    /// </summary>
    public override ColumnDictionary ColumnMatches
    {
      // A new dictionary is built on every read, so the DateTime.Now default for LISTED_ON and the
      // resource aliases are evaluated at that moment, not once.
      get
      {
        // Keys are XML element names or slash paths such as INDIVIDUAL_DOCUMENT/NUMBER. The
        // document type entry is the only one with an EnumTranslation: it calls GetDocTypeFor and
        // defaults to -1. Name parts after the first default to a single space, and the document
        // number defaults to "0".
        return new ColumnDictionary()
        {
          { "FIRST_NAME", new ColumnDefinition()
            {
              ColumnName = "blkf_name",
              Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_NAME"),
              ColumnType = SqlDbType.NVarChar,
              Required = false,
              MaxLength = 50
            }
          },
          { "SECOND_NAME", new ColumnDefinition()
            {
              ColumnName = "blkf_middle_name",
              Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_MIDDLENAME"),
              ColumnType = SqlDbType.NVarChar,
              Required = false,
              MaxLength = 50,
              DefaultValue = " "
            }
          },
          { "THIRD_NAME", new ColumnDefinition()
            {
              ColumnName = "blkf_lastname_1",
              Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME1"),
              ColumnType = SqlDbType.NVarChar,
              Required = false,
              MaxLength = 50,
              DefaultValue = " "
            }
          },
          { "FOURTH_NAME", new ColumnDefinition()
            {
              ColumnName = "blkf_lastname_2",
              Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME2"),
              ColumnType = SqlDbType.NVarChar,
              Required = false,
              MaxLength = 50,
              DefaultValue = " "
            }
          },
          { "INDIVIDUAL_DOCUMENT/TYPE_OF_DOCUMENT", new ColumnDefinition()
            {
              ColumnName = "blkf_document_type",
              Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_TYPE"),
              ColumnType = SqlDbType.Int,
              Required = true,
              EnumTranslation = (x) => GetDocTypeFor(x),
              DefaultValue = -1
            }
          },
          { "INDIVIDUAL_DOCUMENT/NUMBER", new ColumnDefinition()
            {
              ColumnName = "blkf_document",
              Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_NUMBER"),
              ColumnType = SqlDbType.NVarChar,
              Required = true,
              MaxLength = 20,
              DefaultValue = "0"
            }
          },
          { "LISTED_ON", new ColumnDefinition()
            {
              ColumnName = "bklf_exclusion_date",
              Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_DATE"),
              ColumnType = SqlDbType.DateTime,
              Required = true,
              DefaultValue = DateTime.Now
            }
          },
          { "REASON_TYPE", new ColumnDefinition()
            {
              ColumnName = "bklf_reason_type",
              Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_REASON_TYPE"),
              ColumnType = SqlDbType.SmallInt,
              Required = false,
              DefaultValue = 6
            }
          },
          { "UN_LIST_TYPE", new ColumnDefinition()
            {
              ColumnName = "bklf_reason_description",
              Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_REASON_EXCLUSION"),
              ColumnType = SqlDbType.NVarChar,
              Required = true,
              MaxLength = 50,
              DefaultValue = String.Empty
            }
          },
          { "DURATION", new ColumnDefinition()
            {
              ColumnName = "bklf_exclusion_duration",
              Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_DURATION"),
              ColumnType = SqlDbType.Int,
              Required = false,
              DefaultValue = 9999
            }
          }
        };
      }
    }

    /// <summary>
    /// Returns the inclusion reason
    /// </summary>
    /// <param name="InclusionReasonText"></param>
    /// <returns></returns>
    private Int32 GetInclusionReasonFor(String InclusionReasonText)
    {
      try
      {
        var _dictionary = EnumHelper.ToDictionary<ENUM_BLACKLIST_REASON>();

        InclusionReasonText = "ONU";

        if (_dictionary.ContainsKey(InclusionReasonText))
        {
          return (int)(ENUM_BLACKLIST_REASON)(object)_dictionary[InclusionReasonText];
        }

        return 3;
      }
      catch (Exception)
      {
        return 3;
      }
    }

    /// <summary>
    /// Function to transformate the document type given in the ONU blacklist to an id document in ours Bralavia Blacklist.
    /// </summary>
    /// <param name="DocTypeString"></param>
    /// <returns></returns>
    private Int32 GetDocTypeFor(String DocTypeString)
    {
      // Trims the text and compares it ignoring case. " Passport " looks for PASSPORT, then
      // PASAPORTE; "National Identification Number" looks for DNI; anything else looks for OTHER,
      // then OTRO. The result is -1 when the chosen name is absent, and a null argument throws on
      // Trim.
      Int32 _doc_type = -1;

      if (_dtDocTypes == null)
      {
        _dtDocTypes = IdentificationTypes.GetIdentificationTypes(true, false);

        //Add an empty too!
        DataRow _new_row = _dtDocTypes.NewRow();
        // Column 0 must hold the id and column 1 the name, the same positions FindInTypes reads;
        // this row, with id -1 and an empty name, goes first.
        _new_row[0] = -1;
        _new_row[1] = "";
        _dtDocTypes.Rows.InsertAt(_new_row, 0);
      }

      if (DocTypeString.Trim().ToUpperInvariant() == "PASSPORT")
      {
        _doc_type = FindInTypes("PASSPORT");

        // A -1 here means no PASSPORT row was found, which triggers the second spelling.
        if (_doc_type < 0)
        {
          _doc_type = FindInTypes("PASAPORTE");
        }
      }
      else
      {
        if (DocTypeString.Trim().ToUpperInvariant() == "NATIONAL IDENTIFICATION NUMBER")
        {
          _doc_type = FindInTypes("DNI");
        }
        else
        {
          _doc_type = FindInTypes("OTHER");

          if (_doc_type < 0)
          {
            _doc_type = FindInTypes("OTRO");
          }
        }
      }

      return _doc_type;
    }

    /// <summary>
    /// Function to find a not predefined DOcument type.
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    private Int32 FindInTypes(String key)
    {
      // Returns the id of the first row whose name equals the key, ignoring case and surrounding
      // spaces, or -1 when none does. The cast requires column 0 to hold a boxed Int32; any other
      // numeric type throws InvalidCastException.
      Int32 _match_in_types = -1;

      foreach (DataRow _row in _dtDocTypes.Rows)
      {
        if (_row[1].ToString().Trim().ToUpperInvariant().Equals(key.Trim().ToUpperInvariant()))
        {
          _match_in_types = (Int32)_row[0];

          return _match_in_types;
        }
      }

      return _match_in_types;
    }
  }
}
