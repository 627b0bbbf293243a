/*
 * Supplies a BlackListConnector source backed by blacklist_internal_block_list. It checks only the
 * document stored under key 2, parses it as a card ID, loads that card's personal data to get an
 * account ID, and reads the rows for that account. The order of m_fields_array builds the SELECT
 * list and also locates each value in a result row. A hit returns one CustomersResult per row.
 * Every other case returns FoundResults false: a missing key, a blank or non-numeric value, a
 * failed card lookup, or no rows. RefreshCache and Dispose do nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.Utilities.Extensions;
using WELVOLIA.Entrances.BlackList.Model;
using WELVOLIA.Entrances.BlackList.Model.DTO;
using WELVOLIA.Entrances.BlackList.Model.Interfaces;

namespace WELVOLIA.Common.Entrances.Entities.Persistence
{
  public class BlackList : BlackListConnector
  {
    #region Fields

    private static string TABLE_NAME = "blacklist_internal_block_list";

    private static string TABLE_COLUMN_ACCOUNT_ID = "bkl_account_id";

    private static string TABLE_COLUMN_INCLUSION_DATE = "bkl_inclusion_date";

    private static string TABLE_COLUMN_REASON = "bkl_reason";

    private static string TABLE_COLUMN_REASON_DESCRIP = "bkl_reason_description";

    /// <summary>
    /// The order must match the SELECT list, because BuildBlackListServiceResult finds values by
    /// their index in this array.
    /// </summary>
    private static readonly string[] m_fields_array = new[]
      {TABLE_COLUMN_ACCOUNT_ID, TABLE_COLUMN_INCLUSION_DATE, TABLE_COLUMN_REASON, TABLE_COLUMN_REASON_DESCRIP};

    private static readonly string m_fields = String.Join(",", m_fields_array);

    #endregion

    #region Public Methods

    public override int CallOrder { get { return 1; } }

    public override int SourceType { get { return (int)BlackListSource.WIG05; } }

    public override BlackListServiceResult AreAnyDocumentsBlackListed(IDictionary<int, string> Documents)
    {
      BlackListServiceResult _blacklist_internal_result = null;
      CardData _data;
      Int64 _card_id;

      _data = new CardData();

      // Get the pesonal data
      if (Documents.ContainsKey(2))
      {
        if (!Documents[2].IsNullOrWhiteSpace())
        {
          // A value that does not parse as Int64 drops through to the not-found result.
          if (Int64.TryParse(Documents[2], out _card_id))
          {
            if (CardData.DB_CardGetPersonalData(_card_id, _data))
            {
              _blacklist_internal_result = GetBlackListResult(_data.AccountId);
              if (_blacklist_internal_result.FoundResults)
              {
                return _blacklist_internal_result;
              }
            }
          }
        }
      }

      // Also reached when the account was found but has no block-list rows.
      return new BlackListServiceResult { FoundResults = false };
    }

    public override void RefreshCache()
    {
      //No cache
    }

    #endregion

    public override void Dispose()
    {
      //We don't use external resources
    }
    #region "Private methods"
    private static BlackListServiceResult BuildBlackListServiceResult(DataRow[] ResultList)
    {
      int _idx;
      CustomersResult _bl_Identified_cust;

      _idx = 0;
      BlackListServiceResult _result;
      _result = new BlackListServiceResult { FoundResults = true };
      // The array is sized to the row count and filled in row order.
      _result.Results = new CustomersResult[ResultList.Length];

      foreach (DataRow _row in ResultList)
      {
        // The casts require non-null values: a datetime inclusion date, a smallint reason and a
        // string description. A DBNull value makes the cast throw.
        _bl_Identified_cust = new CustomersResult
        {

          BlackListSource = (int)BlackListSource.WIG05
        , ExclusionDate = (DateTime)_row.ItemArray[Array.IndexOf(m_fields_array, TABLE_COLUMN_INCLUSION_DATE)]
        , ReasonType = (short)_row.ItemArray[Array.IndexOf(m_fields_array, TABLE_COLUMN_REASON)]
        , ReasonDescription = (String)_row.ItemArray[Array.IndexOf(m_fields_array, TABLE_COLUMN_REASON_DESCRIP)]
        };

        _result.Results[_idx] = _bl_Identified_cust;
        _idx++;
      }

      // Count always equals the number of matched rows.
      _result.Count = _result.Results.Length;

      return _result;
    }

    private BlackListServiceResult GetBlackListResult(Int64 AccountId)
    {
      DataRow[] _entry_list;

      // see if we have a local blacklist we can check first
      DataTable _full_list = new DataTable();
      // The read runs on its own DB_TRX, separate from any transaction of the caller.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // Produces SELECT bkl_account_id,bkl_inclusion_date,bkl_reason,bkl_reason_description FROM
        // blacklist_internal_block_list WHERE bkl_account_id= followed by the numeric account ID.
        using (var _sql_adap = new SqlDataAdapter(String.Format("SELECT {0} FROM {1} WHERE {2}= " + AccountId,
                                                                 m_fields,
                                                                 TABLE_NAME,
                                                                 m_fields_array[0]),
                                                  _db_trx.SqlTransaction.Connection))
        {
          _sql_adap.SelectCommand.Transaction = _db_trx.SqlTransaction;
          _sql_adap.Fill(_full_list);
        }

        // Selects the matching rows again from the filled table to get them as a DataRow array for
        // the builder.
        _entry_list = _full_list.Select(String.Format("{0}=" + AccountId, m_fields_array[0]));
      }

      if (_entry_list.Length == 0)
      {
        // no hits..
        return new BlackListServiceResult { FoundResults = false };
      }

      return BuildBlackListServiceResult(_entry_list);
    }

    /// <summary>
    /// Wraps the characters ], [, % and * in brackets and doubles single quotes. For example, 50%'s
    /// becomes 50[%]''s.
    /// </summary>
    private string EscapeLikeValue(string Value)
    {
      StringBuilder _sb = new StringBuilder(Value.Length);
      for (int i = 0; i < Value.Length; i++)
      {
        char c = Value[i];
        switch (c)
        {
          case ']':
          case '[':
          case '%':
          case '*':
            _sb.Append("[").Append(c).Append("]");
            break;
          case '\'':
            _sb.Append("''");
            break;
          default:
            _sb.Append(c);
            break;
        }
      }
      return _sb.ToString();
    }

    #endregion
  }
}
