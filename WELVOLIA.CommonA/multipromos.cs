//////////////////////////////////////////////////////////////////////////////////////////////////
// 
//   MODULE NAME:   MultiPromos.cs
// 
//   DESCRIPTION:   All functions to work with AccountPromotions
//
//////////////////////////////////////////////////////////////////////////////////////////////////

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using WELVOLIA.Common.TITO;
using Bralavia.Constants;
using Bralavia.Enums;
using AccountBalance = WELVOLIA.Common.MultiPromos.AccountBalance;
using AccountInfo = WELVOLIA.Common.MultiPromos.AccountInfo;
using StartSessionInput = WELVOLIA.Common.MultiPromos.StartSessionInput;
using StartSessionOutput = WELVOLIA.Common.MultiPromos.StartSessionOutput;
using SiteMode = Bralavia.Constants.Legacy.SiteMode;

namespace WELVOLIA.CommonA
{
  public static partial class MultiPromos
  {
    private const Int32 DB_ACP_UNIQUE_ID = 0;
    private const Int32 DB_TERMINAL_ALLOWED = 1;
    private const Int32 DB_ACP_BALANCE = 2;
    private const Int32 DB_ACP_LOCK_ENABLED = 3;
    private const Int32 DB_ACP_PROMO_ID = 4;
    private const Int32 DB_ACP_STATUS = 5;
    private const Int32 DB_ACP_PROMO_TYPE = 6;
    private const Int32 DB_ACP_INI_BALANCE = 7;
    private const Int32 DB_ACP_CREATED = 8;
    private const Int32 DB_ACP_ACTIVATION = 9;
    private const Int32 DB_ACP_EXPIRATION = 10;
    private const Int32 DB_ACP_OPERATION_ID = 11;
    private const Int32 DB_ACP_CASH_IN = 12;
    private const Int32 DB_ACP_POINTS = 13;
    private const Int32 DB_ACP_PLAY_SESSION_ID = 14;
    private const Int32 DB_PM_PROMOGAME_ID = 15;
    private const Int32 DB_ACP_CREDIT_TYPE = 16;

    /// <summary>
    /// Only the exact text "1" for Cashier / BankTransRefund.Enabled turns the feature on; an
    /// empty, missing or other value such as "true" returns false.
    /// </summary>
    public static Boolean IsBankTransRefundEnabled(SqlTransaction Trx)
    {
      if (ReadGeneralParams("Cashier", "BankTransRefund.Enabled", Trx) == "1")
      {
        return true;
      };

      return false;
    } // IsBankTransRefundEnabled

    // PURPOSE: Promotional AccountPromotionsAction, like Redeem or SetValueAndActivate, etc.
    // NOTES : acp_credit_type has to be checked, because anonymous accounts can not redeem it's correspondent not redeemable account.
    //
    //  PARAMS:
    //     - INPUT:
    //         - AccountId: Account to search all active promotions
    //         - Action: AccountPromotionsAction to perform.
    //
    //     - OUTPUT:
    //         - AffectedBalance : Balance affected by each promotion
    //         - NumPromos : Number of promotions affected
    //         - ListAPIds : Unique ids of the processed promotions
    // RETURNS:
    //
    public static Boolean Trx_AccountPromotionsAction(AccountPromotionsAction Action, Int64 AccountId, out AccountBalance AffectedBalance, out Int32 NumPromos, SqlTransaction Trx)
    {
      List<Int64> _ap;
      List<AccountBalance> _balances;

      AffectedBalance = AccountBalance.Zero;

      if (!Trx_AccountPromotionsAction(Action, AccountId, out _balances, out NumPromos, out _ap, Trx))
      {
        return false;
      }

      foreach (AccountBalance _balance in _balances)
      {
        AffectedBalance.Redeemable += _balance.Redeemable;
        AffectedBalance.PromoRedeemable += _balance.PromoRedeemable;
        AffectedBalance.PromoNotRedeemable += _balance.PromoNotRedeemable;
      }

      return true;
    }
    /// <summary>
    /// Same as the full overload, but without returning the processed unique ids.
    /// </summary>
    public static Boolean Trx_AccountPromotionsAction(AccountPromotionsAction Action, Int64 AccountId, out List<AccountBalance> AffectedBalance, out Int32 NumPromos, SqlTransaction Trx)
    {
      List<Int64> _ap;
      return Trx_AccountPromotionsAction(Action, AccountId, out AffectedBalance, out NumPromos, out _ap, Trx);
    }
    /// <summary>
    /// Changes the status of the account's selected promotions inside the caller's transaction,
    /// which this method never commits or rolls back. Activation_Request picks promotions with an
    /// SQL query. AccountRedeem and PointsDiscretionaryRedeem take their ids from the lock
    /// configuration. Each picked promotion is updated and then its balance is read back to build
    /// one AccountBalance entry. Any exception returns false, and the out values may already hold
    /// entries added before it.
    /// </summary>
    public static Boolean Trx_AccountPromotionsAction(AccountPromotionsAction Action, Int64 AccountId, out List<AccountBalance> AffectedBalance, out Int32 NumPromos, out List<Int64> ListAPIds, SqlTransaction Trx)
    {
      StringBuilder _sql;
      DataTable _dt;
      List<Int64> _promotion_list;
      Boolean _no_balance;
      AccountBalance _initial_balance;
      String _filter;
      ACCOUNT_PROMO_STATUS _new_status;
      Int64 _operation_id;
      Boolean _with_lock;
      AccountBalance _affected_balance;

      _promotion_list = null;
      _no_balance = false;
      _with_lock = false;
      AffectedBalance = new List<AccountBalance>();
      NumPromos = 0;
      ListAPIds = new List<Int64>();

      try
      {
        // Get Initial Balance, after that AffectedBalance and NumPromos are calculated
        if (!Trx_UpdateAccountBalance(AccountId, AccountBalance.Zero, out _initial_balance, out _operation_id, Trx))
        {
          return false;
        }
        // A nonzero operation id makes the whole action return false before any promotion is
        // touched.
        if (_operation_id != 0)
        {
          return false;
        }
        _sql = new StringBuilder();

        switch (Action)
        {
          case AccountPromotionsAction.Activation_Request:
            _with_lock = true;
            _new_status = ACCOUNT_PROMO_STATUS.PENDING_ACTIVATION;

            // The filter requires an active promotion of this account with credit type NR1 or NR2,
            // a promo type other than the value bound to @pPromoCoverCoupon, and a non-negative
            // balance. It is reused both in the selection batch and in the UPDATE.
            _sql.Length = 0;
            _sql.AppendLine("          ACP_ACCOUNT_ID       = @pAccountId ");
            _sql.AppendLine("    AND   ACP_STATUS           = @pStatusActive ");
            _sql.AppendLine("    AND   ACP_CREDIT_TYPE      IN ( @pCreditTypeNR1, @pCreditTypeNR2 ) ");
            _sql.AppendLine("    AND   ACP_PROMO_TYPE       <> @pPromoCoverCoupon ");
            _sql.AppendLine("    AND   ACP_BALANCE          >= 0 ");

            // Get the promotions with special configuration for the balance blocking
            _promotion_list = GetPromotionsWithLockFilter(AccountId, false, true, Trx);
            // An empty lock list leaves the filter unrestricted, so all promotions that match it
            // qualify.
            if (_promotion_list.Count > 0)
            {
              _sql.AppendLine(String.Format("    AND   ACP_UNIQUE_ID IN ({0})", String.Join(", ", _promotion_list.ConvertAll<string>(uniqueId => uniqueId.ToString()).ToArray()) ));
            }

            _filter = _sql.ToString();

            // Promotions with lock are taken first; otherwise those without lock.
            _sql.Length = 0;
            _sql.AppendLine("IF (SELECT COUNT(*)      FROM ACCOUNT_PROMOTIONS WITH(INDEX(IX_ACP_ACCOUNT_STATUS)) WHERE ACP_WONLOCK IS NOT NULL AND " + _filter + ") > 0 ");
            _sql.AppendLine("    SELECT ACP_UNIQUE_ID FROM ACCOUNT_PROMOTIONS WITH(INDEX(IX_ACP_ACCOUNT_STATUS)) WHERE ACP_WONLOCK IS NOT NULL AND " + _filter);
            _sql.AppendLine("ELSE ");
            _sql.AppendLine("  IF (SELECT COUNT(*)      FROM ACCOUNT_PROMOTIONS WITH(INDEX(IX_ACP_ACCOUNT_STATUS)) WHERE ACP_WONLOCK IS NULL AND " + _filter + ") > 0 ");
            _sql.AppendLine("      SELECT ACP_UNIQUE_ID FROM ACCOUNT_PROMOTIONS WITH(INDEX(IX_ACP_ACCOUNT_STATUS)) WHERE ACP_WONLOCK IS NULL AND " + _filter);
            _sql.AppendLine("  ELSE ");
            _sql.AppendLine("      SELECT CAST (-1 AS BIGINT) ");

            // Forces the SQL path below even though _promotion_list is not null, so
            // Activation_Request always selects with the batch above.
            _no_balance = true;
            break;

          case AccountPromotionsAction.AccountRedeem:
            _with_lock = false;
            _new_status = ACCOUNT_PROMO_STATUS.USED;

            // The UPDATE then matches on the unique id alone, so these promotions change status
            // whatever their current status.
            _filter = "1=1";

            // Get the promotions with special configuration for the balance blocking
            _promotion_list = GetPromotionsWithLockFilter(AccountId, _with_lock, true, Trx);
            break;

          case AccountPromotionsAction.PointsDiscretionaryRedeem:
            _with_lock = true;
            _new_status = ACCOUNT_PROMO_STATUS.USED;
            _filter = "1=1";

            // Get the promotions with special configuration for the balance blocking
            _promotion_list = GetPromotionsWithLockFilter(AccountId, _with_lock, true, Trx);
            break;

          default:
            // Unexpected Action
            return false;
        }

        // Builds a one-column table from the id list so that both paths feed the same loop. Column
        // 0 holds each id as Int64.
        if (_promotion_list != null && !_no_balance)
        {
          _dt = new DataTable();
          _dt.Columns.Add("ACP_UNIQUE_ID", Type.GetType("System.Int64"));
          foreach (Int64 _unique_id in _promotion_list)
          {
            DataRow _row;
            _row = _dt.NewRow();
            _row["ACP_UNIQUE_ID"] = _unique_id;
            _dt.Rows.Add(_row);
          }
        }
        else
        {
          // Only Activation_Request reaches this branch. The parameters bind the placeholders used
          // in _filter.
          using (SqlCommand _sql_command = new SqlCommand(_sql.ToString(), Trx.Connection, Trx))
          {
            // ACP_ACCOUNT_ID = @pAccountId AND ACP_STATUS = @pStatusActive AND ACP_CREDIT_TYPE IN (@pCreditTypeNR1, @pCreditTypeNR2) AND ACP_PROMO_TYPE <> @pPromoCoverCoupon
            _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _sql_command.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACTIVE;
            _sql_command.Parameters.Add("@pCreditTypeNR1", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR1;
            _sql_command.Parameters.Add("@pCreditTypeNR2", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR2;
            _sql_command.Parameters.Add("@pPromoCoverCoupon", SqlDbType.Int).Value = 2;

            using (SqlDataAdapter _da = new SqlDataAdapter(_sql_command))
            {
              _dt = new DataTable();
              _da.Fill(_dt);
            }
          }
        }

        // No matching promotion means nothing to update. The method still succeeds, with an empty
        // AffectedBalance and NumPromos 0.
        if (_dt.Rows.Count <= 0)
        {
          return true;
        }

        // Execute
        _sql.Length = 0;
        _sql.AppendLine(" UPDATE   ACCOUNT_PROMOTIONS ");
        _sql.AppendLine("    SET   ACP_STATUS           = @pNewStatus ");
        _sql.AppendLine("   FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions)) ");
        _sql.AppendLine("  WHERE   ACP_UNIQUE_ID        = @pUniqueId ");
        _sql.AppendLine("    AND   " + _filter);

        _sql.AppendLine(" SELECT   ACP_BALANCE  ");
        _sql.AppendLine("   FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions)) ");
        _sql.AppendLine("  WHERE   @@ROWCOUNT > 0");
        _sql.AppendLine("          AND ACP_UNIQUE_ID        = @pUniqueId ");

        using (SqlCommand _sql_command = new SqlCommand(_sql.ToString(), Trx.Connection, Trx))
        {
          // ACP_UNIQUE_ID = @pUniqueId AND "filter"
          SqlParameter _uniqueParam = _sql_command.Parameters.Add("@pUniqueId", SqlDbType.BigInt);
          _sql_command.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = _new_status;
          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_command.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACTIVE;
          _sql_command.Parameters.Add("@pCreditTypeNR1", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR1;
          _sql_command.Parameters.Add("@pCreditTypeNR2", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR2;
          _sql_command.Parameters.Add("@pPromoCoverCoupon", SqlDbType.Int).Value = 2;

          foreach (DataRow _row in _dt.Rows)
          {
            Int64 _uniqueId = (Int64)_row[0];
            _uniqueParam.Value = _row[0];
            // The id is recorded before the update runs, so ListAPIds also lists ids whose update
            // matched no row, as well as the -1 marker.
            ListAPIds.Add(_uniqueId);
            _affected_balance = AccountBalance.Zero;

            // No promotion found
            if ((Int64)_row[0] == -1)
            {
              NumPromos = 0;
              _affected_balance.PromoNotRedeemable = _initial_balance.PromoNotRedeemable;
              AffectedBalance.Add(_affected_balance);
              break;
            }

            // Built with the id before the update runs. Its Enabled, Balance, MinPayableAmount and
            // CalculatePromoRedeemable decide the amount below.
            AccountPromotionLock _ap = new AccountPromotionLock(_uniqueId, Trx);
            using (SqlDataReader _reader = _sql_command.ExecuteReader())
            {
              if (_reader.Read())
              {
                // Counted only when the UPDATE changed this promotion's row.
                NumPromos++;

                Decimal _promo_balance = _reader.GetDecimal(0);
                
                Boolean _calculated = false;
                if (_ap.Enabled)
                {
                  _calculated = true;

                  // With the lock flag the configured lock balance is used as is. Otherwise the
                  // lock object derives the amount from the promotion's current balance.
                  Currency _amount_promo_redeemable = _with_lock
                                                    ? _ap.Balance
                                                    : (Currency)_ap.CalculatePromoRedeemable(_promo_balance);

                  _affected_balance.PromoNotRedeemable += (Decimal)_amount_promo_redeemable;

                  // The cap applies only when MinPayableAmount does not exceed the initial
                  // not-redeemable balance. For example, with an amount of 50, MinPayableAmount 40
                  // and an initial balance of 30, the full 50 is reported.
                  if (_ap.MinPayableAmount <= _initial_balance.PromoNotRedeemable)
                  {
                    _affected_balance.PromoNotRedeemable = System.Math.Min(_affected_balance.PromoNotRedeemable, _initial_balance.PromoNotRedeemable);
                  }
                }

                if (!_calculated)
                {
                  // Without a lock, the promotion balance is capped at the initial not-redeemable
                  // balance. For example, a balance of 50 with an initial 30 gives 30.
                  _affected_balance.PromoNotRedeemable += _promo_balance;
                  _affected_balance.PromoNotRedeemable = System.Math.Min(_affected_balance.PromoNotRedeemable, _initial_balance.PromoNotRedeemable);
                }

                // Both values start at zero here, so each ends as zero, or as the initial value
                // when that value is below zero.
                _affected_balance.Redeemable = System.Math.Min(_affected_balance.Redeemable, _initial_balance.Redeemable);
                _affected_balance.PromoRedeemable = System.Math.Min(_affected_balance.PromoRedeemable, _initial_balance.PromoRedeemable);

                AffectedBalance.Add(_affected_balance);
              }
            }
          }
        }

        return true;
      }
      catch
      {
        ; // This return value will be false
      }

      return false;
    } // Trx_AccountPromotionsAction

    /// <summary>
    /// Wraps the lock lookup so that callers always get a list. When the lookup fails, an empty
    /// list is returned instead of null.
    /// </summary>
    private static List<Int64> GetPromotionsWithLockFilter(Int64 accountId, Boolean OnlyReadyToUnLock, Boolean OnlyFirstPromoWithLock, SqlTransaction Trx)
    {
      List<Int64> promtionsWithLock;
      if (!new AccountPromotionLock().GetPromotionsWithLock(accountId, OnlyReadyToUnLock, OnlyFirstPromoWithLock, out promtionsWithLock, Trx))
      {
        promtionsWithLock = new List<Int64>();
      }

      return promtionsWithLock;
    }

    // PURPOSE: Process Actions related with Start Card Sessions. This action does not commit or rollback the transaction.
    // 
    //  PARAMS:
    //     - INPUT: 
    //           - TrackData
    //           - IsVirtualAccount
    //           - TITOMode
    //           - TransferMode
    //     - OUTPUT:
    //           - PlaySessionId
    //           - HolderName
    //
    // RETURNS:
    //           - Error, OK.
    //           - Enum with the reason why the card cannot start a session.
    //
    public static StartSessionOutput Trx_WcpStartCardSession(StartSessionInput Input, SqlTransaction Trx)
    {
      StartSessionOutput _output;
      Terminal.TerminalInfo _terminal;
      AccountInfo _account;

      _output = new StartSessionOutput();

      if (Input.IsTitoMode)
      {
        // TITO Mode
        if (!Terminal.Trx_GetTerminalInfo(Input.TerminalId, out _terminal, Trx))
        {
          _output.SetError(StartSessionStatus.InvalidTerminal, "");

          return _output;
        }

        // Terminal balance
        Int64 _tito_account_id = Accounts.GetOrCreateVirtualAccount(_terminal.TerminalId, Trx);

        if (_tito_account_id == 0)
        {
          _output.SetError(StartSessionStatus.DbError, "");

          return _output;
        }

        // Get cashier session
        CashierSessionInfo _cashier_session_info = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_TITO, Trx, _terminal.Name);
        if (_cashier_session_info == null)
        {
          _output.SetError(StartSessionStatus.InternalError, "Cashier session not found for terminal:" + _terminal.TerminalId);

          return _output;
        }

        // Money collection
        Int64 _money_collection_id;
        if (!MoneyCollection.GetOrCreateTerminalMoneyCollectionId(_cashier_session_info.CashierSessionId, Input.TerminalId, out _money_collection_id, Trx))
        {
          _output.SetError(StartSessionStatus.InternalError, "Money collection not created");

          return _output;
        }

        // Moving balance to the cage, or to the terminal from a real card, needs the player's
        // account. The card's track data is converted to its internal form and matched against
        // AC_TRACK_DATA.
        if (Input.TransferMode == StartSessionTransferMode.ToCage
            || (Input.TransferMode == StartSessionTransferMode.ToTerminal && !Input.IsVirtualAccount))
        {
          Object _obj;
          String _internal_track_data;
          Int32 _validation_number;
          SqlCommand _get_player_account;

          _get_player_account = new SqlCommand(@"SELECT AC_ACCOUNT_ID FROM ACCOUNTS WHERE AC_TRACK_DATA = @pInternal", Trx.Connection, Trx);

          try
          {
            CardNumber.TrackDataToInternal(Input.TrackData, out _internal_track_data, out _validation_number);

            _get_player_account.Parameters.Add("@pInternal", SqlDbType.NVarChar, 50).Value = _internal_track_data;

            _obj = _get_player_account.ExecuteScalar();

            // When no account matches, the terminal's virtual account id from above is kept.
            if (_obj != null && _obj != DBNull.Value)
            {
              _tito_account_id = (Int64)_obj;
            }
          }
          finally
          {
            if (_get_player_account != null)
            {
              _get_player_account.Dispose();
            }
          }
        }

        // A zero balance delta loads the AccountInfo for the chosen account id without changing
        // its balance.
        if (!Trx_UpdateAccountBalance(_tito_account_id, String.Empty, AccountBalance.Zero, 0, false, out _account, Trx))
        {
          _output.SetError(StartSessionStatus.DbError, "");

          return _output;
        }
      }
      else
      {
        // CashOnline Mode
        if (!Trx_UpdateAccountBalance(0, Input.TrackData, AccountBalance.Zero, 0, false, out _account, Trx))
        {
          _output.SetError(StartSessionStatus.DbError, "");

          return _output;
        }

        if (!Terminal.Trx_GetTerminalInfo(Input.TerminalId, out _terminal, Trx))
        {
          _output.SetError(StartSessionStatus.InvalidTerminal, "");

          return _output;
        }
      }

      return Trx_CommonStartCardSession(Input.TransactionId, _terminal, _account, Input.IsTitoMode, Input.TransferMode, Input.AccountBalanceToTransfer, Input.TransferWithBuckets, Trx);
    } // Trx_WcpStartCardSession

    // PURPOSE: Process Actions related with Start Card Sessions. This action does not commit or rollback the transaction.
    // 
    //  PARAMS:
    //     - INPUT: 
    //           - TransactionId
    //           - Terminal
    //           - Account
    //           - TITOMode
    //           - TransferMode
    //           - BalanceToTransfer
    //           - TransferWithBuckets
    //           - VendorId
    //     - OUTPUT:
    //           - PlaySessionId
    //
    // RETURNS:
    //           - The started play session or the reason why it cannot be created
    //
    public static StartSessionOutput Trx_CommonStartCardSession(Int64 TransactionId, Terminal.TerminalInfo Terminal, AccountInfo Account, Boolean TITOMode, String VendorId, SqlTransaction Trx)
    {
      // Starts a session with no balance transfer: mode None, a zero balance and no buckets.
      return Trx_CommonStartCardSession(TransactionId, Terminal, Account, TITOMode, StartSessionTransferMode.None, AccountBalance.Zero, false, VendorId, Trx);
    }
    public static StartSessionOutput Trx_CommonStartCardSession(Int64 TransactionId, Terminal.TerminalInfo Terminal, AccountInfo Account, Boolean TITOMode, StartSessionTransferMode TransferMode, AccountBalance BalanceToTransfer, Boolean TransferWithBuckets, String VendorId, SqlTransaction Trx)
    {
      StartSessionOutput _output;
      Int32 _disable_new_sessions_int;
      // A missing or non-numeric DisableNewSessions parses to 0, so new sessions stay allowed. Any
      // nonzero number blocks them before any other check.
      Int32.TryParse(ReadGeneralParams("Site", "DisableNewSessions", Trx), out _disable_new_sessions_int);
      if (_disable_new_sessions_int != 0)
      {
        _output = new StartSessionOutput();
        _output.SetError(StartSessionStatus.SystemReadOnly, "System has disabled new PlaySessions.");

        return _output;
      }

      _output = new StartSessionOutput();
      if (Terminal == null || Terminal.TerminalId == 0)
      {
        _output.SetError(StartSessionStatus.InvalidTerminal, "");

        return _output;
      }

      // A blocked or non-active terminal is reported as SystemReadOnly, not InvalidTerminal.
      if (Terminal.Blocked || Terminal.Status != TerminalStatus.ACTIVE)
      {
        _output.SetError(StartSessionStatus.SystemReadOnly, "");

        return _output;
      }

      // A missing account or id 0 is reported as DbError.
      if (Account == null || Account.AccountId == 0)
      {
        _output.SetError(StartSessionStatus.DbError, "");

        return _output;
      }

      if (Account.Blocked)
      {
        _output.SetError(StartSessionStatus.AccountBlocked, "");

        return _output;
      }

      // Only outside TITO mode does an already open play session stop a new one. On other terminal
      // types the existing session id is returned with CardInUse.
      if (!TITOMode && Account.CurrentPlaySessionId != 0)
      {
        // Chips sale register or Virtual PIN Play user have an open session
        if ( Terminal.TerminalType != TerminalTypes.CHIPS_SALE_REGISTER 
          && Terminal.TerminalType != TerminalTypes.PROMOBOX)
        {
          _output.PlaySessionId = Account.CurrentPlaySessionId;
          _output.SetError(StartSessionStatus.CardInUse, "");

          return _output;
        }
        else if ( Account.CurrentTerminalId != Terminal.TerminalId
               || Account.CurrentPlaySessionStatus != PlaySessionStatus.Opened
               || Account.CurrentPlaySessionBalanceMismatch)
        {
          _output.PlaySessionId = Account.CurrentPlaySessionId;
          _output.SetError(StartSessionStatus.CardInUse, "");

          return _output;
        }
      }

      // A visit is recorded for the account before the session is started. A failure here is
      // reported as DbError.
      if (!Trx_CreateVisitAutomatic(Account.AccountId, Trx))
      {
        _output.SetError(StartSessionStatus.DbError, "");

        return _output;
      }

      // The out parameter replaces the output object created above, and the holder name is set on
      // the replacement.
      Trx_OnStartCardSession(Account, TransactionId, Terminal.TerminalId, Terminal.TerminalType, Terminal.Name, TITOMode, TransferMode, BalanceToTransfer, TransferWithBuckets, VendorId, out _output, Trx);

      _output.HolderName = Account.HolderName;

      return _output;
    } // Trx_CommonStartCardSession

    /// <summary>
    /// Reads the system mode from general params. The TITO.TITOMode value is read only when
    /// Site.SystemMode parses to a negative number. A missing or non-numeric Site.SystemMode parses
    /// to 0.
    /// </summary>
    private static SYSTEM_MODE SystemMode(SqlTransaction Trx)
    {
      Boolean _cage_enabled;
      Int32 _system_mode_int;

      // The cage counts as enabled only for the exact value "1".
      Boolean.TryParse(ReadGeneralParams("Cage", "Enabled", Trx) == "1" ? "true" : "false", out _cage_enabled);

      _system_mode_int = -1;
      Int32.TryParse(ReadGeneralParams("Site", "SystemMode", Trx), out _system_mode_int);

      if (_system_mode_int < 0)
      {
        if (!Int32.TryParse(ReadGeneralParams("TITO", "TITOMode", Trx), out _system_mode_int))
        {
          _system_mode_int = 0;
        }
      }

      // System mode 1 requires the cage to be enabled
      if (_system_mode_int == 1 && !_cage_enabled)
      {
        _system_mode_int = 0;
      }

      return (SYSTEM_MODE)_system_mode_int;
    } // SystemMode

    public static Boolean IsGamingHallMode(SqlTransaction Trx)
    {
      return SystemMode(Trx) == SYSTEM_MODE.GAMINGHALL;
    }

    public static Boolean IsInVenueMode(SqlTransaction Trx)
    {
      return GetSiteMode(Trx) == SiteMode.IN_VENUE;
    }

    public static Boolean IsGamingHallModeEnabled(SqlTransaction Trx)
    {
      // The && skips reading the system mode when the site is not in venue mode.
      return IsInVenueMode(Trx) && IsGamingHallMode(Trx);
    }

    public static SiteMode GetSiteMode(SqlTransaction Trx)
    {
      SiteMode _site_mode;
      Int32 _interface_venue_int;
      Boolean _bool_value;
      String _is_center;
      _interface_venue_int = -1;
      // A missing or non-numeric Venue.Enabled parses to 0, and any value other than 0 or -1
      // selects venue mode. Venue mode takes precedence over IsCenter.
      Int32.TryParse(ReadGeneralParams("Site", "Venue.Enabled", Trx), out _interface_venue_int);
      _bool_value = false;
      _is_center = ReadGeneralParams("MultiSite", "IsCenter", Trx);
      // Empty, missing or "0" becomes false. Any other text goes through Boolean.TryParse, so "1"
      // gives false and "true" gives true.
      _is_center = string.IsNullOrEmpty(_is_center) || _is_center == "0" ? "false" : _is_center;
      Boolean.TryParse(_is_center, out _bool_value);

      if (_interface_venue_int != 0 && _interface_venue_int != -1)
      {
        //Venue mode
        _site_mode = SiteMode.IN_VENUE;
      }
      else if (_bool_value)
      {
        //integrated Mode
        _site_mode = SiteMode.INTEGRATED;
      }
      else
      {
        //NOT SET
        _site_mode = SiteMode.NOT_SET;
      }

      return _site_mode;
    } // GetSiteMode

  } // MultiPromos
} // WELVOLIA.CommonA
