//------------------------------------------------------------------------------
// MODULE NAME:   Catalog.cs
// DESCRIPTION:   General Catalog functions
//------------------------------------------------------------------------------

using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Bralavia.Database;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Reads catalog data from the CATALOGS and CATALOG_ITEMS tables and turns the rows into
  /// in-memory objects. Each instance method opens its own DB_TRX, builds parameterized SQL in a
  /// StringBuilder, runs it on that transaction's connection and maps the rows into Catalog_Item
  /// objects. The short GetCatalogItems overloads pass through to the three-argument version, and
  /// GetCatalogItemName searches that version's result. The static GetCatalogItems instead fills a
  /// dictionary of group names keyed by composite codes, and it reports failure by returning false
  /// instead of throwing. The class keeps no state between calls.
  /// </summary>
  public class Catalog
  {
    #region Stractures

    /// <summary>
    /// One entry of the dictionary built by the static GetCatalogItems: GroupName is the catalog's
    /// CAT_NAME, and Code is the composite ITEM_ID (system type followed by a six-digit item
    /// number) that also serves as the dictionary key.
    /// </summary>
    public struct CATALOG_ITEMS_LIST
    {
      public String GroupName;
      public Int32 Code;
      public String Name;
    }

    /// <summary>
    /// Row of CATALOG_ITEMS. It implements IComparable so that a List of items can be sorted by
    /// Name with Sort().
    /// </summary>
    public class Catalog_Item : IComparable
    {
      /// <summary>
      /// Builds a placeholder with zero ids, empty strings and Enabled true; the readers below
      /// start from it and overwrite only the columns they select.
      /// </summary>
      public Catalog_Item()
        : this(0, 0, String.Empty, String.Empty, true)
      {
      }

      public Catalog_Item(Int32 CatalogId, Int64 ItemId, String Name, String Description, Boolean Enabled)
      {
        this.CatalogId = CatalogId;
        this.Name = Name;
        this.Description = Description;
        this.CatalogItemId = ItemId;
        this.Enabled = Enabled;
      }  // CatalogItem

      #region Properties

      public Int64 CatalogItemId
      {
        get { return catalog_item_id; }
        set { catalog_item_id = value; }
      }
      public String Description
      {
        get { return description; }
        set { description = value; }
      }
      public String Name
      {
        get { return name; }
        set { name = value; }
      }
      public Int64 CatalogId
      {
        get { return catalog_id; }
        set { catalog_id = value; }
      }
      public Boolean Enabled
      {
        get { return enabled; }
        set { enabled = value; }
      }

      #endregion // Properties

      //------------------------------------------------------------------------------
      // PURPOSE: Compare method, we want to order base on name.
      //
      //  PARAMS:
      //      - INPUT:
      //         - Catalog Item
      //
      //      - OUTPUT :
      //
      // RETURNS:
      //     Int32
      public int CompareTo(Object obj)
      {
        // Under the IComparable convention any instance sorts after null. An argument that is not
        // a Catalog_Item makes the cast below throw InvalidCastException.
        if (obj == null) return 1;

        Catalog_Item otherElem = (Catalog_Item)obj;
        if (otherElem != null)
          return this.Name.CompareTo(otherElem.Name);

        return 1;
      }
      #region Attributes

      private Int64 catalog_id;
      private String name;
      private String description;
      private Int64 catalog_item_id;
      private Boolean enabled;

      #endregion

    } // Catalog_Item
    #endregion

    //------------------------------------------------------------------------------
    // PURPOSE: Get catalogs give Catalog_system_id 
    //    
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT :
    // 
    // RETURNS:
    //

    public void GetCatalog(int SystemType)
    {
      // Looks up the CAT_ID for a system type. ExecuteScalar reads only the first column of the
      // first row, so if several catalogs share the type, only one id is read.
      StringBuilder _sb;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        _sb = new StringBuilder();
        _sb.AppendLine("     SELECT   CAT_ID ");
        _sb.AppendLine("       FROM   CATALOGS ");
        _sb.AppendLine("      WHERE   CAT_SYSTEM_TYPE  =  @pSystemType ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _sql_cmd.Parameters.Add("@pSystemType", SqlDbType.Int).Value = SystemType;
          Object _obj = _sql_cmd.ExecuteScalar();

          // ExecuteScalar returns null when no row matches and DBNull.Value when the column is
          // NULL. Both cases skip the conversion.
          if (_obj != null && _obj != DBNull.Value)
          {
            Int64 _catalog_id = Convert.ToInt64(_obj);
          }
        }
      }
    } //Getcatalog
    #region Catalog_Item

    /// <summary>
    /// Returns the enabled items of every catalog of the given type, in the order the database
    /// returns them.
    /// </summary>
    public List<Catalog_Item> GetCatalogItems(CatalogSystemType SystemType)
    {
      return GetCatalogItems(SystemType, 0, false);
    }

    /// <summary>
    /// Same as above, across every catalog of the type, sorted by name in ascending order when
    /// OrderByName is true.
    /// </summary>
    public List<Catalog_Item> GetCatalogItems(CatalogSystemType SystemType, Boolean OrderByName)
    {
      return GetCatalogItems(SystemType, 0, OrderByName);
    }
    //------------------------------------------------------------------------------
    // PURPOSE: Get Catalog Items list given Catalog_system_id 
    //    
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT :
    // 
    // RETURNS:

   

    public List<Catalog_Item> GetCatalogItems(CatalogSystemType SystemType, Int64 CatalogId, Boolean OrderByName)
    {
      // Returns only enabled items. A CatalogId of zero or less leaves out the catalog filter, so
      // items from all catalogs of the type are returned. The list is empty, never null, when
      // nothing matches.
      List<Catalog_Item> _catalog_item_list = new List<Catalog_Item>();
      StringBuilder _sb;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        _sb = new StringBuilder();
        _sb.AppendLine("  SELECT   CAI_ID, CAI_NAME, CAT_ID           ");
        _sb.AppendLine("    FROM   CATALOG_ITEMS                      ");
        _sb.AppendLine("    JOIN   CATALOGS                           ");
        _sb.AppendLine("      ON   CAT_ID  =  CAI_CATALOG_ID          ");
        _sb.AppendLine("   WHERE   CAT_SYSTEM_TYPE  =  @pSystemType   ");
        _sb.AppendLine("     AND   CAI_ENABLED      =  @pEnabled      ");

        // The SQL clause and the matching parameter further down are both added only under this
        // same test. The two tests must stay in step, or the command would fail for a missing or
        // unreferenced @pCatalogId.
        if (CatalogId > 0)
        {
          _sb.AppendLine("     AND   CAT_ID      =  @pCatalogId      ");
        }

        // Without ORDER BY, SQL Server does not guarantee any row order.
        if (OrderByName)
        {
          _sb.AppendLine("   ORDER BY   CAI_NAME  ASC                ");
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _sql_cmd.Parameters.Add("@pSystemType", SqlDbType.Int).Value = (Int32)SystemType;
          _sql_cmd.Parameters.Add("@pEnabled", SqlDbType.Bit).Value = true;

          if (CatalogId > 0)
          {
            _sql_cmd.Parameters.Add("@pCatalogId", SqlDbType.Int).Value = CatalogId;
          }

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              Catalog_Item _catalog_item = new Catalog_Item();
              // GetInt64 needs the columns to be BIGINT on the server, or it throws
              // InvalidCastException. Description is left empty and Enabled stays true from the
              // default constructor.
              _catalog_item.CatalogItemId = _sql_reader.GetInt64(0);
              _catalog_item.Name = _sql_reader.GetString(1);
              _catalog_item.CatalogId = _sql_reader.GetInt64(2);
              _catalog_item_list.Add(_catalog_item);
            }
          }
        }
      }

      return _catalog_item_list;
    } //GetCatalogItems
    #endregion

    /// <summary>
    /// Same query with an OnlyEnabled switch. When it is false, disabled items are returned too,
    /// and each item's Enabled field is read from CAI_ENABLED. Unlike the three-argument overload,
    /// OrderByName sorts in descending order here.
    /// </summary>
    public List<Catalog_Item> GetCatalogItems(CatalogSystemType SystemType, Int64 CatalogId, Boolean OrderByName, Boolean OnlyEnabled)
    {
      List<Catalog_Item> _catalog_item_list = new List<Catalog_Item>();
      StringBuilder _sb;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        _sb = new StringBuilder();
        _sb.AppendLine("  SELECT   CAI_ID, CAI_NAME, CAT_ID, CAI_ENABLED     ");
        _sb.AppendLine("    FROM   CATALOG_ITEMS                             ");
        _sb.AppendLine("    JOIN   CATALOGS                                  ");
        _sb.AppendLine("      ON   CAT_ID  =  CAI_CATALOG_ID                 ");
        _sb.AppendLine("   WHERE   CAT_SYSTEM_TYPE  =  @pSystemType          ");

        if (OnlyEnabled)
        {
          _sb.AppendLine("     AND   CAI_ENABLED      =  @pEnabled      ");
        }

        if (CatalogId > 0)
        {
          _sb.AppendLine("     AND   CAT_ID   =  @pCatalogId      ");
        }

        if (OrderByName)
        {
          _sb.AppendLine("   ORDER BY   CAI_NAME  DESC                ");
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _sql_cmd.Parameters.Add("@pSystemType", SqlDbType.Int).Value = (Int32)SystemType;
          // @pEnabled is added even when OnlyEnabled is false; SQL Server ignores a parameter that
          // the text never references.
          _sql_cmd.Parameters.Add("@pEnabled", SqlDbType.Bit).Value = true;

          if (CatalogId > 0)
          {
            _sql_cmd.Parameters.Add("@pCatalogId", SqlDbType.Int).Value = CatalogId;
          }

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              Catalog_Item _catalog_item = new Catalog_Item();
              _catalog_item.CatalogItemId = _sql_reader.GetInt64(0);
              _catalog_item.Name = _sql_reader.GetString(1);
              _catalog_item.CatalogId = _sql_reader.GetInt64(2);
              _catalog_item.Enabled = _sql_reader.GetBoolean(3);
              _catalog_item_list.Add(_catalog_item);
            }
          }
        }
      }

      return _catalog_item_list;
    }
    /// <summary>
    /// Searches in a straight line through the enabled items of every catalog of the given system
    /// type and returns the first one whose CatalogItemId matches. It returns String.Empty when
    /// none matches, and every call queries the database again.
    /// </summary>
    public string GetCatalogItemName(CatalogSystemType CatalogId, int ItemId)
    {
      foreach (Catalog_Item _catalog_item in GetCatalogItems(CatalogId))
      {
        if (_catalog_item.CatalogItemId == ItemId)
        {
          return _catalog_item.Name;
        }
      }

      return String.Empty;
    }
    /// <summary>
    /// Builds the IN list of SQL placeholders from systemTypes. Null selects all four types, and
    /// types other than these four are ignored. An empty list, or one holding none of the four,
    /// leaves the list empty, so "IN()" fails as SqlException and the method returns false.
    /// </summary>
    public static Boolean GetCatalogItems(out Dictionary<Int32, CATALOG_ITEMS_LIST> CatalogDictionary, SqlTransaction SqlTrx, List<CatalogSystemType> systemTypes = null)
    {
      String _item_list_types = String.Empty;
      CatalogDictionary = new Dictionary<Int32, CATALOG_ITEMS_LIST>();

      if (systemTypes == null)
      {
        _item_list_types = "@pCatClassType, @pCatGameDesc, @pCatProgType, @pCatNumReels";
      }
      else
      {
        foreach (CatalogSystemType systemType in systemTypes)
        {
          if (systemType == CatalogSystemType.ClassType)
          {
            // The conditional operator puts a comma before every placeholder except the first. A
            // type listed twice repeats its placeholder, which the IN clause accepts.
            _item_list_types += string.IsNullOrEmpty(_item_list_types) ? "@pCatClassType" : ", @pCatClassType";
          }

          if (systemType == CatalogSystemType.GameDescription)
          {
            _item_list_types += string.IsNullOrEmpty(_item_list_types) ? "@pCatGameDesc" : ", @pCatGameDesc";
          }

          if (systemType == CatalogSystemType.ProgressiveType)
          {
            _item_list_types += string.IsNullOrEmpty(_item_list_types) ? "@pCatProgType" : ", @pCatProgType";
          }

          if (systemType == CatalogSystemType.NumReelsType)
          {
            _item_list_types += string.IsNullOrEmpty(_item_list_types) ? "@pCatNumReels" : ", @pCatNumReels";
          }
        }
      }

      try
      {
        StringBuilder _sb = new StringBuilder();
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // ITEM_ID joins the system type text with the item number padded to six digits. For
          // example, type 3 and item 42 give "3" + "000042" = 3000042. The two WYSIWYG rows are
          // made up rather than read: one per WYSIWYG catalog with suffix 000000 named 'Y', and
          // one with suffix 000001 named 'N'.
          _sb.Append(@"
							SELECT
								*
							FROM
							(
								SELECT
									C.CAT_NAME,
									CONVERT(BIGINT,CONVERT(VARCHAR,C.CAT_SYSTEM_TYPE) + RIGHT('000000'+CAST(ISNULL(CI.CAI_CATALOG_ITEM_ID, 0) AS VARCHAR(6)),6)) AS ITEM_ID , 
									CONVERT(VARCHAR, ISNULL(CI.CAI_NAME, '')) as ITEM_NAME
								FROM CATALOGS C
									INNER JOIN CATALOG_ITEMS CI
										ON CI.CAI_CATALOG_ID = C.CAT_ID
								WHERE C.CAT_SYSTEM_TYPE IN(" + _item_list_types + @")

								UNION ALL

								SELECT
									C.CAT_NAME CAT_NAME,
									CONVERT(BIGINT,CONVERT(VARCHAR, @pCatWAP) + '000000') ITEM_ID,  
									'Y' ITEM_NAME
								FROM CATALOGS C
								WHERE C.CAT_SYSTEM_TYPE IN(@pCatWAP)

								UNION ALL

								SELECT
									C.CAT_NAME,
									CONVERT(BIGINT,CONVERT(VARCHAR, @pCatWAP) + '000001') ITEM_ID, 
									'N' ITEM_NAME
								FROM CATALOGS C
								WHERE C.CAT_SYSTEM_TYPE IN(@pCatWAP)

							) CAT_ITEMS
					");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // Each placeholder gets its parameter only if the text contains it, so a type listed
            // twice still adds only one SqlParameter, and types left out add none.
            if (_item_list_types.Contains("@pCatClassType"))
            {
              _sql_cmd.Parameters.Add("@pCatClassType", SqlDbType.SmallInt).Value = CatalogSystemType.ClassType;
            }

            if (_item_list_types.Contains("@pCatGameDesc"))
            {
              _sql_cmd.Parameters.Add("@pCatGameDesc", SqlDbType.SmallInt).Value = CatalogSystemType.GameDescription;
            }

            if (_item_list_types.Contains("@pCatProgType"))
            {
              _sql_cmd.Parameters.Add("@pCatProgType", SqlDbType.SmallInt).Value = CatalogSystemType.ProgressiveType;
            }

            if (_item_list_types.Contains("@pCatNumReels"))
            {
              _sql_cmd.Parameters.Add("@pCatNumReels", SqlDbType.SmallInt).Value = CatalogSystemType.NumReelsType;
            }

            // @pCatWAP is always bound because the two WYSIWYG branches of the UNION always
            // reference it.
            _sql_cmd.Parameters.Add("@pCatWAP", SqlDbType.SmallInt).Value = CatalogSystemType.WYSIWYG;
            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              CATALOG_ITEMS_LIST _item;
              Int32 i = 0;
              while (_sql_reader.Read())
              {
                i++;
                _item.GroupName = _sql_reader.GetString(0);
                // The BIGINT code is cast to Int32, so codes above Int32.MaxValue wrap around. A
                // repeated key, such as two WYSIWYG catalogs producing the same Y code, makes
                // Dictionary.Add throw ArgumentException. The general catch below turns that into
                // a false return, and the entries already added stay in CatalogDictionary.
                _item.Code = (Int32)_sql_reader.GetSqlInt64(1);
                _item.Name = _sql_reader.GetString(2);

                CatalogDictionary.Add((Int32)_sql_reader.GetSqlInt64(1), _item);
              }
            }
          }

          return true;
        }
      }
      catch (SqlException _sql_ex)
      {
        // SQL errors are only logged as warnings with their number and stack trace. Callers learn
        // of the failure only from the false return.
        Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }
  }
}
