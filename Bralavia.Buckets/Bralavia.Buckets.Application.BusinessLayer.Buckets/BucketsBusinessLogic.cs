// BucketsBusinessLogic: the work on customer buckets (CUSTOMER_BUCKET, BUCKETS) inside the caller's
// transaction, through the bucket routines (WELVOLIA.Common.BucketsUpdate, Buckets)
// and the movement writers the requests carry.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;
using WELVOLIA.Common.BucketsFactory;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets
{
  public class BucketsBusinessLogic : IBucketsBusinessLogic
  {
    private readonly ILogger m_logger;

    public BucketsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // BucketsBusinessLogic

    //------------------------------------------------------------------------------
    // PURPOSE: Puts the value won in one bucket in the dictionary of the session's won buckets. As in
    //          WonBucketDict.Add, a bucket already there is replaced.
    //
    public WonBucketDictResponseDto AddWonBucketToDict(WonBucketDictRequestDto Request, WonBucketDto WonBucket, BucketId BucketId)
    {
      Dictionary<BucketId, WonBucketDto> _dict;

      // The request's own dictionary is reused and changed in place, so the caller's Request.Dict
      // and the returned Dict are the same object; only a null request or a null Dict starts a
      // new, empty dictionary.
      _dict = Request != null && Request.Dict != null ? Request.Dict : new Dictionary<BucketId, WonBucketDto>();
      // Dictionary.Add throws on a key already present, so the old entry is removed first; e.g.
      // with the bucket already holding a won value of 5, adding 8 leaves 8 for that bucket, not
      // 13.
      if (_dict.ContainsKey(BucketId))
      {
        _dict.Remove(BucketId);
      }
      _dict.Add(BucketId, WonBucket);

      return new WonBucketDictResponseDto { Dict = _dict };
    } // AddWonBucketToDict

    // The table BucketsUpdate.BatchUpdateBuckets and CreateMovements work on (see BucketsUpdate.FromBucketDictToTable).
    private static DataTable ToBucketsTable(IList<BucketItemDto> Items)
    {
      DataTable _table;

      // Rows.Add below fills the cells by position, so a new column must be added both here and at
      // the same place in the Rows.Add call.
      _table = new DataTable("BUCKETS");
      _table.Columns.Add("BUCKET_ID", typeof(Int64));
      _table.Columns.Add("WONVALUE", typeof(Decimal));
      _table.Columns.Add("ACCOUNT_ID", typeof(Int64));
      _table.Columns.Add("PPS_SESSION_ID", typeof(Int64));
      _table.Columns.Add("PPS_TERMINAL_ID", typeof(Int64));
      _table.Columns.Add("TERMINAL_NAME", typeof(String));
      _table.Columns.Add("INITIAL_BALANCE", typeof(Decimal));

      // Items must not be null here; both callers pass a list or an empty one. Rows follow the
      // list's order, which BatchUpdateBuckets relies on when it reads balances back.
      foreach (BucketItemDto _item in Items)
      {
        // BucketId is an enum cast to its number for the Int64 column; a null TerminalName is
        // stored as DBNull.Value.
        _table.Rows.Add((Int64)_item.BucketId, _item.WonValue, _item.AccountId, _item.PpsSessionId, _item.PpsTerminalId,
                        (Object)_item.TerminalName ?? DBNull.Value, _item.InitialBalance);
      }

      return _table;
    } // ToBucketsTable

    //------------------------------------------------------------------------------
    // PURPOSE: Adds the values won to the customer buckets in one batch (BucketsUpdate.BatchUpdateBuckets)
    //          and gives the items back with the value each bucket had before.
    //
    public ResponseDto<BatchUpdateBucketsResponseDto> BatchUpdateBuckets(BatchUpdateBucketsRequestDto Request, SqlTransaction Trx)
    {
      ResponseDto<BatchUpdateBucketsResponseDto> _response;
      IList<BucketItemDto> _items;
      DataTable _table;

      _response = new ResponseDto<BatchUpdateBucketsResponseDto>();
      // A null Items list is treated as empty: the batch then runs on a table with no rows and the
      // response carries an empty list. Request itself must not be null.
      _items = Request.Items ?? new List<BucketItemDto>();
      _table = ToBucketsTable(_items);

      // On failure the items keep the InitialBalance they came with and DataOut stays unset.
      if (!BucketsUpdate.BatchUpdateBuckets(_table, Trx, Request.CalculationType))
      {
        _response.Success = false;
        _response.Message = "BatchUpdateBuckets: the customer buckets could not be updated.";

        return _response;
      }

      // Row i of the table belongs to item i because ToBucketsTable added them in list order;
      // reading the balances back this way needs BucketsUpdate.BatchUpdateBuckets to keep the rows
      // in that order.
      for (Int32 _idx = 0; _idx < _items.Count; _idx++)
      {
        // A null INITIAL_BALANCE reads as 0. Example: items A (won 5) and B (won 3); if row 1
        // holds 10 after the update, B.InitialBalance becomes 10 and BucketsMapper later gives B a
        // final balance of 13.
        _items[_idx].InitialBalance = _table.Rows[_idx].IsNull("INITIAL_BALANCE") ? 0 : (Decimal)_table.Rows[_idx]["INITIAL_BALANCE"];
      }
      _response.Success = true;
      // The same item objects are returned, so the request's items carry the new balances too.
      _response.DataOut = new BatchUpdateBucketsResponseDto { Items = _items };

      return _response;
    } // BatchUpdateBuckets

    //------------------------------------------------------------------------------
    // PURPOSE: Writes, for each bucket changed, its operation and its account and cashier movements
    //          (BucketsUpdate.CreateMovements), under the request's cashier session.
    //
    public Boolean CreateMovements(CreateMovementsRequestDto Request, SqlTransaction Trx)
    {
      List<BucketItemDto> _items;
      CashierSessionInfo _session;

      // Only the fields the BUCKETS table holds are copied: AddAmount goes in as WonValue, and the
      // item's FinalBalance is not passed on.
      _items = new List<BucketItemDto>();
      foreach (CreateMovementsItemDto _item in Request.Items ?? new List<CreateMovementsItemDto>())
      {
        _items.Add(new BucketItemDto
        {
          AccountId = _item.AccountId,
          BucketId = _item.BucketId,
          WonValue = _item.AddAmount,
          InitialBalance = _item.InitialBalance,
          PpsSessionId = _item.PlaySessionId,
          PpsTerminalId = _item.TerminalId,
          TerminalName = _item.TerminalName,
        });
      }

      // A null mapping result falls back to a default CashierSessionInfo, so CreateMovements
      // always receives a session object.
      _session = CommonBucketsMapper.Map(Request.CashierSessionInfo) ?? new CashierSessionInfo();

      // The table is built fresh from the request and not read back, so its INITIAL_BALANCE column
      // carries only the balances given in the items.
      return BucketsUpdate.CreateMovements(Request.OperationCode, Request.AccountMovementType, Request.CashierMovementType,
                                           ToBucketsTable(_items), _session, Trx);
    } // CreateMovements

    public Boolean CreateAccountMovements(CreateAccountMovementsRequestDto Request, SqlTransaction Trx)
    {
      // Passes no cashier session, which in the overload below lets the without-session writer run
      // whenever it is set.
      return CreateAccountMovements(Request, null, Trx);
    } // CreateAccountMovements

    //------------------------------------------------------------------------------
    // PURPOSE: Writes the account movements of a bucket change with the writer the request carries:
    //          the one that takes the cashier session when a session is given (or no other is set),
    //          else the one without session.
    //
    public Boolean CreateAccountMovements(CreateAccountMovementsRequestDto Request, CashierSessionInfoDto CashierSessionInfo, SqlTransaction Trx)
    {
      // Choice order: session writer, without-session writer, update-reason writer, terminal
      // writer. E.g. with both of the first two set and CashierSessionInfo null, the
      // without-session writer runs; with only the session writer set, it runs with a null
      // session.
      if (Request.CreateAccountMovementsSessionInfo != null && (CashierSessionInfo != null || Request.CreateAccountMovementsWithoutSession == null))
      {
        return Request.CreateAccountMovementsSessionInfo(Request, CashierSessionInfo, Trx);
      }
      if (Request.CreateAccountMovementsWithoutSession != null)
      {
        return Request.CreateAccountMovementsWithoutSession(Request, Trx);
      }
      // The last two writers are reached only when neither of the first two is set; both get a
      // null session, and the terminal writer also gets 0 and an empty string.
      if (Request.CreateAccountMovementsUpdateReason != null)
      {
        return Request.CreateAccountMovementsUpdateReason(Request, null, Trx);
      }
      if (Request.CreateAccountMovementsTerminal != null)
      {
        return Request.CreateAccountMovementsTerminal(Request, null, 0, String.Empty, Trx);
      }
      // With no writer set nothing is written, and false reports it to the caller.
      Log.Error("CreateAccountMovements: the request carries no account movements writer.");

      return false;
    } // CreateAccountMovements

    public Boolean CreateCashierMovements(CreateCashierMovementsRequestDto Request, CashierSessionInfoDto CashierSessionInfo, SqlTransaction Trx)
    {
      // Without a writer nothing can be written, so the method logs and returns false instead of
      // invoking a null delegate.
      if (Request.CreateCashierMovements == null)
      {
        Log.Error("CreateCashierMovements: the request carries no cashier movements writer.");

        return false;
      }

      return Request.CreateCashierMovements(Request, CashierSessionInfo, Trx);
    } // CreateCashierMovements

    public Int32 GetAccountLevel(Int64 AccountId, SqlTransaction Trx)
    {
      return BucketsUpdate.GetAccountLevel(AccountId, Trx);
    } // GetAccountLevel

    //------------------------------------------------------------------------------
    // PURPOSE: The buckets defined (BUCKETS): id, name and expiration date.
    //
    public ResponseDto<IList<BucketDataResponseDto>> GetBucketDataList(SqlTransaction Trx)
    {
      ResponseDto<IList<BucketDataResponseDto>> _response;
      List<BucketDataResponseDto> _list;
      StringBuilder _sb;

      _response = new ResponseDto<IList<BucketDataResponseDto>>();
      _list = new List<BucketDataResponseDto>();
      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   BU_BUCKET_ID        ");
      _sb.AppendLine("       , BU_NAME             ");
      _sb.AppendLine("       , BU_EXPIRATION_DATE  ");
      _sb.AppendLine("  FROM   BUCKETS             ");
      // Disabled buckets are left out of the list.
      _sb.AppendLine(" WHERE   BU_ENABLED = @pEnabled ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pEnabled", SqlDbType.Bit).Value = true;
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _list.Add(new BucketDataResponseDto
              {
                Id = Convert.ToInt64(_reader["BU_BUCKET_ID"]),
                Name = _reader["BU_NAME"] == DBNull.Value ? String.Empty : (String)_reader["BU_NAME"],
                ExpirationDate = _reader["BU_EXPIRATION_DATE"] == DBNull.Value ? String.Empty : Convert.ToString(_reader["BU_EXPIRATION_DATE"]),
              });
            }
          }
        }
        // Success and DataOut are set only after the reader has been read to the end; any
        // exception, including one from a null Trx, is caught below, with DataOut left unset and
        // the exception message returned.
        _response.Success = true;
        _response.DataOut = _list;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _response.Success = false;
        _response.Message = _ex.Message;
      }

      return _response;
    } // GetBucketDataList

    public Decimal GetBucketMultiplier(GetBucketMultiplierRequestDto Request, SqlTransaction Trx)
    {
      return BucketsUpdate.GetBucketMultiplier(Request.TerminalId, Request.BucketId, Request.LevelId);
    } // GetBucketMultiplier

    public IList<BucketProfileRequestDto> GetBucketsByProfile(Int32 ProfileId, IDbTransaction Trx)
    {
      List<BucketProfileRequestDto> _list;

      _list = new List<BucketProfileRequestDto>();
      // Each BucketProfile is copied field by field; its BucketId and BucketType enums become
      // Int64 and Int32 so the DTO carries plain numbers.
      foreach (BucketProfile _bucket in WELVOLIA.Common.Buckets.GetBucketsByProfile(ProfileId))
      {
        _list.Add(new BucketProfileRequestDto
        {
          ProfileId = _bucket.ProfileId,
          BucketId = (Int64)_bucket.BucketId,
          BucketName = _bucket.BucketName,
          BucketType = (Int32)_bucket.BucketType,
          Enabled = _bucket.Enabled,
          LimitByDay = _bucket.LimitByDay,
          LimitByPlayer = _bucket.LimitByPlayer,
          PermissionAdd = _bucket.PermissionAdd,
          PermissionSet = _bucket.PermissionSet,
          PermissionSubtract = _bucket.PermissionSubtract,
        });
      }

      return _list;
    } // GetBucketsByProfile

    public Boolean UpdateBucketByProfile(UpdateBucketByProfileRequestDto Request, IDbTransaction Trx)
    {
      List<BucketProfile> _list;

      _list = new List<BucketProfile>();
      // A null list sends an empty list to the routine. Each item's ProfileId is replaced with
      // Request.ProfileId, so every item is saved under the requested profile whatever profile it
      // names.
      foreach (BucketProfileRequestDto _bucket in Request.ListBucketProfile ?? new List<BucketProfileRequestDto>())
      {
        _list.Add(new BucketProfile
        {
          ProfileId = Request.ProfileId,
          BucketId = (BucketId)_bucket.BucketId,
          BucketName = _bucket.BucketName,
          BucketType = (BucketType)_bucket.BucketType,
          Enabled = _bucket.Enabled,
          LimitByDay = _bucket.LimitByDay,
          LimitByPlayer = _bucket.LimitByPlayer,
          PermissionAdd = _bucket.PermissionAdd,
          PermissionSet = _bucket.PermissionSet,
          PermissionSubtract = _bucket.PermissionSubtract,
        });
      }

      // Trx must be a SqlTransaction or null; any other IDbTransaction makes this cast throw
      // InvalidCastException.
      return WELVOLIA.Common.Buckets.UpdateBucketByProfile(_list, Request.ProfileId, (SqlTransaction)Trx);
    } // UpdateBucketByProfile

    public ResponseDto<IList<BucketsByAccountDto>> GetBucketsDataTableByAccount(Int64 AccountId, SqlTransaction Trx)
    {
      ResponseDto<IList<BucketsByAccountDto>> _response;
      DataTable _table;
      List<BucketsByAccountDto> _list;

      _response = new ResponseDto<IList<BucketsByAccountDto>>();
      // Success comes straight from BucketsUpdate; DataOut is always set below, to an empty list
      // when the read fails or gives no table.
      _response.Success = BucketsUpdate.GetBucketsDataTableByAccount(AccountId, out _table, Trx);
      _list = new List<BucketsByAccountDto>();
      if (_response.Success && _table != null)
      {
        foreach (DataRow _row in _table.Rows)
        {
          _list.Add(new BucketsByAccountDto
          {
            BucketId = (BucketId)Convert.ToInt64(_row["BU_BUCKET_ID"]),
            AFactor = _row.IsNull("BUL_A_FACTOR") ? 0 : Convert.ToDecimal(_row["BUL_A_FACTOR"]),
            BFactor = _row.IsNull("BUL_B_FACTOR") ? 0 : Convert.ToDecimal(_row["BUL_B_FACTOR"]),
            KFactor = _row.IsNull("BU_K_FACTOR") ? 0 : Convert.ToDecimal(_row["BU_K_FACTOR"]),
            Value = _row.IsNull("VALUE") ? 0 : Convert.ToDecimal(_row["VALUE"]),
          });
        }
      }
      _response.DataOut = _list;

      return _response;
    } // GetBucketsDataTableByAccount

    public ResponseDto<Decimal> GetTheoreticalPayout(Int32 TerminalId, SqlTransaction Trx)
    {
      ResponseDto<Decimal> _response;
      Terminal.TerminalInfo _terminal;
      Decimal _payout;

      _response = new ResponseDto<Decimal>();
      // An unknown terminal returns early with only Message set; Success and DataOut stay as the
      // new ResponseDto has them.
      if (!Terminal.Trx_GetTerminalInfo(TerminalId, out _terminal, Trx))
      {
        _response.Message = String.Format("GetTheoreticalPayout: terminal {0} not found.", TerminalId);

        return _response;
      }
      // DataOut takes _payout even when the call reports failure, so callers must check Success
      // before using the value.
      _response.Success = BucketsUpdate.GetTheoreticalPayout(_terminal, Trx, out _payout);
      _response.DataOut = _payout;

      return _response;
    } // GetTheoreticalPayout

    public Boolean InsertPromotionToAccount(InsertPromotionToAccountRequestDto Request, SqlTransaction Trx)
    {
      // A null request gives false instead of throwing; all other values go unchanged to the
      // bucket routine.
      if (Request == null)
      {
        return false;
      }

      return WELVOLIA.Common.Buckets.InsertPromotionToAccount(Request.AccountInfo, Request.BucketCredit, Request.BucketCreditInitialValue,
                                                              Request.BucketId, Request.TerminalId, Request.TerminalName, Request.TerminalType, Trx);
    } // InsertPromotionToAccount

    public UpdateCustomerBucketResponseDto UpdateCustomerBucket(UpdateCustomerBucketRequestDto Request, SqlTransaction Trx)
    {
      UpdateCustomerBucketResponseDto _response;
      Decimal _old_value;
      Decimal _new_value;

      _response = new UpdateCustomerBucketResponseDto();
      // Calls the overload with out old and new values; UpdateCustomerBucketLoyalty below calls
      // the one with a log message, with the same other arguments.
      _response.Status = BucketsUpdate.UpdateCustomerBucket(Request.AccountId, Request.BucketId, Request.InitialValue, Request.Value, Request.Operation,
                                                            Request.UpdateCustomerBucketAmount, Request.UpdateCustomerBucketByGamingDay,
                                                            out _old_value, out _new_value, Trx);
      _response.OldValue = _old_value;
      _response.NewValue = _new_value;

      return _response;
    } // UpdateCustomerBucket

    public BucketsUpdateResponseDto UpdateCustomerBucketLoyalty(UpdateCustomerBucketRequestDto Request, SqlTransaction Trx)
    {
      String _log_message;

      // Status and the routine's log message are returned together, the message exactly as
      // BucketsUpdate gives it.
      return new BucketsUpdateResponseDto
      {
        Status = BucketsUpdate.UpdateCustomerBucket(Request.AccountId, Request.BucketId, Request.InitialValue, Request.Value, Request.Operation,
                                                    Request.UpdateCustomerBucketAmount, Request.UpdateCustomerBucketByGamingDay, out _log_message, Trx),
        LogMessage = _log_message,
      };
    } // UpdateCustomerBucketLoyalty
  } // BucketsBusinessLogic
}
