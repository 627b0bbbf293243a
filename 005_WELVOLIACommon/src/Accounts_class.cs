//------------------------------------------------------------------------------
// 
//   MODULE NAME: Accounts_class.cs
// 
//   DESCRIPTION: Provides the necessary utilities to handle account information.
// 
//------------------------------------------------------------------------------

using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// Calculate the Sum of Cash In in last hours
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="SumCashIn"></param>
    /// <param name="IsChipsPurchaseWithCashOut"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean SumLastHoursCashIn(Int64 AccountId, out Currency SumCashIn, Boolean IsChipsPurchaseWithCashOut, SqlTransaction SqlTrx)
    {
      // The out value is set first so that every early return reports a zero sum. This covers the
      // disabled window, KeepCountingInitialCashIn without chips, and a failed split read.
      SumCashIn = 0;

      try
      {
        PrizeComputationMode _prize_compuation_mode;
        StringBuilder _sb;
        Int32 _num_hours;
        Int32 _limit_opening;
        DateTime _min_dt;
        DateTime _opening_today;
        TYPE_SPLITS _splits;
        Boolean _is_chips_sale_mode;

        // In KeepCountingInitialCashIn mode the regular cash-in path counts nothing and returns
        // true with zero. Only the chips-purchase-with-cash-out path goes on to query the
        // database.
        _prize_compuation_mode = (PrizeComputationMode)GeneralParam.GetInt32("Cashier", "PrizeComputationMode");
        if (_prize_compuation_mode == PrizeComputationMode.KeepCountingInitialCashIn && !IsChipsPurchaseWithCashOut)
        {
          return true;
        }

        // The chips sale mode changes three parts of the query below: the summed expression, the
        // accepted operation codes and the movement type.
        _is_chips_sale_mode = FeatureChips.CashierChipsSaleMode(false);

        // Get arany params
        _num_hours = GeneralParam.GetInt32("Cashier", "InitialCashIn.LastHours");
        _limit_opening = GeneralParam.GetInt32("Cashier", "InitialCashIn.LimitToOpeningTime");

        // For gaming tables, if "ChipsPurchaseWithCashOut" then we get the parameters from "GamingTables", because for the player is a CashIn
        if (IsChipsPurchaseWithCashOut && _prize_compuation_mode != PrizeComputationMode.KeepCountingInitialCashIn)
        {
          // The GamingTables values replace the Cashier ones, and the Cashier values are passed as
          // the fallback when the GamingTables entries are not set.
          _num_hours = GeneralParam.GetInt32("GamingTables", "InitialCashIn.LastHours", _num_hours);
          _limit_opening = GeneralParam.GetInt32("GamingTables", "InitialCashIn.LimitToOpeningTime", _limit_opening);
        }
        else if (IsChipsPurchaseWithCashOut)
        {
          // For chips purchases in KeepCountingInitialCashIn mode the window is widened to
          // MAX_HOURS_OPERATION_CHECK. The limit-to-opening flag still comes from the Cashier
          // parameter.
          _num_hours = MAX_HOURS_OPERATION_CHECK;
        }
        
        // If 0 -> DISABLED, nothing to count, return TRUE
        if (_num_hours <= 0)
        {
          // A window of zero or fewer hours counts nothing, and this is still reported as success.
          return true;
        }

        // Calculate dates to limits cash in
        _min_dt = WGDB.Now.AddHours(-_num_hours);

        // Limit dates in current day: 00:00:00.000 to 23:59:59.999
        if (_limit_opening != 0)
        {
          // With the limit enabled the window never starts before today's opening. For example, at
          // 18:00 with 16 hours and an opening at 08:00, the limit moves from 02:00 to 08:00,
          // while a later limit is kept as is.
          _opening_today = Misc.TodayOpening();
          if (DateTime.Compare(_min_dt, _opening_today) < 0)
          {
            _min_dt = _opening_today;
          }

        }

        // Check Remove cents in coupons
        if (!Split.ReadSplitParameters(out _splits))
        {
          // The split parameters are needed for the final gross-up, so failing to read them fails
          // the whole call with a zero sum.
          return false;
        }

        // Recover all cash in operations from the last (_num_hours) hours.
        // Get the date when the current day charged started
        _sb = new StringBuilder();

        // With AO_OPEARATION_ID we can access directly to the index. Not possible with DateTime, we must add 1 MilliSeconds to the AO_DATETIME
        if (IsChipsPurchaseWithCashOut & _is_chips_sale_mode)
        {
          // In chips sale mode both add and sub amounts are summed, which can give a negative
          // total; that case is clamped after the query.
          _sb.AppendLine("SELECT   ISNULL (SUM (AM_ADD_AMOUNT + AM_SUB_AMOUNT), 0) ");
        }
        else
        {
          _sb.AppendLine("SELECT   ISNULL (SUM (AM_ADD_AMOUNT), 0) ");
        }
        // The query names indexes explicitly, so it fails if IX_am_account_id_type_datetime or
        // IX_ao_code_date_account is not present in the database.
        _sb.AppendLine("  FROM   ACCOUNT_MOVEMENTS WITH(INDEX(IX_am_account_id_type_datetime)) ");
        _sb.AppendLine("INNER JOIN   ACCOUNT_OPERATIONS ");
        _sb.AppendLine("        ON   AM_OPERATION_ID = AO_OPERATION_ID ");

        if (IsChipsPurchaseWithCashOut)
        {
          if (_is_chips_sale_mode)
          {
            // Chips purchases count chip sales with recharge, plus plain chip sales when the chips
            // sale mode is on.
            _sb.AppendLine("       AND   AO_CODE IN (@pOpCodeChipsSaleWithRecharge, @pOpCodeChipsSale) ");
          }
          else
          {
            _sb.AppendLine("       AND   AO_CODE = @pOpCodeChipsSaleWithRecharge ");
          }
        }
        else
        {
          // Regular cash-in counts cash-in and promotion operations from all three channels, plus
          // gifts redeemed as cash-in.
          _sb.AppendLine("       AND   AO_CODE IN ( @pOpCodeCashIn, @pOpCodePromo, @pOpCodeMBCashIn, @pOpCodeMBPromo, @pOpCodeNACashIn, @pOpCodeNAPromo, @pOpCodeGiftRedeeAsCashIn ) ");
        }
        _sb.AppendLine(" WHERE   AM_ACCOUNT_ID  = @pAccountId ");
        _sb.AppendLine("   AND   AM_DATETIME   >= @pDateLimit ");

        if (IsChipsPurchaseWithCashOut & _is_chips_sale_mode)
        {
          _sb.AppendLine("   AND   AM_TYPE = @pMovementTypeChipsSaleTotal ");
        }
        else
        {
          _sb.AppendLine("   AND   AM_TYPE = @pMovementTypeCashIn ");
        }
        // Exclude previous cash ins -> only movements after the last cash out operation
        _sb.AppendLine("   AND   AM_OPERATION_ID > (SELECT   ISNULL (MAX (AO_OPERATION_ID), 0) ");
        _sb.AppendLine("                              FROM   ACCOUNT_OPERATIONS WITH(INDEX(IX_ao_code_date_account)) ");
        _sb.AppendLine("                             WHERE   AO_ACCOUNT_ID  = @pAccountId ");
        _sb.AppendLine("                               AND   AO_DATETIME   >= @pDateLimit ");
        if (IsChipsPurchaseWithCashOut)
        {
          _sb.AppendLine("                               AND   AO_CODE        = @pOpChipsPurchaseWithCashOut )");
        }
        else
        {
          _sb.AppendLine("                               AND   AO_CODE        = @pOpCodeCashOut )");
        }

        // The command runs on the caller's connection and transaction, so it sees that
        // transaction's uncommitted rows.
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // Parameters are added only for the branch taken, and they match the placeholders
          // appended above. Adding a placeholder without its parameter makes the query fail.
          _sql_cmd.Parameters.Add("@pDateLimit", SqlDbType.DateTime).Value = _min_dt;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pMovementTypeCashIn", SqlDbType.Int).Value = (Int32)MovementType.CashIn;

          if (IsChipsPurchaseWithCashOut)
          {
            _sql_cmd.Parameters.Add("@pOpChipsPurchaseWithCashOut", SqlDbType.Int).Value = (Int32)OperationCode.CHIPS_PURCHASE_WITH_CASH_OUT;
            _sql_cmd.Parameters.Add("@pOpCodeChipsSaleWithRecharge", SqlDbType.Int).Value = (Int32)OperationCode.CHIPS_SALE_WITH_RECHARGE;
            if (_is_chips_sale_mode)
            {
              _sql_cmd.Parameters.Add("@pOpCodeChipsSale", SqlDbType.Int).Value = (Int32)OperationCode.CHIPS_SALE;
              _sql_cmd.Parameters.Add("@pMovementTypeChipsSaleTotal", SqlDbType.Int).Value = (Int32)MovementType.ChipsSaleTotal;
            }
          }
          else
          {
            _sql_cmd.Parameters.Add("@pOpCodeCashOut", SqlDbType.Int).Value = (Int32)OperationCode.CASH_OUT;
            _sql_cmd.Parameters.Add("@pOpCodeCashIn", SqlDbType.Int).Value = (Int32)OperationCode.CASH_IN;
            _sql_cmd.Parameters.Add("@pOpCodePromo", SqlDbType.Int).Value = (Int32)OperationCode.PROMOTION;
            _sql_cmd.Parameters.Add("@pOpCodeMBCashIn", SqlDbType.Int).Value = (Int32)OperationCode.MB_CASH_IN;
            _sql_cmd.Parameters.Add("@pOpCodeMBPromo", SqlDbType.Int).Value = (Int32)OperationCode.MB_PROMOTION;
            _sql_cmd.Parameters.Add("@pOpCodeNACashIn", SqlDbType.Int).Value = (Int32)OperationCode.NA_CASH_IN;
            _sql_cmd.Parameters.Add("@pOpCodeNAPromo", SqlDbType.Int).Value = (Int32)OperationCode.NA_PROMOTION;
            _sql_cmd.Parameters.Add("@pOpCodeGiftRedeeAsCashIn", SqlDbType.Int).Value = (Int32)OperationCode.GIFT_REDEEM_AS_CASH_IN;
          }

          // ISNULL in the SELECT guarantees a decimal, never DBNull, so the direct cast holds.
          SumCashIn = (Decimal)_sql_cmd.ExecuteScalar();

          // A negative total, which is possible when sub amounts are included, is reported as
          // zero.
          if ((Decimal)SumCashIn < 0)
          {
            SumCashIn = 0;
          }
        }
        
        if (!_splits.prize_coupon && !IsChipsPurchaseWithCashOut && CashDeskDrawBusinessLogic.GetPrizeMode() != CashDeskDrawBusinessLogic.PrizeMode.CashPrize)
        {
          // The sum is grossed up to the full amount before the company A cash-in split. For
          // example, a sum of 80.00 with cashin_pct 80 gives 80 × 100 / 80 = 100.00, rounded to
          // two decimals with midpoints away from zero.
          SumCashIn = Math.Round(((decimal)(SumCashIn * (Currency)100.00m)) / _splits.company_a.cashin_pct, 2, MidpointRounding.AwayFromZero);
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any database or conversion error is logged and reported as false. SumCashIn keeps
        // whatever was assigned before the error.
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Get the Max Devolution allowed
    /// </summary>
    /// <param name="Trx"></param>
    /// <param name="MaxDevolution"></param>
    /// <returns></returns>
    public static Boolean GetMaxDevolution(Int64 AccountId, Currency InitialCashIn, out Currency MaxDevolution, SqlTransaction Trx)
    {
      // This overload handles the regular cash-in case, without chips purchase with cash out.
      return GetMaxDevolution(AccountId, InitialCashIn, false, out MaxDevolution, Trx);
    }
    public static Boolean GetMaxDevolution(Int64 AccountId, Currency InitialCashIn, Boolean IsChipsPurchaseWithCashOut, out Currency MaxDevolution, SqlTransaction Trx)
    {
      // The default of zero is what callers receive when devolution is disabled or the sum cannot
      // be computed.
      MaxDevolution = 0;

      Currency _suma;

      // Prize compuation mode not to count initial cash, always 0.
      PrizeComputationMode _prize_computation_mode;
      // The mode is read before the without-devolution check but is only used after it.
      _prize_computation_mode = (PrizeComputationMode)GeneralParam.GetInt32("Cashier", "PrizeComputationMode");

      if (Misc.PrizeComputationWithoutDevolution())
      {
        // When prizes are computed without devolution, nothing is returnable, and the result is
        // success with zero.
        return true;
      }

      if (_prize_computation_mode == PrizeComputationMode.KeepCountingForever)
      {
        // KeepCountingForever uses only the caller's initial cash-in, floored at zero, and queries
        // nothing.
        MaxDevolution = Math.Max(0, InitialCashIn);

        return true;
      }

      if (!SumLastHoursCashIn(AccountId, out _suma, IsChipsPurchaseWithCashOut, Trx))
      {
        // A failed window sum is passed on as false, with MaxDevolution left at zero.
        return false;
      }

      if (IsChipsPurchaseWithCashOut)
      {
        // For chips purchases only the window sum counts, and InitialCashIn is ignored.
        MaxDevolution = _suma;
      }
      else
      {
        // Otherwise the larger of the two is used. For example, an initial cash-in of 50 and a
        // window sum of 120 gives 120.
        MaxDevolution = Math.Max(InitialCashIn, _suma);
      }

      return true;
    }

    /// <summary>
    /// Get AllCashIn from a date
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="LowerLimitDateTime"></param>
    /// <param name="AllCashIn"></param>
    public static void GetCashInFromDate(Int64 AccountId, DateTime LowerLimitDateTime, out DataTable AllCashIn, SqlTransaction SqlTrx)
    {
      // The table always has the columns DATETIME, AMOUNT and OFFER, and it is returned empty when
      // no operation matches.
      AllCashIn = new DataTable("CASH_IN");

      StringBuilder _sql;

      _sql = new StringBuilder();

      _sql.AppendLine("SELECT   AO_DATETIME DATETIME ");
      _sql.AppendLine("       , AO_AMOUNT   AMOUNT ");
      // OFFER is the constant 1.0 on every row.
      _sql.AppendLine("       , 1.0         OFFER ");
      _sql.AppendLine("  FROM   ACCOUNT_OPERATIONS ");

      if (WELVOLIA.Common.TITO.Utils.IsTitoMode())
      {
        // In TITO mode the join drops operations of virtual accounts tied to terminals or cashier
        // terminals. It also drops operations whose account has no ACCOUNTS row.
        _sql.AppendLine(" INNER JOIN ACCOUNTS ON AC_ACCOUNT_ID = AO_ACCOUNT_ID AND AC_ACCOUNT_ID NOT IN ");
        _sql.AppendLine("         ( SELECT TE_VIRTUAL_ACCOUNT_ID FROM TERMINALS  WHERE TE_VIRTUAL_ACCOUNT_ID IS NOT NULL ");
        _sql.AppendLine("           UNION SELECT CT_VIRTUAL_ACCOUNT_ID FROM CASHIER_TERMINALS WHERE CT_VIRTUAL_ACCOUNT_ID IS NOT NULL )");
      }

      _sql.AppendLine(" WHERE   AO_DATETIME  >= @pLowerLimitDatetime ");
      _sql.AppendLine("   AND   AO_ACCOUNT_ID = @pAccountId ");
      // These six codes match the regular branch of SumLastHoursCashIn except for gift redeem as
      // cash-in, which is not included here.
      _sql.AppendLine("   AND   AO_CODE      IN ( @pOpCashIn, @pOpCashInPromo, @pMBCashIn, @pMBCashInPromo, @pNACashIn, @pNACashInPromo ) ");
      // Undone operations are excluded, and a NULL undo status counts as not undone.
      _sql.AppendLine("   AND   ISNULL(AO_UNDO_STATUS, @pOperationUndoNone) = @pOperationUndoNone ");
      // Rows come back oldest first.
      _sql.AppendLine("ORDER BY AO_DATETIME ASC ");

      using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
        _cmd.Parameters.Add("@pLowerLimitDatetime", SqlDbType.DateTime).Value = LowerLimitDateTime;
        _cmd.Parameters.Add("@pOpCashIn", SqlDbType.Int).Value = OperationCode.CASH_IN;
        _cmd.Parameters.Add("@pOpCashInPromo", SqlDbType.Int).Value = OperationCode.PROMOTION;
        _cmd.Parameters.Add("@pMBCashIn", SqlDbType.Int).Value = OperationCode.MB_CASH_IN;
        _cmd.Parameters.Add("@pMBCashInPromo", SqlDbType.Int).Value = OperationCode.MB_PROMOTION;
        _cmd.Parameters.Add("@pNACashIn", SqlDbType.Int).Value = OperationCode.NA_CASH_IN;
        _cmd.Parameters.Add("@pNACashInPromo", SqlDbType.Int).Value = OperationCode.NA_PROMOTION;
        _cmd.Parameters.Add("@pOperationUndoNone", SqlDbType.Int).Value = OperationUndoStatus.NONE;

        using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
        {
          // Nothing is caught here, so query errors reach the caller; SumTodayCashIn catches them.
          _sql_da.Fill(AllCashIn);
        }
      }
    }

    /// <summary>
    /// Calculate the Sum of Cash In today
    /// </summary>
    /// <param name="AccountId"></param>
    /// <returns></returns>
    public static Currency SumTodayCashIn(Int64 AccountId)
    {
      try
      {
        // A separate transaction is opened only to read, and it is never committed.
        using (DB_TRX _trx = new DB_TRX())
        {
          return SumTodayCashIn(AccountId, _trx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        // An error while opening the transaction is logged and reported as a zero sum.
        return 0;
      }
    }

    /// <summary>
    /// Calculate the Sum of Cash In today
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Currency SumTodayCashIn(Int64 AccountId, SqlTransaction SqlTrx)
    {
      DataTable _dt_cash_in;
      object _sum;
      Currency _capitalized;

      _capitalized = 0;

      try
      {
        // The day starts at today's opening time, so only operations since then are summed.
        GetCashInFromDate(AccountId, Misc.TodayOpening(), out _dt_cash_in, SqlTrx);

        // DataTable.Compute returns DBNull for an empty table, which leaves the result at zero.
        _sum = _dt_cash_in.Compute("SUM(AMOUNT)", "");

        if (_sum != null && _sum != DBNull.Value)
        {
          _capitalized = (Decimal)_sum;
        }
      }
      catch (Exception _ex)
      {
        // Any failure is logged and reported as zero, so callers cannot tell an error from a day
        // with no cash-in.
        _capitalized = 0;
        Log.Exception(_ex);
      }

      return _capitalized;
    } // SumTodayCashIn

    /// <summary>
    /// Check the PIN from AccountId
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="PinToCheck"></param>
    /// <returns></returns>
    public static PinCheckStatus DB_CheckAccountPIN_Validate(long AccountId, string PinToCheck)
    {
      bool _check_pin = true;

      // The PIN is skipped only when NeverRequestForPIN is exactly 1, and any other value checks
      // it.
      _check_pin = GeneralParam.GetInt32("DisplayTouch", "NeverRequestForPIN", 0) == 1 ? false : true;

      return DB_CheckAccountPIN(AccountId, PinToCheck, _check_pin);
    }

    public static PinCheckStatus DB_CheckAccountPIN(long AccountId, string PinToCheck)
    {
      bool _check_pin = true;

      // Unlike the _Validate variant, the PIN is checked only when NeverRequestForPIN is exactly
      // 0. A value such as 2 therefore skips the check here but not there.
      _check_pin = GeneralParam.GetInt32("DisplayTouch", "NeverRequestForPIN", 0) == 0 ? true : false;

      return DB_CheckAccountPIN(AccountId, PinToCheck, _check_pin);
    }
    //------------------------------------------------------------------------------
    /// <summary>
    /// Check the PIN from AccountId
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="PinToCheck"></param>
    /// <returns></returns>
    public static PinCheckStatus DB_CheckAccountPIN(long AccountId, string PinToCheck, bool CheckPin)
    {
      // ERROR is the result unless a branch below sets something else, which includes the case of
      // an unreadable stored PIN.
      PinCheckStatus _pin_check_status = PinCheckStatus.ERROR;

      if (!CheckPin)
      {
        // A disabled check succeeds without touching the database or the failure counter.
        return PinCheckStatus.OK;
      }

      int _num_attempts = -1;
      // The attempts limit is kept between 1 and 20. For example, 25 becomes 20, while 0 or a
      // negative value becomes 3.
      int _max_number_retries = Misc.GetAccountAttemptsToLock();

      if (_max_number_retries > 20)
      {
        _max_number_retries = 20; // CASHIER_MAX_NUM_ATTEMPTS_TO_LOCK = 20
      }
      else if (_max_number_retries < 1 || _max_number_retries.GetTypeCode() == TypeCode.String)
      {
        _max_number_retries = 3; // CASHIER_DEFAULT_ATTEMPTS_TO_LOCK = 3
      }

      try
      {
        // IsAccountBlocked also returns true for an id with no account of type 2 or 5, so such ids
        // are reported as ACCOUNT_BLOCKED rather than ERROR.
        if (AccountId > 0 && !IsAccountBlocked(AccountId))
        {
          // GetPinFrom returns -1 when the account has no row or its PIN is not numeric.
          int _recovered_pin = GetPinFrom(AccountId);

          if (_recovered_pin >= 0)
          {
            // Both PINs are compared as integers, so "0123" matches a stored 123. A non-numeric
            // PinToCheck throws, which is caught and reported as ERROR, and a null one converts to
            // 0.
            if (_recovered_pin.Equals(Convert.ToInt32(PinToCheck)))
            {
              // Reset wrong PIN counter
              SetAccountRetries(AccountId, 0);

              _pin_check_status = PinCheckStatus.OK;
            }
            else
            {
              _pin_check_status = PinCheckStatus.WRONG_PIN;

              Log.Message("The accounts pin is not equal to requested pin");

              // GetAccountRetries returns -1 only when no account row of type 2 or 5 is found.
              _num_attempts = GetAccountRetries(AccountId);
              if (_num_attempts < 0)
              {
                _pin_check_status = PinCheckStatus.ERROR;

                // Other error: -1
                Log.Message("Unable to Retrieve PIN from Database");
              }
              else
              {
                // The incremented count is written back before the lock check, so it is saved even
                // when the account is not blocked.
                _num_attempts++;

                SetAccountRetries(AccountId, _num_attempts);

                // The account is blocked only when external locks are allowed and the count has
                // reached the limit. With a limit of 3, the third consecutive wrong PIN blocks it.
                if (Misc.GetAccountAllowExternalLocks() && _num_attempts >= _max_number_retries)
                {
                  // Send message to DB for AccountId: Lock account!
                  BlockAccount(AccountId);
                  _pin_check_status = PinCheckStatus.ACCOUNT_BLOCKED;

                  Log.Message(String.Format("Account {0} Blocked", AccountId));
                }
              }
            }
          }
          else
          {
            // A missing or non-numeric stored PIN leaves the status at ERROR.
            Log.Message(String.Format("The recovered pin from account id {0} is empty", AccountId));
          }
        }
        else
        {
          if (AccountId <= 0)
          {
            Log.Message(String.Format("Invalid AccountId : {0}", AccountId));
            _pin_check_status = PinCheckStatus.ERROR;
          }
          else
          {
            // A positive id reaching this branch is reported as blocked, whether it is really
            // blocked or simply not found.
            _pin_check_status = PinCheckStatus.ACCOUNT_BLOCKED;
            Log.Message(String.Format("The recovered account {0} is blocked", AccountId));
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        // Errors from any helper, or from converting the PIN, end up as ERROR. Counter or block
        // updates already committed stay in place.
        _pin_check_status = PinCheckStatus.ERROR;
      }
      return _pin_check_status;
    }

    //------------------------------------------------------------------------------
    /// <summary>
    /// Is the account blocked...?
    /// </summary>
    /// <param name="accountId"></param>
    /// <returns></returns>
    public static Boolean IsAccountBlocked(Int64 accountId)
    {
      // The result starts as true, so an id with no matching row reads as blocked.
      Boolean _blocked = true;
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("  SELECT   ac_blocked                                      ");
      _sb.AppendLine("    FROM   accounts                                        ");
      // Only account types 2 and 5 are looked up.
      _sb.AppendLine("   WHERE   ac_type IN (2,5) AND ac_account_id = @pAccountId"); // WIN & GS

      // This uses a separate uncommitted transaction just to read, and it does not join any caller
      // transaction.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        using(SqlCommand _command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;

          using(SqlDataReader _reader = _command.ExecuteReader())
          {
            while (_reader.Read())
            {
              // The bit column renders as "True" or "False". A NULL renders as an empty string,
              // which fails TryParse and sets the result to false, meaning not blocked.
              Boolean.TryParse(_reader["ac_blocked"].ToString(), out _blocked);
            }
          }
        }
      }

      return _blocked;
    }

    //------------------------------------------------------------------------------
    /// <summary>
    /// Set retries for an account.
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="retries"></param>
    /// <returns></returns>
    public static Boolean SetAccountRetries(Int64 accountId, int retries)
    {
      // The update has no account type filter, unlike the reads beside it.
      int _rows_affected = 0;
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("  UPDATE   accounts                       ");
      _sb.AppendLine("     SET   ac_pin_failures = @pinFailures ");
      _sb.AppendLine("   WHERE   ac_account_id = @pAccountId    ");

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId.ToString();
          _cmd.Parameters.Add("@pinFailures", SqlDbType.Int).Value = retries.ToString();

          // The provider converts the string values to the declared BigInt and Int types.
          _rows_affected = _cmd.ExecuteNonQuery();
        }

        // The change is committed immediately, so it is kept even if a caller later rolls back its
        // own work.
        _db_trx.Commit();

        // The result is true when at least one row was updated, and false for an unknown id.
        return Convert.ToBoolean(_rows_affected);
      }
    }

    //------------------------------------------------------------------------------
    /// <summary>
    /// Get retries from an account
    /// </summary>
    /// <param name="accountId"></param>
    /// <returns></returns>
    public static int GetAccountRetries(Int64 accountId)
    {
      // The value -1 means no matching account of type 2 or 5 was found.
      int _retries = -1;
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("  SELECT   ac_pin_failures                                  ");
      _sb.AppendLine("    FROM   accounts                                         ");
      _sb.AppendLine("   WHERE   ac_type IN (2,5) AND ac_account_id = @pAccountId "); // WIN & GS

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;

          using (SqlDataReader _reader = _command.ExecuteReader())
          {
            while (_reader.Read())
            {
              // A NULL ac_pin_failures fails int.TryParse, which sets the count to 0 rather than
              // -1.
              int.TryParse(_reader["ac_pin_failures"].ToString(), out _retries);
            }
          }
        }
      }

      return _retries;
    }

    //------------------------------------------------------------------------------
    /// <summary>
    /// Block an account
    /// </summary>
    /// <param name="accountId"></param>
    /// <returns></returns>
    public static Boolean BlockAccount(Int64 accountId)
    {
      int _rows_affected = 0;
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("   UPDATE   accounts                    ");
      _sb.AppendLine("      SET   ac_blocked = @blocked       ");
      _sb.AppendLine("    WHERE   ac_account_id = @pAccountId ");

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
          // The flag is always set to 1 here, so unblocking is not done by this method.
          _cmd.Parameters.Add("@blocked", SqlDbType.Bit).Value = 1;

          _rows_affected = _cmd.ExecuteNonQuery();
        }
        
        // This commits on its own, outside any caller transaction.
        _db_trx.Commit();

        // The result is true when at least one row was updated.
        return Convert.ToBoolean(_rows_affected);
      }
    }

    //------------------------------------------------------------------------------
    /// <summary>
    /// Get PIN from AccountId
    /// </summary>
    /// <param name="accountId"></param>
    /// <returns></returns>
    public static int GetPinFrom(Int64 accountId)
    {
      // The value -1 stands for no matching account of type 2 or 5.
      int _pin = -1;
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("   SELECT   ac_pin                                           ");
      _sb.AppendLine("     FROM   accounts                                         ");
      _sb.AppendLine("    WHERE   ac_type IN (2,5) AND ac_account_id = @pAccountId "); // WIN & GS

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;

          using(SqlDataReader _reader = _command.ExecuteReader())
          {
            while (_reader.Read())
            {
              if (!int.TryParse(_reader["ac_pin"].ToString(), out _pin))
              {
                // A NULL or non-numeric PIN would otherwise leave 0 after a failed TryParse, so it
                // is forced back to -1 to keep it distinct from a real PIN of 0.
                _pin = -1;
              }
            }
          }
        }
      }

      return _pin;
    }

    /// <summary>
    /// Read accounts actived in a specific day period
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <param name="Accounts"></param>
    /// <returns></returns>
    public static Boolean ReadActiveAccounts(SqlTransaction SqlTrx, out DataTable Accounts, Int32 NumDaysToCheck = 366)
    {
      Accounts = new DataTable();
      StringBuilder _sb;
      // The day count is negated to move back from today's opening. The default of 366 covers
      // accounts active within the last 366 days.
      int _oldest_date = NumDaysToCheck * -1;


      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   AC_ACCOUNT_ID, AC_HOLDER_LEVEL, AC_HOLDER_BIRTH_DATE");
        _sb.AppendLine("   FROM   ACCOUNTS WITH (INDEX (IX_ac_last_activity)) ");
        _sb.AppendLine("  WHERE   AC_LAST_ACTIVITY >= @pOldestActivity"); 

        // The filter to validated emails applies only when both the EmailValidation feature and
        // its BlockPromotions option are on.
        if (GeneralParam.GetBoolean("Features", "EmailValidation", false) && GeneralParam.GetBoolean("EmailValidation", "BlockPromotions", false))
        {
          _sb.AppendLine(" AND AC_HOLDER_EMAIL_01_VALIDATED = 1");
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // The cut-off is today's opening time minus the day count, not the current time.
          _sql_cmd.Parameters.Add("@pOldestActivity", SqlDbType.DateTime).Value = Misc.TodayOpening().AddDays(_oldest_date);

          using (SqlDataAdapter da = new SqlDataAdapter(_sql_cmd))
          {
            da.Fill(Accounts);
            // The result is true even when no account matches, which gives an empty table.
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      // On error the result is false, and Accounts is an empty table without columns.
      return false;
    }

    /// <summary>
    /// The return value tells whether the query ran, and Exists tells whether the account is
    /// present.
    /// </summary>
    public static Boolean ExistsAccount(Int64 AccountId, out Boolean Exists, SqlTransaction SqlTrx)
    {
      Exists = false;
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT  1                              ");
      _sb.AppendLine("   FROM  ACCOUNTS                       ");
      _sb.AppendLine("  WHERE  AC_ACCOUNT_ID = @pAccountId    ");

      try
      {
        Object _res;

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _res = _sql_cmd.ExecuteScalar();

          // ExecuteScalar yields null when no row matches, which leaves Exists false.
          if (_res != null && _res != DBNull.Value)
          {
            Exists = true;
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Get data accounts
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <param name="AccountsSessionData"></param>
    /// <returns></returns>
    public static Boolean ReadAccountsSessionData(SqlTransaction SqlTrx, DateTime DateFrom, DateTime DateTo, ref TYPE_ACCOUNTS_SESSION_STATS AccountsSessionData)
    {
      // Whatever the caller passed in is replaced, so every field not filled below keeps its
      // default.
      AccountsSessionData = new TYPE_ACCOUNTS_SESSION_STATS();

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   COUNT(*) ");
        _sb.AppendLine("   FROM   ACCOUNTS ");
        _sb.AppendLine("  WHERE   AC_CREATED >= @pCreatedFrom ");
        _sb.AppendLine("    AND   AC_CREATED < @pCreatedTo ");
        // Virtual cashier and virtual terminal accounts are not counted as created.
        _sb.AppendLine("    AND   AC_TYPE NOT IN ( @pTypeVirtualCashier, @pTypeVirtualTerminal )");
        
        using (SqlCommand _cmd1 = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd1.Parameters.Add("@pCreatedFrom", SqlDbType.DateTime).Value = DateFrom;
          _cmd1.Parameters.Add("@pCreatedTo", SqlDbType.DateTime).Value = DateTo;
          _cmd1.Parameters.Add("@pTypeVirtualCashier", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_CASHIER;
          _cmd1.Parameters.Add("@pTypeVirtualTerminal", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_TERMINAL;
          
          Object _obj;
          
          _obj = _cmd1.ExecuteScalar();
          if (_obj != null && _obj != DBNull.Value)
          {
            // COUNT(*) comes back as an int, so the direct cast holds.
            AccountsSessionData.accounts_created = (int)_obj;
          }
        }

        using (SqlCommand _cmd2 = new SqlCommand("CustomersActivitySummary", SqlTrx.Connection, SqlTrx))
        {
          _cmd2.CommandType = CommandType.StoredProcedure;
          _cmd2.CommandTimeout = 60;
          // The stored procedure runs with a NULL start date and a 60-second timeout.
          _cmd2.Parameters.Add("@v_FECHAINI", SqlDbType.DateTime).Value = DBNull.Value;
          using (SqlDataReader _sql_reader = _cmd2.ExecuteReader())
          {
            // Only the first row is read. Columns 1, 3, 5 and 7 fill the 30-, 90- and 180-day
            // active counts and the inactive count, and the columns in between are skipped.
            if (_sql_reader.Read())
            {
              if (!_sql_reader.IsDBNull(1))
              {
                AccountsSessionData.accounts_active30 = _sql_reader.GetInt32(1);
              }
              if (!_sql_reader.IsDBNull(3))
              {

                AccountsSessionData.accounts_active90 = _sql_reader.GetInt32(3);
              }
              if (!_sql_reader.IsDBNull(5))
              {
                AccountsSessionData.accounts_active180 = _sql_reader.GetInt32(5);
              }
              if (!_sql_reader.IsDBNull(7))
              {
                AccountsSessionData.accounts_inactive = _sql_reader.GetInt32(7);
              }
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // A failure in either query is logged and reported as false. Fields filled before the
        // error keep their values.
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Get the last printed constancy date
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static DateTime GetAccountConstancyPrinted(Int64 AccountId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sql = new StringBuilder();

        _sql.AppendLine(" SELECT   AC_CONSTANCY_PRINTED ");
        _sql.AppendLine("   FROM   ACCOUNTS ");
        _sql.AppendLine("  WHERE   AC_ACCOUNT_ID = @pAccId ");

        using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccId", SqlDbType.BigInt).Value = AccountId;
          Object _obj;

          _obj = _cmd.ExecuteScalar();

          if (_obj != null && _obj != DBNull.Value)
          {
            return (DateTime)_obj;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // A missing account, a NULL date or an error all return new DateTime(), so callers cannot
      // tell these cases apart.
      return new DateTime();
    } // GetAccountConstancyPrinted

    /// <summary>
    /// Get the last constancy signed date
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static DateTime GetAccountConstancySigned(Int64 AccountId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sql = new StringBuilder();

        _sql.AppendLine(" SELECT   AC_CONSTANCY_SIGNED ");
        _sql.AppendLine("   FROM   ACCOUNTS ");
        _sql.AppendLine("  WHERE   AC_ACCOUNT_ID = @pAccId ");

        using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccId", SqlDbType.BigInt).Value = AccountId;
          Object _obj;

          _obj = _cmd.ExecuteScalar();

          if (_obj != null && _obj != DBNull.Value)
          {
            return (DateTime)_obj;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // As with the printed date, DateTime.MinValue stands for a missing row, a NULL value or an
      // error.
      return new DateTime();
    } // GetAccountConstancySigned

    /// <summary>
    /// Get the account creation date
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static DateTime GetAccountCreationDate(Int64 AccountId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sql;

        _sql = new StringBuilder();
        _sql.AppendLine(" SELECT   AC_CREATED ");
        _sql.AppendLine("   FROM   ACCOUNTS ");
        _sql.AppendLine("  WHERE   AC_ACCOUNT_ID = @pAccId ");

        using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccId", SqlDbType.BigInt).Value = AccountId;
          Object _obj;

          _obj = _cmd.ExecuteScalar();

          if (_obj != null && _obj != DBNull.Value)
          {
            return (DateTime)_obj;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // DateTime.MinValue is returned when no creation date can be read.
      return new DateTime();
    } // GetAccountCreationDate

    public static String GetAccountHolderName(Int64 AccountId, SqlTransaction SqlTrx)
    {
      String _holder_name;

      // The name stays empty when the account does not exist or the query fails.
      _holder_name = String.Empty;

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        // ISNULL turns a NULL name into an empty string, so GetString below never meets DBNull.
        _sb.AppendLine(" SELECT   ISNULL(AC_HOLDER_NAME, '')  ");
        _sb.AppendLine("   FROM   ACCOUNTS                    ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID = @pAccountId ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              _holder_name = _reader.GetString(0);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _holder_name;
    }
  }
}
