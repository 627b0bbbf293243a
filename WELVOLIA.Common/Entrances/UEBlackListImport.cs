/*
 * Maps an XML blacklist feed, read from ENTITY nodes, onto the blacklist_file_imported table and
 * marks every row with the UE origin. ColumnMatches pairs XML paths with column definitions, and
 * most of those definitions carry one of the private helpers below as a delegate. Those helpers
 * turn node lists or text into an exclusion date, a document type id, a document number, name
 * parts, a reason code and a birth date. Document type ids come from a static table that is loaded
 * on the first GetPassaportFor call and shared by all instances afterwards.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using WELVOLIA.Common.Entrances.Enums;
using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common.Entrances
{
  public class UEBlackListImport : ImportFromXml
  {
    #region Constructor

    /// <summary>
    /// FileOut receives the same log path that is handed to the base constructor, and idType fills
    /// the IdType override.
    /// </summary>
    public UEBlackListImport(String logFile, Int32 idType) : base(logFile)
    {
      this.FileOut = logFile;
      this.IdType = idType;
    }

    /// <summary>
    /// IdType stays at its default of 0 when this constructor is used.
    /// </summary>
    public UEBlackListImport()
    : base()
    { }

    #endregion

    #region Overrides
    public override string TableName
    {
      get { return "blacklist_file_imported"; }
    }

    public override Bralavia.Constants.Legacy.ENUM_BLACKLIST_ORIGIN Origin
    {
      get { return Bralavia.Constants.Legacy.ENUM_BLACKLIST_ORIGIN.ORIGIN_UE; }
    }
    public override Int32 IdType
    {
      get;
      set;
    }

    public override string RootNode
    {
      get { return "ENTITY"; }
    }

    /// <summary>
    /// A new dictionary is built on every read, so the Resource.String lookups run again each time.
    /// All four name columns share GetWholeNameIfNameIsEmpty, and that helper picks the name part
    /// from the XML node's own name, not from the dictionary key.
    /// </summary>
    public override ColumnDictionary ColumnMatches
    {
      get
      {
        return new ColumnDictionary()
          { 
            {"NAME", new ColumnDefinition() {ColumnName="bklf_exclusion_date",Alias=Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_DATE"), ColumnType = System.Data.SqlDbType.DateTime, Required = true, FindNodesDateTime= (x) => GetDateExclusion(x) }},
            {"NAME/FIRSTNAME", new ColumnDefinition() {ColumnName="blkf_name",Alias=Resource.String("STR_FRM_BLACKLIST_IMPORT_NAME"),ColumnType = System.Data.SqlDbType.NVarChar, Required = false, MaxLength = 50, FindWholeName = (x) => GetWholeNameIfNameIsEmpty(x) }},
            {"NAME/MIDDLENAME", new ColumnDefinition() {ColumnName="blkf_middle_name",Alias=Resource.String("STR_FRM_BLACKLIST_IMPORT_MIDDLENAME"),ColumnType = System.Data.SqlDbType.NVarChar, Required = false, MaxLength = 50,DefaultValue=" ",FindWholeName = (x) => GetWholeNameIfNameIsEmpty(x) }},
            {"NAME/LASTNAME", new ColumnDefinition() {ColumnName="blkf_lastname_1",Alias=Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME1"),ColumnType = System.Data.SqlDbType.NVarChar, Required = false, MaxLength = 50, DefaultValue= " ",FindWholeName = (x) => GetWholeNameIfNameIsEmpty(x) }},
            {"NAME/LASTNAME2",new ColumnDefinition() {ColumnName="blkf_lastname_2",Alias=Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME2"),ColumnType = System.Data.SqlDbType.NVarChar, Required = false, MaxLength = 50, DefaultValue= " ",FindWholeName = (x) => GetWholeNameIfNameIsEmpty(x) }},

            {"PASSPORT",new ColumnDefinition() {ColumnName="blkf_document_type",Alias=Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_TYPE"), ColumnType = System.Data.SqlDbType.Int, Required = true, FindNodesInt = (x) => GetPassaportFor(x),DefaultValue= -1}},
            {"PASSPORT/NUMBER",new ColumnDefinition() {ColumnName="blkf_document",Alias=Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_NUMBER"),ColumnType = System.Data.SqlDbType.NVarChar, Required = true, FormatString= (x) => GetDocumentNumber(x), MaxLength = 20, DefaultValue= "0"}},

            {"REASON",new ColumnDefinition() {ColumnName="bklf_reason_description",Alias=Resource.String("STR_FRM_BLACKLIST_IMPORT_REASON_EXCLUSION"),ColumnType=System.Data.SqlDbType.NVarChar, Required=true, MaxLength = 50, DefaultValue="UE"}},
            {"DURATION",new ColumnDefinition() {ColumnName="bklf_exclusion_duration",Alias=Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_DURATION"),ColumnType=System.Data.SqlDbType.Int, Required=false, DefaultValue= 9999}},
            {"REASON_TYPE",new ColumnDefinition() {ColumnName="bklf_reason_type",Alias=Resource.String("STR_FRM_BLACKLIST_IMPORT_REASON_TYPE"),ColumnType=System.Data.SqlDbType.SmallInt, EnumTranslation = (X) => GetInclusionReasonFor(X), DefaultValue = 5, Required = false}},

            {"BIRTH/DATE",new ColumnDefinition() {ColumnName="blkf_birth_date",Alias=Resource.String("STR_FRM_SEARCH_CUSTOMER_BIRTH_DATE1"),ColumnType = System.Data.SqlDbType.DateTime, Required = false, DefaultValue = System.Data.SqlTypes.SqlDateTime.MinValue, FindBirthDate = (x) => GetBirthDate(x) }}
          };


      }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// The incoming text is replaced with "UE" before the lookup, so each call returns the same
    /// value. That value is the enum entry keyed "UE" if the dictionary has one, and 3 otherwise,
    /// including when building the dictionary throws.
    /// </summary>
    private int GetInclusionReasonFor(string InclusionReasonText)
    {
      try
      {
        Dictionary<string, Enum> languageReasons = EnumHelper.ToDictionary<ENUM_BLACKLIST_REASON>();

        InclusionReasonText = "UE";
            if (languageReasons.ContainsKey(InclusionReasonText))
        {
          return (Int32)(ENUM_BLACKLIST_REASON)languageReasons[InclusionReasonText];
              }

        return 3;
      }
      catch (Exception) { return 3; }
    }

    /// <summary>
    /// Returns the reg_date attribute of the first NAME node, or DateTime.MinValue if no node has
    /// that name. A missing attribute or unparseable text throws instead.
    /// </summary>
    private DateTime GetDateExclusion(XmlNodeList nodes)
    {
      DateTime _fecha_exclusion = DateTime.MinValue;
      foreach (XmlNode _node in nodes)
      {
        if (_node.Name == "NAME")
        {
          _fecha_exclusion = DateTime.Parse(_node.Attributes["reg_date"].InnerText);

          break;
        }
      }


      return _fecha_exclusion;
    }

    /// <summary>
    /// Cached for the whole process on first use, with a placeholder row (id -1, empty description)
    /// inserted at index 0.
    /// </summary>
    private static DataTable _dtDocTypes;
    /// <summary>
    /// Split always yields at least one element, so the result is the text before the first '('.
    /// For example, "AB123(old)" gives "AB123"; the text keeps any trailing space.
    /// </summary>
    private string GetDocumentNumber(string document)
    {
      string[] _docs = document.Split('(');
      if (_docs.Length > 0)
        return _docs[0];

      return "0";
    }
    /// <summary>
    /// Chooses the document type from node names only. It returns the id of the type whose
    /// description is "PASSPORT" or "PASAPORTE" if a PASSPORT node exists, and otherwise "OTHER" or
    /// "OTRO". It returns -1 when neither description is found.
    /// </summary>
    private int GetPassaportFor(XmlNodeList nodes)
    {
      string _identificationName = "OTHER";
      int _id = -1;

      foreach (XmlNode _node in nodes)
      {
        // Assigned before the check, so after the loop this holds PASSPORT if one was found, or
        // else the last node's name; an empty list leaves "OTHER".
        _identificationName = _node.Name.ToUpperInvariant();
        if (_node.Name.ToUpperInvariant() == "PASSPORT")
        {
          break;
        }
      }

      if (_dtDocTypes == null)
      {
        _dtDocTypes = IdentificationTypes.GetIdentificationTypes(true, false);
        DataRow _dr = _dtDocTypes.NewRow();
        _dr[0] = -1;
        _dr[1] = String.Empty;
        _dtDocTypes.Rows.InsertAt(_dr, 0);
      }

      if (_identificationName.Trim().ToUpperInvariant() == "PASSPORT")
      {
        _id = FindInTypes("PASSPORT");
        if (_id < 0)
          _id = FindInTypes("PASAPORTE");
      }
      else
      {
        _id = FindInTypes("OTHER");
        if (_id < 0)
          _id = FindInTypes("OTRO");
      }

      return _id;
    }

    /// <summary>
    /// Compares column 1, trimmed and ignoring case, with the key and returns column 0 unboxed as
    /// int. This cast needs that column to hold Int32 values.
    /// </summary>
    private int FindInTypes(string key)
    {
      foreach (DataRow _dr in _dtDocTypes.Rows)
      {
        if (_dr[1].ToString().Trim().ToUpperInvariant().Equals(key.Trim().ToUpperInvariant()))
          return (int)_dr[0];
      }

      return -1;
    }

    /// <summary>
    /// Walks the nodes and returns the text of the first FIRSTNAME, MIDDLENAME, LASTNAME or
    /// LASTNAME2 node that has text. For an empty one, it splits the text of a WHOLENAME sibling
    /// under the same parent. Returns an empty string if nothing qualifies.
    /// </summary>
    private String GetWholeNameIfNameIsEmpty(XmlNodeList nodes)
    {
      String _nameOfNode = String.Empty;
      String _itemName;

      foreach (XmlNode _node in nodes)
      {
        _itemName = _node.Name;
        switch (_itemName)
        {
          case "FIRSTNAME":
            if (String.IsNullOrEmpty(_node.InnerText))
            {
              // Reached only for an empty name node, and the parent must then carry an Id
              // attribute or the lookup throws.
              _nameOfNode = _node.ParentNode.Attributes["Id"].InnerText;
              foreach (XmlNode _wholeNameNode in _node.ParentNode.ChildNodes)
              {
                if (_wholeNameNode.ParentNode.Attributes["Id"].InnerText == _nameOfNode
                  && _wholeNameNode.Name == "WHOLENAME")
                {
                  _itemName = SplitWholeName("FIRSTNAME", _wholeNameNode.InnerText);

                  return _itemName;
                }
              }
              // Without a WHOLENAME sibling, the empty node is skipped and the next node in the
              // list is tried.
              continue;
            }
            else
              _itemName = _node.InnerText;

            return _itemName;

          case "MIDDLENAME":
            if (String.IsNullOrEmpty(_node.InnerText))
            {
              _nameOfNode = _node.ParentNode.Attributes["Id"].InnerText;
              foreach (XmlNode _wholeNameNode in _node.ParentNode.ChildNodes)
              {
                if (_wholeNameNode.ParentNode.Attributes["Id"].InnerText == _nameOfNode
                  && _wholeNameNode.Name == "WHOLENAME")
                {
                  _itemName = SplitWholeName("MIDDLENAME", _wholeNameNode.InnerText);

                  return _itemName;
                }
              }
              continue;
            }
            else
              _itemName = _node.InnerText;

            return _itemName;

          case "LASTNAME":
            if (String.IsNullOrEmpty(_node.InnerText))
            {
              _nameOfNode = _node.ParentNode.Attributes["Id"].InnerText;
              foreach (XmlNode _wholeNameNode in _node.ParentNode.ChildNodes)
              {
                if (_wholeNameNode.ParentNode.Attributes["Id"].InnerText == _nameOfNode
                  && _wholeNameNode.Name == "WHOLENAME")
                {
                  _itemName = SplitWholeName("LASTNAME", _wholeNameNode.InnerText);

                  return _itemName;
                }
              }
              continue;
            }
            else
              _itemName = _node.InnerText;

            return _itemName;

          case "LASTNAME2":
            if (String.IsNullOrEmpty(_node.InnerText))
            {
              _nameOfNode = _node.ParentNode.Attributes["Id"].InnerText;
              foreach (XmlNode _wholeNameNode in _node.ParentNode.ChildNodes)
              {
                if (_wholeNameNode.ParentNode.Attributes["Id"].InnerText == _nameOfNode
                  && _wholeNameNode.Name == "WHOLENAME")
                {
                  _itemName = SplitWholeName("LASTNAME2", _wholeNameNode.InnerText);

                  return _itemName;
                }
              }
              continue;
            }
            else
              _itemName = _node.InnerText;

            return _itemName;


          default:
            continue;
        }
      }

      return String.Empty;
    }

    /// <summary>
    /// Splits on single spaces and takes the token at the position for the part: 0 for the first
    /// name, 1 for the middle name, 2 for the last name, 3 or 4 for the second last name. A missing
    /// position gives an empty string. Repeated spaces create empty tokens and shift positions:
    /// "ANA  RUIZ" gives FIRSTNAME "ANA" and MIDDLENAME "".
    /// </summary>
    private String SplitWholeName(String itemName, String itemValue)
    {
      String[] _splitedWholeName = itemValue.Split(' ');

      String _returnData = String.Empty;

      if (_splitedWholeName.Length > 0)
      {
        switch (itemName)
        {
          case "FIRSTNAME":
            _returnData = _splitedWholeName[0];

            return _returnData;

          case "MIDDLENAME":
            if (_splitedWholeName.Length >= 2)
              _returnData = _splitedWholeName[1];

            return _returnData;

          case "LASTNAME":
            if (_splitedWholeName.Length >= 3)
              _returnData = _splitedWholeName[2];

            return _returnData;

          case "LASTNAME2":
            if (_splitedWholeName.Length >= 4)
              _returnData = _splitedWholeName[3];

            // With five or more tokens the fifth wins. "A B C D E" yields "E" for LASTNAME2, while
            // "A B C D" yields "D".
            if (_splitedWholeName.Length >= 5)
              _returnData = _splitedWholeName[4];

            return _returnData;

          default:
            return _returnData;
        }
      }
      else
        return _returnData;
    }

    /// <summary>
    /// Returns the parsed text of the first DATE node, or SqlDateTime.MinValue as a DateTime when
    /// there is no DATE node or its text fails to parse. This keeps the result within the SQL
    /// datetime range.
    /// </summary>
    private DateTime GetBirthDate(XmlNodeList nodes)
    {
      var datetimeResult = (DateTime)System.Data.SqlTypes.SqlDateTime.MinValue;
      var datetimeResultConvertion = System.Data.SqlTypes.SqlDateTime.MinValue;
      foreach (XmlNode _node in nodes)
      {
        if (_node.Name == "DATE")
        {
          // A failed TryParse sets the out value to DateTime.MinValue, which is below the SQL
          // datetime range, so it is reset here.
          if (DateTime.TryParse(_node.InnerText, out datetimeResult) == false)
          {
            datetimeResult = datetimeResultConvertion.Value;
          }

          break;
        }
      }

      return datetimeResult;
    }

    #endregion
  }
}
