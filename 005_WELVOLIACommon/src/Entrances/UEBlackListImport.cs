/*
 * Configures the import of an EU-origin blacklist from XML into blacklist_file_imported by
 * overriding the ImportFromXml members for the row node ENTITY, the origin UE and a map from XML
 * keys to target columns. Unlike the UN import, two entries work on node lists: the exclusion date
 * comes from an attribute of the NAME node, and the document type depends on whether a PASSPORT
 * node is present. The document number is cut at its first parenthesis. Document type ids come
 * from a static identification type table, which is loaded on first use and shared by all
 * instances of this class.
 */
using System;
using System.Data;
using System.Xml;
using WELVOLIA.Common;
using WELVOLIA.Common.Entrances.Enums;

namespace WELVOLIA.Common.Entrances
{
  public class UEBlackListImport : ImportFromXml
  {
    #region ClassAttributes

    /// <summary>
    /// This cache is separate from the one in OnuBlackListImport. GetPassaportFor fills it and puts
    /// a row with id -1 and an empty description first.
    /// </summary>
    static DataTable _dtDocTypes;

    #endregion ClassAttributes

    #region Constructors

    public UEBlackListImport(String logFile)
      : base(logFile)
    {
      // The log file path is kept in FileOut as well as passed to the base constructor.
      FileOut = logFile;
    }

    public UEBlackListImport() : base() { }

    #endregion Constructors

    #region Properties

    public override String TableName
    {
      get { return "blacklist_file_imported"; }
    }
    
    public override ENUM_BLACKLIST_ORIGIN Origin
    {
      get { return ENUM_BLACKLIST_ORIGIN.UE; }
    }

    public override string RootNode
    {
      // The row node for this source is ENTITY, whereas the UN file uses INDIVIDUALS/INDIVIDUAL.
      get { return "ENTITY"; }
    }

    public override ColumnDictionary ColumnMatches
    {
      get
      {
        // The dictionary is built anew on each read of the property, so the resource strings are
        // fetched every time. The NAME key feeds the exclusion date through GetDateExclusion
        // rather than a name column.
        return new ColumnDictionary() {
            {
             "NAME", new ColumnDefinition() { 
                  ColumnName = "bklf_exclusion_date", 
                  Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_DATE"), 
                  ColumnType = System.Data.SqlDbType.DateTime, 
                  Required = true,
                  FindNodesDateTime = x => GetDateExclusion(x)
              } 
            },
            {
              "NAME/WHOLENAME", new ColumnDefinition() {
                ColumnName = "blkf_name",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_NAME"),
                ColumnType = System.Data.SqlDbType.NVarChar,
                Required = false,
                MaxLength = 50,
              }
            },
            {
              "NAME/MIDDLENAME", new ColumnDefinition() {
                ColumnName = "blkf_middle_name",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_MIDDLENAME"),
                ColumnType = System.Data.SqlDbType.NVarChar,
                Required = false,
                MaxLength = 50,
                DefaultValue = " "
              }
            },
            {
              "NAME/LASTNAME", new ColumnDefinition() {
                ColumnName = "blkf_lastname_1",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME1"),
                ColumnType = System.Data.SqlDbType.NVarChar,
                Required = false,
                MaxLength = 50,
                DefaultValue = " "
              }
            },
            {
              "NAME/LASTNAME2", new ColumnDefinition() {
                ColumnName = "blkf_lastname_2",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME2"),
                ColumnType = System.Data.SqlDbType.NVarChar,
                Required = false,
                MaxLength = 50,
                DefaultValue = " "
              }
            },
            {
              "PASSPORT", new ColumnDefinition() {
                ColumnName = "blkf_document_type",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_TYPE"),
                ColumnType = System.Data.SqlDbType.Int,
                Required = true, 
                FindNodesInt = x => GetPassaportFor(x),
                DefaultValue = (int)-1,
              }
            },
            {
              "PASSPORT/NUMBER", new ColumnDefinition() {
                ColumnName = "blkf_document",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_NUMBER"),
                ColumnType = System.Data.SqlDbType.NVarChar,
                Required = true,
                FormatString = new Func<string, string>(x => GetDocumentNumber(x)),
                MaxLength = 20,
                DefaultValue = "0"
              }
            },
            {
              "REASON", new ColumnDefinition() {
                ColumnName = "bklf_reason_description",
                Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_REASON_EXCLUSION"),
                ColumnType = System.Data.SqlDbType.NVarChar,
                Required = true,
                MaxLength = 50,
                DefaultValue = "UE"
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
            },
            {
              "BIRTHDATE", new ColumnDefinition(){
                  ColumnName = "blkf_birth_date", 
                  Alias = Resource.String("STR_FRM_SEARCH_CUSTOMER_BIRTH_DATE1"), 
                  ColumnType = System.Data.SqlDbType.DateTime, 
                  Required = false,
                  DefaultValue = "",
              }
            }
        };
      }
    }

    #endregion Properties

    #region Private functions

    /// <summary>
    /// This supplies the exclusion date for the NAME key. It scans the given nodes, takes the first
    /// one named NAME, and parses its reg_date attribute with DateTime.Parse under the current
    /// culture. With no NAME node, the result is DateTime.MinValue.
    /// </summary>
    private DateTime GetDateExclusion(XmlNodeList nodes)
    {
      DateTime _retVal;

      _retVal = DateTime.MinValue;
      foreach (XmlNode _node in nodes)
      {
        if (_node.Name == "NAME")
        {
          _retVal = DateTime.Parse(_node.Attributes["reg_date"].InnerText);
          break;
        }
      }

      return _retVal;
    }

    /// <summary>
    /// Keeps the text before the first '('. For example, "X123 (old)" gives "X123 " with its
    /// trailing space, and text without '(' is returned whole. No trimming is done here.
    /// </summary>
    private string GetDocumentNumber(string document)
    {
      string[] _result;
      _result = document.Split('(');

      if (_result.Length > 0)
      {
        return _result[0];
      }
      else
      {
        return "0";
      }
    }

    /// <summary>
    /// Turns the node list of one entity into an identification type id, or -1 when no type
    /// matches.
    /// </summary>
    private int GetPassaportFor(XmlNodeList nodes)
    {
      string DocTypeString;
      int _retVal;

      DocTypeString = "OTHER";
      _retVal = -1;

      // Each node's name replaces DocTypeString, and the loop stops at the first PASSPORT. If
      // there is none, the last node's name remains, and an empty list keeps the initial OTHER.
      // For example, nodes NAME, PASSPORT, BIRTHDATE stop at PASSPORT, while nodes NAME, BIRTHDATE
      // end on BIRTHDATE and fall into the OTHER branch.
      foreach (XmlNode _node in nodes)
      {
        DocTypeString = _node.Name.ToUpperInvariant();
        if (_node.Name.ToUpperInvariant() == "PASSPORT")
        {
          break;
        }
      }

      // The table is loaded once per process and shared by instances. The row added at position 0
      // gives id -1 an empty description.
      if (_dtDocTypes == null)
      {
        _dtDocTypes = IdentificationTypes.GetIdentificationTypes(true, false);
        DataRow _drNew = _dtDocTypes.NewRow();
        _drNew[0] = -1;
        _drNew[1] = "";
        _dtDocTypes.Rows.InsertAt(_drNew, 0);
      }

      // Only PASSPORT is told apart here, with no DNI case as in the UN import. Any other name
      // looks up OTHER and then OTRO, and returns -1 if neither exists.
      if (DocTypeString.Trim().ToUpperInvariant() == "PASSPORT")
      {
        _retVal = FindInTypes("PASSPORT");
        if (_retVal < 0)
        {
          _retVal = FindInTypes("PASAPORTE");
        }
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
    /// This is the same search as in OnuBlackListImport, run over this class's own cache. It needs
    /// the table loaded first, which GetPassaportFor does before calling it.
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
