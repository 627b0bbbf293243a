/*
 * BlackListInternal mirrors one row of the internal block list. BlackList is the connector that
 * checks a customer against that table; its CallOrder is 1 and its SourceType is Internal.
 * AreAnyDocumentsBlackListed resolves the INTERNALACCOUNT document to card data,
 * GetBlackListResult queries the table joined to its list type for that account, and
 * BuildBlackListServiceResult turns each row into a CustomersResult. The column order in
 * m_fields_array defines both the SELECT list and the ItemArray positions read back, so the two
 * must stay in step.
 */
using System;

namespace WELVOLIA.Common.Entrances.Entities.Persistence
{
  /// <summary>
  /// ListId is nullable because an entry need not belong to an imported list.
  /// </summary>
  public class BlackListInternal
  {
    public long BlackListInternalId { get; set; }
    public long AccountId { get; set; }    
    public DateTime InclusionDate { get; set; }
    public short Reason { get; set; }
    public String ReasonDescription { get; set; }    
    public Int32? ListId { get; set; }
  }
}

namespace WELVOLIA.Common.Entrances.Entities.Persistence
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.SqlClient;
  using System.Linq;
  using System.Text;
  using WELVOLIA.Common.Entrances.Enums;
  using WELVOLIA.Common.Utilities.Extensions;
  using WELVOLIA.Entrances.BlackList.Model.Interfaces;
  using WELVOLIA.Entrances.BlackList.Model.DTO;
  using Bralavia.Database;

  public class BlackList : BlackListConnector
  {
    /// <summary>
    /// The last three column names belong to the blacklist_file_imported_type table joined in
    /// GetBlackListResult, not to this table.
    /// </summary>
    private static string TABLE_NAME = "blacklist_internal_block_list";
    private static string TABLE_COLUMN_ACCOUNT_ID = "bkl_account_id";
    private static string TABLE_COLUMN_INCLUSION_DATE = "bkl_inclusion_date";
    private static string TABLE_COLUMN_REASON = "bkl_reason";
    private static string TABLE_COLUMN_REASON_DESCRIP = "bkl_reason_description";
    private static string TABLE_COLUMN_LIST_ID = "bkl_list_id";
    private static string TABLE_COLUMN_LIST_NAME = "bklt_name";
    private static string TABLE_COLUMN_ENTRANCE_ALLOWED = "bklt_entrance_allowed";
    private static string TABLE_COLUMN_LIST_TYPE = "bklt_list_type";
    /// <summary>
    /// A row whose list type equals this value is always reported as not permitted to enter.
    /// </summary>
    private static int CONST_LIST_TYPE_INTERNAL = 0;

    /// <summary>
    /// Array.IndexOf on this array gives each column's ItemArray position, because the SELECT uses
    /// the same order. Index 0, the account id, also drives the WHERE clause and the DataTable
    /// filter.
    /// </summary>
    private static readonly string[] m_fields_array = new string[]{
      TABLE_COLUMN_ACCOUNT_ID,
      TABLE_COLUMN_INCLUSION_DATE,
      TABLE_COLUMN_REASON,
      TABLE_COLUMN_REASON_DESCRIP,
      TABLE_COLUMN_LIST_ID,
      TABLE_COLUMN_LIST_NAME,
      TABLE_COLUMN_ENTRANCE_ALLOWED,
      TABLE_COLUMN_LIST_TYPE};

    private static readonly string m_fields = string.Join(",", m_fields_array);

    public override int CallOrder => 1; // the first to be called
    public override int SourceType => (int)BlackListSourceTypes.Internal;

    /// <summary>
    /// Check if any of the documents is in the blacklist.
    /// </summary>
    /// <param name="Documents"></param>
    /// <returns>The BLACK LIST RESULT</returns>
    public override BlackListServiceResult AreAnyDocumentsBlackListed(IDictionary<Int32, string> Documents)
    {
      // This object is filled by DB_CardGetPersonalData. The query then uses its AccountId, not
      // the parsed number.
      CardData _customer_data = new CardData();

      // Only the INTERNALACCOUNT entry is examined; every other document type in the dictionary is
      // ignored. A null dictionary throws here.
      if (Documents.ContainsKey((int)DocumentTypes.INTERNALACCOUNT))
      {
        // Get the account data and check it in the internal black list
        String _external_id = Documents[(int)DocumentTypes.INTERNALACCOUNT];
        long _out_int;
        // If the id fails the whitespace check, does not parse as a long, or the card lookup
        // returns false, the blacklist query is skipped and the method falls through to a
        // not-found result.
        if (!_external_id.IsNullOrWhiteSpace() && long.TryParse(_external_id, out _out_int) && CardData.DB_CardGetPersonalData(_out_int, _customer_data))
        {
          BlackListServiceResult _result = GetBlackListResult(_customer_data.AccountId);
          if (_result.FoundResults) return _result;
        }
      }
      
      return new BlackListServiceResult { FoundResults = false };
    }

    /// <summary>
    /// Refresh cache blacklists values.
    /// </summary>
    public override void RefreshCache() { }

    /// <summary>
    /// The class holds no instance resources: each query opens and disposes its own DB_TRX.
    /// </summary>
    public override void Dispose()
    { }

    /// <summary>
    /// Build the result with blacklist entries retrived from the database
    /// </summary>
    /// <param name="ResultList"></param>
    /// <returns></returns>
    private static BlackListServiceResult BuildBlackListServiceResult(DataRow[] ResultList)
    {
      Int32 _count = 0;
      // FoundResults is set to true unconditionally, which relies on GetBlackListResult passing
      // only non-empty row arrays.
      BlackListServiceResult _output = new BlackListServiceResult { FoundResults = true };
      _output.Results = new CustomersResult[ResultList.Length];

      foreach (DataRow ResultItem in ResultList)
      {
        String _item_list_name = "";
        Int32 _item_list_id = 0;
        Boolean _item_entrance_allowed = false;

        // List name, list id and entrance flag can be DBNull when no list type row matches. In
        // that case they keep the defaults "", 0 and false.
        if (!DBNull.Value.Equals(ResultItem.ItemArray[Array.IndexOf(m_fields_array, TABLE_COLUMN_LIST_NAME)]))
          _item_list_name = (String)ResultItem.ItemArray[Array.IndexOf(m_fields_array, TABLE_COLUMN_LIST_NAME)];
        if (!DBNull.Value.Equals(ResultItem.ItemArray[Array.IndexOf(m_fields_array, TABLE_COLUMN_LIST_ID)]))
          _item_list_id = (Int32)ResultItem.ItemArray[Array.IndexOf(m_fields_array, TABLE_COLUMN_LIST_ID)];
        // The stored flag is inverted into a not-permitted value. For example,
        // bklt_entrance_allowed = 1 gives false, and 0 gives true.
        if (!DBNull.Value.Equals(ResultItem.ItemArray[Array.IndexOf(m_fields_array, TABLE_COLUMN_ENTRANCE_ALLOWED)]))
          _item_entrance_allowed = !(Boolean)ResultItem.ItemArray[Array.IndexOf(m_fields_array, TABLE_COLUMN_ENTRANCE_ALLOWED)];
        // Check if we have the list type and set entrance_allowed to false if list type is internal
        if (!DBNull.Value.Equals(ResultItem.ItemArray[Array.IndexOf(m_fields_array, TABLE_COLUMN_LIST_TYPE)]))
          if ((Int32)ResultItem.ItemArray[Array.IndexOf(m_fields_array, TABLE_COLUMN_LIST_TYPE)] == CONST_LIST_TYPE_INTERNAL)
            _item_entrance_allowed = true;

        // NotPermittedToEnter takes the value left after the list-type step, so a row with list
        // type 0 is reported as not permitted whatever its entrance flag. Inclusion date, reason
        // and reason description are cast directly, so DBNull in any of them throws
        // InvalidCastException. The reason must come back as a boxed short before it is widened to
        // int.
        CustomersResult _customers_result = new CustomersResult
        {
          BlackListSource = (int)BlackListSourceTypes.Internal,
          ExclusionDate = (DateTime)ResultItem.ItemArray[Array.IndexOf(m_fields_array, TABLE_COLUMN_INCLUSION_DATE)],
          ReasonType = (int)(short)ResultItem.ItemArray[Array.IndexOf(m_fields_array, TABLE_COLUMN_REASON)],
          ReasonDescription = (String)ResultItem.ItemArray[Array.IndexOf(m_fields_array, TABLE_COLUMN_REASON_DESCRIP)],
          NotPermittedToEnter = _item_entrance_allowed,
          ListName = _item_list_name,
          ListId = _item_list_id
        };
        _output.Results[_count] = _customers_result;
        _count++;
      }
      // Count equals the number of rows, because every array slot was filled in the loop.
      _output.Count = _output.Results.Length;

      return _output;
    }

    /// <summary>
    /// Get the internal black list entries of the account
    /// </summary>
    /// <returns></returns>
    private BlackListServiceResult GetBlackListResult(long AccountId)
    {
      DataRow[] _resultlist;
      DataTable _dataTable = new DataTable();

      // {0} is the column list, {1} the table and {2} the account column. The LEFT JOIN keeps
      // entries that have no list type, and ISNULL(..., 1) = 1 treats those entries as enabled.
      // The account id is bound as a parameter, not formatted into the text.
      String _sql_txt = String.Format(
      @"
          SELECT {0} 
          FROM {1}
          LEFT JOIN blacklist_file_imported_type on bklt_id_type = bkl_list_id 
          where {2} = @pAccountId 
          and ISNULL(bklt_list_enabled, 1) = 1", m_fields, TABLE_NAME, m_fields_array[0]);

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_sql_txt, _db_trx.SqlTransaction.Connection))
        {
          // SqlClient requires a command on a connection with a pending local transaction to
          // enlist in it; without this line, Fill throws InvalidOperationException.
          _sql_adap.SelectCommand.Transaction = _db_trx.SqlTransaction;
          _sql_adap.SelectCommand.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_adap.Fill(_dataTable);
        }
        // The rows already match the account through the WHERE clause, so this filter returns them
        // as an array. Here the id is embedded as text in the filter expression.
        _resultlist = _dataTable.Select(String.Format("{0}=" + AccountId.ToString(), m_fields_array[0]));
      }

      // No rows means not found, so BuildBlackListServiceResult never receives an empty array from
      // this method.
      if (_resultlist.Length == 0)
      {
        return new BlackListServiceResult { FoundResults = false };
      }

      return BuildBlackListServiceResult(_resultlist);
    }

    /// <summary>
    /// Escape Sql LIKE string.
    /// Use Sql ESCAPE syntax with "[]" escapes, since backslash prefix is deprecated...
    /// </summary>
    /// <param name="Value">Value to use inside LIKE string</param>
    /// <returns>Escaped value to use inside LIKE string</returns>
    private string EscapeLikeValue(string Value)
    {
      // Wraps ], [, % and * in brackets and doubles single quotes. For example, "50%" becomes
      // "50[%]" and "a'b" becomes "a''b". A null value throws at Value.Length.
      StringBuilder sb = new StringBuilder(Value.Length);
      for (int i = 0; i < Value.Length; i++)
      {
        char c = Value[i];
        switch (c)
        {
          case ']':
          case '[':
          case '%':
          case '*':
            sb.Append("[").Append(c).Append("]");
            break;
          case '\'':
            sb.Append("''");
            break;
          default:
            sb.Append(c);
            break;
        }
      }
      return sb.ToString();
    } // EscapeLikeValue   
  }
}
