/*
 * Reads, activates, expires, cancels and re-labels per-account promotion rows in the
 * ACCOUNT_PROMOTIONS table, and formats promotion balances for display. Rows usually come from a
 * query here (GetAccountPromotionsByStatus or the expiration query) and are then passed one by one
 * to a PromotionAction delegate by Trx_PromotionApplySystemAction. That method either opens one
 * transaction per row or works inside a caller's transaction. The Trx_ prefixed methods take the
 * caller's SqlTransaction and never commit it, so committing or discarding their work is up to the
 * caller. Failures are mostly logged through Log.Exception and show up as a false result or a
 * lower count, not as a thrown exception.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.TITO;
using WELVOLIA.Common.TerminalDraw;


namespace WELVOLIA.Common
{
  public partial class AccountPromotion : Promotion.TYPE_PROMOTION_DATA
  {
    /// <summary>
    /// Returns the account ids that got promotion PromoId with a promo date in the half-open range
    /// [IniDate, FinDate), so a row dated exactly FinDate is left out. Runs on the caller's
    /// transaction; on any error the exception is logged and an empty table is returned.
    /// </summary>
    public static DataTable GetPreviouslyAwarded(DateTime IniDate, DateTime FinDate, Int64 PromoId, SqlTransaction SqlTrx)
    {
      DataTable _dt;
      StringBuilder _str_bldr;

      _dt = new DataTable();

      try
      {
        _str_bldr = new StringBuilder();
        _str_bldr.AppendLine(" SELECT   ACP_ACCOUNT_ID                    ");
        _str_bldr.AppendLine("   FROM   ACCOUNT_PROMOTIONS WITH(INDEX(IX_acp_promo_id_promo_date)) ");
        _str_bldr.AppendLine("  WHERE   ACP_PROMO_ID = @pPromoId          ");
        _str_bldr.AppendLine("    AND   ACP_PROMO_DATE >= @pIniDate       ");
        _str_bldr.AppendLine("    AND   ACP_PROMO_DATE <  @pFinDate       ");

        using (SqlCommand _cmd = new SqlCommand(_str_bldr.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pIniDate", SqlDbType.DateTime).Value = IniDate;
          _cmd.Parameters.Add("@pFinDate", SqlDbType.DateTime).Value = FinDate;
          _cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = PromoId;

          using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
          {
            _adapter.Fill(_dt);

            return _dt;
          }
        }
      }

      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _dt;

    } // GetPreviouslyAwarded

    /// <summary>
    /// Activates each row in order and stops at the first row Trx_ActivatePromotion rejects,
    /// returning false; rows activated before it have already written to SqlTrx, so the caller
    /// decides whether to keep them. An empty table returns true.
    /// </summary>
    public static Boolean Trx_ActivatePromotionsOnAccount(DataTable AccountPromotions, AccountMovementsTable AccountMovements, CashierMovementsTable CashierMovements, Boolean AddPromotionToAccountBalance, SqlTransaction SqlTrx, CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION CashDeskDraw = CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION.DRAW_00, Boolean IsPlayDrawOption = false)
    {
      MultiPromos.PromoBalance _balance;
      
      foreach (DataRow _promo in AccountPromotions.Rows)
      {
        // The null argument and the trailing false are the same fixed values every overload here
        // passes in these two positions.
        if (!Trx_ActivatePromotion(_promo, AccountMovements, CashierMovements, AddPromotionToAccountBalance, null, out _balance, SqlTrx, CashDeskDraw, IsPlayDrawOption, false))
        {

          return false;
        }

      }

      return true;
    }

    /// <summary>
    /// Same loop as the overload above but without movement tables (nulls are passed), with the
    /// play-draw option always off, and forwarding IsTITOUploadCredits in the last position.
    /// </summary>
    public static Boolean Trx_ActivatePromotionsOnAccount(DataTable AccountPromotions, Boolean AddPromotionToAccountBalance, SqlTransaction SqlTrx, CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION CashDeskDraw = CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION.DRAW_00, Boolean IsTITOUploadCredits = false)
    {
      MultiPromos.PromoBalance _balance;


      foreach (DataRow _promo in AccountPromotions.Rows)
      {
        if (!Trx_ActivatePromotion(_promo, null, null, AddPromotionToAccountBalance, null, out _balance, SqlTrx, CashDeskDraw, false, IsTITOUploadCredits))
        {

          return false;
        }

      }

      return true;
    }
    /// <summary>
    /// Shortcut that never adds the promotion to the account balance and never uses the play-draw
    /// option.
    /// </summary>
    public static Boolean Trx_ActivatePromotionsOnAccount(DataTable AccountPromotions, AccountMovementsTable AccountMovements, CashierMovementsTable CashierMovements, SqlTransaction SqlTrx, CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION CashDeskDraw = CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION.DRAW_00)
    {

      return Trx_ActivatePromotionsOnAccount(AccountPromotions, AccountMovements, CashierMovements, false, SqlTrx, CashDeskDraw, false);
    }

    /// <summary>
    /// Chooses the activation mode row by row: ordinary promotions are added to the balance;
    /// promo-game promotions are instead activated with the play-draw option. IsProcessDraw
    /// overrides both and forces add-to-balance with no play-draw. Example: a PlayCash promo-game
    /// row with IsProcessDraw false is skipped unless ExecutePlayCashAutomatically is on; if it is
    /// on, the row is activated with add_to_balance false and play-draw true.
    /// </summary>
    public static Boolean Trx_ActivatePromotionsOnAccount(DataTable AccountPromotions, AccountMovementsTable AccountMovements, CashierMovementsTable CashierMovements, SqlTransaction SqlTrx,
                                                          CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION CashDeskDraw = CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION.DRAW_00, Boolean IsProcessDraw = false)
    {
      MultiPromos.PromoBalance _balance;
      Boolean _add_to_balance;
      Boolean _is_play_draw_option;
      Boolean _is_promogame;
      PromoGame _promogame = null;

      foreach (DataRow _promo in AccountPromotions.Rows)
      {
        // Reset on every pass so a PromoGame built for an earlier row is never read for this one.
        _promogame = null;

        _is_promogame = false;
        if (ContainsPromoGamePromotion(_promo))
        {
          _is_promogame = true;
          _promogame = new PromoGame((Int64)_promo[AccountPromotion.SQL_COLUMN_ACP_PROMOGAME_ID]);
        }

        // With promo games disabled, promo-game rows are skipped silently and do not make the
        // method return false.
        if (!Misc.IsPromoGamesEnabled() && _is_promogame)
        {
          continue;
        }

        if (!Promotion.ExecutePlayCashAutomatically() && !IsProcessDraw && _is_promogame && _promogame.Type == PromoGame.GameType.PlayCash)
        {
          continue;
        }

        _add_to_balance = !_is_promogame;
        _is_play_draw_option = _is_promogame;

        if (IsProcessDraw)
        {
          _add_to_balance = true;
          _is_play_draw_option = false;
        }

        if (!Trx_ActivatePromotion(_promo, AccountMovements, CashierMovements, _add_to_balance, null, out _balance, SqlTrx, CashDeskDraw, _is_play_draw_option, false))
        {

          return false;
        }

      }

      return true;
    }

    /// <summary>
    /// Runs PromotionAction on each row, each inside its own DB_TRX, and returns how many rows were
    /// committed. A row only counts, is copied into AccountPromotionsUpdated and adds to
    /// TotalBalance after its commit. Rows whose action or movement save fails are left uncommitted
    /// and skipped; exceptions are logged per row and the loop moves on.
    /// </summary>
    public static Int32 Trx_PromotionApplySystemAction(PromotionAction PromotionAction, DataTable AccountPromotions, String Details, out MultiPromos.PromoBalance TotalBalance, out DataTable AccountPromotionsUpdated)
    {
      CashierSessionInfo _session_info;
      AccountMovementsTable _acc_movs_table;
      CashierMovementsTable _cash_movs_table;
      MultiPromos.PromoBalance _balance;
      Int32 _num_promos_updated;

      TotalBalance = MultiPromos.PromoBalance.Zero;
      _num_promos_updated = 0;

      AccountPromotionsUpdated = CreateAccountPromotionTable();

      foreach (DataRow _promo in AccountPromotions.Rows)
      {
        try
        {
          // Fetched again for every row; if the system cashier session cannot be obtained the
          // whole loop stops with break, so the remaining rows are not tried at all.
          _session_info = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);
          if (_session_info == null)
          {
            break;
          }

          // New movement tables per row, so each transaction only saves the movements made for its
          // own promotion.
          _acc_movs_table = new AccountMovementsTable(_session_info);
          _cash_movs_table = new CashierMovementsTable(_session_info);

          using (DB_TRX _trx = new DB_TRX())
          {
            if (!PromotionAction(_promo,
                                 _acc_movs_table,
                                 _cash_movs_table,
                                 Details,
                                 out _balance,
                                 _trx.SqlTransaction))
            {
              continue;
            }

            // Movements of promo game promotions are not saved here
            if (!ContainsPromoGamePromotion(_promo))
            {
              if (!_acc_movs_table.Save(_trx.SqlTransaction))
              {
                continue;
              }
              if (!_cash_movs_table.Save(_trx.SqlTransaction))
              {
                continue;
              }
            }

            // Commit comes before the bookkeeping below, so the count and total reflect only work
            // that reached the database.
            _trx.Commit();
            AccountPromotionsUpdated.Rows.Add(_promo.ItemArray);
            TotalBalance += _balance;
            _num_promos_updated++;

          } // using DB_TRX

        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }

      return _num_promos_updated;
    } // Trx_PromotionApplySystemAction

    /// <summary>
    /// Variant that works inside the caller's transaction Trx and never commits. Movement tables
    /// are created only when InsertMovements is true; otherwise null tables are passed to the
    /// action. They are saved once after all rows. A failed save or a missing system session
    /// returns 0, even though TotalBalance may already hold the sum of the processed rows.
    /// </summary>
    public static Int32 Trx_PromotionApplySystemAction(PromotionAction PromotionAction, DataTable AccountPromotions, Boolean InsertMovements, out MultiPromos.PromoBalance TotalBalance, SqlTransaction Trx)
    {
      CashierSessionInfo _session_info;
      AccountMovementsTable _acc_movs_table;
      CashierMovementsTable _cash_movs_table;
      MultiPromos.PromoBalance _balance;
      Int32 _num_promos_updated;

      TotalBalance = MultiPromos.PromoBalance.Zero;
      _num_promos_updated = 0;

      try
      {
        _acc_movs_table = null;
        _cash_movs_table = null;

        if (InsertMovements)
        {
          _session_info = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);
          if (_session_info == null)
          {
            return 0;
          }
          _acc_movs_table = new AccountMovementsTable(_session_info);
          _cash_movs_table = new CashierMovementsTable(_session_info);
        }

        foreach (DataRow _promo in AccountPromotions.Rows)
        {
          try
          {
            if (!PromotionAction(_promo,
                                 _acc_movs_table,
                                 _cash_movs_table, 
                                 null,
                                 out _balance,
                                 Trx))
            {
              continue;
            }

            TotalBalance += _balance;
            _num_promos_updated++;

          }
          catch (Exception _ex)
          {
            // A failing row is logged and skipped; the rest of the batch continues in the same
            // transaction.
            Log.Exception(_ex);
          }
        }

        if (InsertMovements)
        {
          if (!_acc_movs_table.Save(Trx))
          {
            return 0;
          }
          if (!_cash_movs_table.Save(Trx))
          {
            return 0;
          }
        }

      }
      catch (Exception _ex)
      {
        // An unexpected error outside the per-row handler returns the count reached so far rather
        // than 0.
        Log.Exception(_ex);
      }

      return _num_promos_updated;
    } // Trx_PromotionApplySystemAction

    /// <summary>
    /// Books the redeemable part of a refund against a non-redeemable promotion. It reads the
    /// account's initial RE balance and updates and then resets the account promotion cost. It then
    /// charges any excess of BalanceRERefund over that initial balance to one NR1/NR2 promotion.
    /// Returns false when the account row is missing, a cost update fails, an error occurs or the
    /// final UPDATE matches nothing.
    /// </summary>
    public static Boolean Trx_SetRedeemableCostOfPromotionNRE(Int64 AccountId, DataTable AccountPromotions, Decimal BalanceRERefund, Decimal BalanceREAfterRefund, SqlTransaction Trx)
    {
      StringBuilder _str_bld;
      Decimal _ini_re_balance;
      Decimal _cost;
      DataRow[] _dr_nr_promos;
      Int64 _unique_id;

      try
      {
        _str_bld = new StringBuilder();
        _str_bld.AppendLine(" SELECT   AC_PROMO_INI_RE_BALANCE ");
        _str_bld.AppendLine("   FROM   ACCOUNTS ");
        _str_bld.AppendLine("  WHERE   AC_ACCOUNT_ID = @pAccountId");

        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            // No ACCOUNTS row for AccountId is treated as a failure.
            if (!_sql_reader.Read())
            {
              return false;
            }
            if (_sql_reader.IsDBNull(0))
            {
              // Previously not RE played promotions
              return true;
            }

            _ini_re_balance = _sql_reader.GetDecimal(0);
          }
        }

        // Update initial RE credit for the account
        if (!MultiPromos.Trx_AccountPromotionCost(AccountId, ACCOUNTS_PROMO_COST.UPDATE_ON_REDEEM, BalanceRERefund, Trx))
        {
          return false;
        }

        // Clear initial RE credit for the account
        if (!MultiPromos.Trx_AccountPromotionCost(AccountId, ACCOUNTS_PROMO_COST.RESET_ON_REDEEM, BalanceREAfterRefund, Trx))
        {
          return false;
        }

        // Example: initial RE balance 100 and refund 130 give a cost of 30 to assign; a refund of
        // 100 or 90 returns true with no promotion touched.
        if (BalanceRERefund > _ini_re_balance)
        {
          _cost = BalanceRERefund - _ini_re_balance;
        }
        else
        {
          return true;
        }

        // NR1 is searched before NR2, so an NR1 promotion wins whenever one qualifies, even if an
        // NR2 one was activated later.
        List<int> _priority_sorted_status = new List<int>() { (int)ACCOUNT_PROMO_CREDIT_TYPE.NR1
                                                            , (int)ACCOUNT_PROMO_CREDIT_TYPE.NR2 };

        _unique_id = 0;
        if (AccountPromotions.Rows.Count > 0)
        {
          foreach (int _credit_type in _priority_sorted_status)
          {
            // Among the caller's rows of this credit type with ACP_PLAYED above zero, the most
            // recently activated comes first; the table must contain ACP_CREDIT_TYPE, ACP_PLAYED,
            // ACP_ACTIVATION and an Int64 ACP_UNIQUE_ID column.
            _dr_nr_promos = AccountPromotions.Select("ACP_CREDIT_TYPE = "+ _credit_type + " AND ACP_PLAYED > 0 ", "ACP_ACTIVATION DESC");
            if (_dr_nr_promos.Length >= 1)
            {
              _unique_id = (Int64)_dr_nr_promos[0]["ACP_UNIQUE_ID"];
              break;
            }
          }
        }

        // Not promotion in status redeemed, we have to find the last redeemed
        if (_unique_id == 0)
        {
          _str_bld.Length = 0;
          _str_bld.AppendLine(" SELECT   TOP 1 ACP_UNIQUE_ID ");
          _str_bld.AppendLine("   FROM   ACCOUNT_PROMOTIONS WITH (INDEX(IX_acp_account_status)) ");
          _str_bld.AppendLine("  WHERE   ACP_ACCOUNT_ID   = @pAccountId ");
          _str_bld.AppendLine("    AND   ACP_STATUS      IN ( @pStatusRedeemed, @pStatusExpired, @pStatusCancelled, @pStatusCancelledByPlayer)");
          _str_bld.AppendLine("    AND   ACP_CREDIT_TYPE IN (@pNR1, @pNR2)");
          _str_bld.AppendLine("    AND   ACP_ACTIVATION  IS NOT NULL ");
          _str_bld.AppendLine("    AND   ACP_PLAYED      > 0 ");
          _str_bld.AppendLine("  ORDER   BY ACP_ACTIVATION DESC ");

          using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), Trx.Connection, Trx))
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _sql_cmd.Parameters.Add("@pNR1", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR1;
            _sql_cmd.Parameters.Add("@pNR2", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR2;
            _sql_cmd.Parameters.Add("@pStatusExpired", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.EXPIRED;
            _sql_cmd.Parameters.Add("@pStatusCancelled", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED;
            _sql_cmd.Parameters.Add("@pStatusCancelledByPlayer", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED_BY_PLAYER;
            _sql_cmd.Parameters.Add("@pStatusRedeemed", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.REDEEMED;

            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              // No earlier promotion to charge is not an error: the method returns true and the
              // cost is not recorded anywhere.
              if (!_sql_reader.Read())
              {
                return true;
              }
              _unique_id = _sql_reader.GetInt64(0);
            }
          }
        }

        // Update the last redeemed with the cost
        _str_bld.Length = 0;
        _str_bld.AppendLine(" UPDATE   ACCOUNT_PROMOTIONS ");
        // ISNULL makes a never-set cost start from 0, so repeated refunds add up on the same row
        // instead of replacing it.
        _str_bld.AppendLine("    SET   ACP_REDEEMABLE_COST     = ISNULL(ACP_REDEEMABLE_COST, 0) + @pRedeembleCost ");
        _str_bld.AppendLine("  WHERE   ACP_UNIQUE_ID           = @pUniqueId ");
        // The account id check means a unique id from the supplied table that belongs to another
        // account updates nothing and yields false.
        _str_bld.AppendLine("    AND   ACP_ACCOUNT_ID          = @pAccountId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = _unique_id;
          _sql_cmd.Parameters.Add("@pRedeembleCost", SqlDbType.Money).Value = _cost;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          return _sql_cmd.ExecuteNonQuery() > 0;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_SetRedeemableCostOfPromotionNRE

    #region PROMO EXPIRATION, CANCELATION, ACTIVATION & CHANGESTATUS

    /// <summary>
    /// Lists account promotions in the given status, ordered by account then promotion. A PromoId
    /// of 0 or less drops the promotion filter and returns every promotion in that status. Columns
    /// come in a fixed order (unique id, operation id, account id, promo id, credit type, balance).
    /// Errors are logged and give an empty table.
    /// </summary>
    public static DataTable GetAccountPromotionsByStatus(Int64 PromoId, ACCOUNT_PROMO_STATUS Status)
    {
      StringBuilder _str_bldr;
      DataTable _dt;

      _dt = new DataTable();

      try
      {
        _str_bldr = new StringBuilder();
        _str_bldr.AppendLine("      SELECT   ACP_UNIQUE_ID                                           ");
        _str_bldr.AppendLine("             , ACP_OPERATION_ID                                        ");
        _str_bldr.AppendLine("             , ACP_ACCOUNT_ID                                          ");
        _str_bldr.AppendLine("             , ACP_PROMO_ID                                            ");
        _str_bldr.AppendLine("             , ACP_CREDIT_TYPE                                         ");
        _str_bldr.AppendLine("             , ACP_BALANCE                                             ");

        _str_bldr.AppendLine("        FROM   ACCOUNT_PROMOTIONS WITH (INDEX(IX_acp_status_promo_id)) ");
        _str_bldr.AppendLine("       WHERE   ACP_STATUS = @pStatus                                   ");
        if (PromoId > 0)
        {
          _str_bldr.AppendLine("    AND   ACP_PROMO_ID = @pPromoId");
        }
        _str_bldr.AppendLine("  ORDER   BY  ACP_ACCOUNT_ID, ACP_PROMO_ID ");

        // The DB_TRX is only used for reading and is never committed.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_str_bldr.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status;
            if (PromoId > 0)
            {
              _sql_cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = PromoId;
            }

            using (SqlDataAdapter _adapter = new SqlDataAdapter(_sql_cmd))
            {
              _adapter.Fill(_dt);

              return _dt;
            }
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _dt;
    } // GetAccountPromotionsByStatus

    /// <summary>
    /// Activates every AWARDED row of the promotion (or of all promotions when PromoId is 0 or
    /// less), each in its own transaction. Returns true only when every fetched row was committed;
    /// no awarded rows gives 0 == 0 and so true.
    /// </summary>
    public static Boolean ActivateAwardedPromotion(Int64 PromoId)
    {
      DataTable _dt;
      MultiPromos.PromoBalance _total_balance;
      DataTable _account_promotions_updated;

      _dt = GetAccountPromotionsByStatus(PromoId, ACCOUNT_PROMO_STATUS.AWARDED);

      return (Trx_PromotionApplySystemAction(new PromotionAction(Trx_ActivatePromotion), _dt, null, out _total_balance, out _account_promotions_updated) == _dt.Rows.Count);
    }

    /// <summary>
    /// Finds promotions due to expire and expires each one in its own transaction through
    /// Trx_ExpirePromotion. Returns true only if every found row was committed, and false on any
    /// query error.
    /// </summary>
    public static Boolean AccountsPromotionExpiration()
    {
      StringBuilder _sql_sb;
      DataTable _dt;
      MultiPromos.PromoBalance _total_balance;
      DataTable _account_promotions_updated;

      try
      {
        _sql_sb = new StringBuilder();
        _sql_sb.AppendLine("SELECT   ACP_UNIQUE_ID                                            ");
        _sql_sb.AppendLine("       , ACP_ACCOUNT_ID                                           ");
        _sql_sb.AppendLine("       , ACP_BALANCE                                              ");
        _sql_sb.AppendLine("  FROM   ACCOUNT_PROMOTIONS                                       ");
        _sql_sb.AppendLine(" INNER JOIN PROMOTIONS on acp_promo_id = pm_promotion_id          ");
        // AND binds tighter than OR, so a row matches either when it is in one of the four listed
        // statuses, past ACP_EXPIRATION and with balance left, or when it has no expiration, its
        // promotion's PM_DATE_FINISH has passed, it has balance left and its status is 12.
        _sql_sb.AppendLine(" WHERE   ACP_STATUS IN ( @pStatusActive                           ");
        _sql_sb.AppendLine("                       , @pStatusPendingPlayer                    ");
        _sql_sb.AppendLine("                       , @pStatusPendingDraw                      ");
        _sql_sb.AppendLine("                       , @pStatusBought)                          ");
        _sql_sb.AppendLine("   AND   ACP_EXPIRATION      <= GETDATE()                         ");
        _sql_sb.AppendLine("   AND   ACP_BALANCE > 0                                          ");
        _sql_sb.AppendLine("   OR  ( ACP_EXPIRATION is NULL\t                                  ");
        _sql_sb.AppendLine("         AND PM_DATE_FINISH <= GETDATE()\t                        ");
        _sql_sb.AppendLine("         AND ACP_BALANCE > 0                                      ");
        _sql_sb.AppendLine("         AND ACP_STATUS = 12 )\t\t                                ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACTIVE;
            _sql_cmd.Parameters.Add("@pStatusPendingPlayer", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
            _sql_cmd.Parameters.Add("@pStatusPendingDraw", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PENDING_DRAW;
            _sql_cmd.Parameters.Add("@pStatusBought", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.BOUGHT;
            _sql_cmd.Parameters.Add("@pPreAssigned", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PREASSIGNED;
            _sql_cmd.Parameters.Add("@pMultiSitePromotion", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.MULTISITE_PROMOTION;
            _sql_cmd.Parameters.Add("@pMultiSitePreassignedPromotion", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.MULTISITE_PREASIGNED_PROMOTION;

            using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_sql_cmd))
            {
              _dt = new DataTable();
              _db_trx.Fill(_sql_adap, _dt);
            }
          }
        }

        // Comparing the committed count with the row count means a single failed expiration makes
        // the whole run report false, although the other rows stay expired.
        return (Trx_PromotionApplySystemAction(new PromotionAction(Trx_ExpirePromotion), _dt, null, out _total_balance, out _account_promotions_updated) == _dt.Rows.Count);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Cancels each supplied row through Trx_CancelPromotion in its own transaction, appending
    /// Details. It returns the number committed and hands back the committed rows; the total
    /// balance is discarded.
    /// </summary>
    public static Int32 AccountsPromotionCancelation(String Details, DataTable AccountPromotions, out DataTable AccountPromotionsUpdated)
    {
      MultiPromos.PromoBalance _total_balance;

      return Trx_PromotionApplySystemAction(new PromotionAction(Trx_CancelPromotion), AccountPromotions, Details, out _total_balance, out AccountPromotionsUpdated);
    }

    /// <summary>
    /// Moves each row to NewStatus in its own transaction, but only if the row's status in the
    /// database still equals the status in the supplied row. Rows changed meanwhile are logged as
    /// warnings and skipped. Rows are read by position: 0 is the unique id, 2 the account id and 5
    /// the balance, matching the column order of GetAccountPromotionsByStatus; an ACP_STATUS column
    /// is also required. Returns the number of rows committed.
    /// </summary>
    public static Int32 ChangeStatusPromotions(String Details, DataTable AccountPromotions, ACCOUNT_PROMO_STATUS NewStatus, out DataTable AccountPromotionsUpdated)
    {
      Int64 _unique_id;
      Int64 _acc_id;
      Decimal _balance;
      ACCOUNT_PROMO_STATUS _acp_status;
      StringBuilder _sql_sb;
      StringBuilder _sb;
      Int32 _num_promos_updated;

      _num_promos_updated = 0;

      AccountPromotionsUpdated = CreateAccountPromotionTable();

      try
      {
        _sb = new StringBuilder();
        _sql_sb = new StringBuilder();
        _sql_sb.AppendLine(" UPDATE   ACCOUNT_PROMOTIONS");
        _sql_sb.AppendLine("    SET   ACP_STATUS    = @pNewStatus");
        // Details is appended after a space to existing text, for example existing "A" plus "B"
        // gives "A B", or just "B" when ACP_DETAILS was NULL.
        _sql_sb.AppendLine("        , ACP_DETAILS   = (CASE WHEN ACP_DETAILS IS NULL THEN '' ELSE ACP_DETAILS + ' ' END) + @pDetails ");
        _sql_sb.AppendLine("   FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions)) ");
        _sql_sb.AppendLine("  WHERE   ACP_UNIQUE_ID = @pUniqueId ");
        _sql_sb.AppendLine("    AND   ACP_STATUS    = @pOldStatus");
        _sql_sb.AppendLine(" SELECT ACP_BALANCE  ");
        _sql_sb.AppendLine("   FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions)) ");
        // @@ROWCOUNT here still refers to the UPDATE just before it, so the SELECT returns the
        // balance only when the status change actually hit a row.
        _sql_sb.AppendLine(" WHERE   @@ROWCOUNT > 0");
        _sql_sb.AppendLine("          AND ACP_UNIQUE_ID        = @pUniqueId ");

        foreach (DataRow _promo in AccountPromotions.Rows)
        {
          try
          {

            _acc_id = (Int64)_promo[2];
            _unique_id = (Int64)_promo[0];
            _acp_status = (ACCOUNT_PROMO_STATUS)_promo[SQL_COLUMN_ACP_STATUS];
            using (DB_TRX _db_trx = new DB_TRX())
            using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _sql_cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = NewStatus;
              _sql_cmd.Parameters.Add("@pOldStatus", SqlDbType.Int).Value = _acp_status;
              _sql_cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = _unique_id;
              _sql_cmd.Parameters.Add("@pDetails", SqlDbType.NVarChar, 100).Value = Details;

              using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
              {
                // No row back means the status guard did not match; the transaction is left
                // uncommitted and the next row is tried.
                if (!_sql_reader.Read())
                {
                  _sb.Length = 0;
                  _sb.AppendFormat("Promotion not changed status - Detected on ChangeStatusPromotions ");
                  _sb.AppendLine();
                  _sb.AppendFormat(" - AccountId: {0}, ", _acc_id);
                  _sb.AppendLine();
                  _sb.AppendFormat(" - PromotionUniqueId: {0} ", _unique_id);
                  _sb.AppendLine();
                  Log.Warning(_sb.ToString());
                  continue;
                }

                _balance = _sql_reader.GetDecimal(0);
              }

              // Terminal draw recharges tied to this promotion are removed in the same
              // transaction, so a failed delete also leaves the status change uncommitted.
              if (!TerminalDraw.TerminalDraw.DB_DeleteTerminalDrawRechargeByUniqueIdAndaccountId(_unique_id, _acc_id, _db_trx.SqlTransaction))
              {
                continue;
              }
              _db_trx.Commit();
              // The input row itself is changed to carry the balance read after the update before
              // it is copied into the result table.
              _promo[5] = _balance;        // Actual balance
              AccountPromotionsUpdated.Rows.Add(_promo.ItemArray);
              _num_promos_updated++;
            }
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);
          }

        } // foreach

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _num_promos_updated;
    } // ChangeStatusPromotions
    #endregion PROMO EXPIRATION & CANCELATION

    #region EXPIRATION, CANCELATION, UNDO 

    /// <summary>
    /// Trx_ExpirePromotion, Trx_CancelPromotion, Trx_CancelByPlayerPromotion and
    /// Trx_CancelByCashierPromotion have the argument list that Trx_PromotionApplySystemAction
    /// passes to its PromotionAction delegate. Each only picks the ActionToPerform value for
    /// Trx_PerformActionToPromotion.
    /// </summary>
    public static Boolean Trx_ExpirePromotion(DataRow AccountPromotion, AccountMovementsTable AccountMovementsTable, CashierMovementsTable CashierMovementsTable, String Details, out MultiPromos.PromoBalance PromoBalance, SqlTransaction Trx)
    {

      return Trx_PerformActionToPromotion(ActionToPerform.Expire, AccountPromotion, AccountMovementsTable, CashierMovementsTable,Details, out PromoBalance, Trx);
    } // Trx_ExpirePromotion

    public static Boolean Trx_CancelPromotion(DataRow AccountPromotion, AccountMovementsTable AccountMovementsTable, CashierMovementsTable CashierMovementsTable, String Details, out MultiPromos.PromoBalance PromoBalance, SqlTransaction Trx)
    {

      return Trx_PerformActionToPromotion(ActionToPerform.Cancel, AccountPromotion, AccountMovementsTable, CashierMovementsTable, Details, out PromoBalance, Trx);
    } // Trx_CancelPromotion

    /// <summary>
    /// Unlike the other wrappers, this one also forwards the OperationId of the operation being
    /// undone.
    /// </summary>
    public static Boolean Trx_UndoPromotion(DataRow AccountPromotion, AccountMovementsTable AccountMovementsTable, CashierMovementsTable CashierMovementsTable, String Details, Int64 OperationId, out MultiPromos.PromoBalance PromoBalance, SqlTransaction Trx)
    {

      return Trx_PerformActionToPromotion(ActionToPerform.UndoOperation, AccountPromotion, AccountMovementsTable, CashierMovementsTable, Details, OperationId, out PromoBalance, Trx);
    } // Trx_UndoPromotion

    public static Boolean Trx_CancelByPlayerPromotion(DataRow AccountPromotion, AccountMovementsTable AccountMovementsTable, CashierMovementsTable CashierMovementsTable, String Details, out MultiPromos.PromoBalance PromoBalance, SqlTransaction Trx)
    {

      return Trx_PerformActionToPromotion(ActionToPerform.CancelByPlayer, AccountPromotion, AccountMovementsTable, CashierMovementsTable, Details, out PromoBalance, Trx);
    } // Trx_CancelByPlayerPromotion

    public static Boolean Trx_CancelByCashierPromotion(DataRow AccountPromotion, AccountMovementsTable AccountMovementsTable, CashierMovementsTable CashierMovementsTable, String Details, out MultiPromos.PromoBalance PromoBalance, SqlTransaction Trx)
    {

      return Trx_PerformActionToPromotion(ActionToPerform.CancelByCashier, AccountPromotion, AccountMovementsTable, CashierMovementsTable, Details, out PromoBalance, Trx);
    } // Trx_CancelByCashierPromotion

    #endregion // EXPIRATION, CANCELATION, UNDO

    #region MISC

    /// <summary>
    /// Formats a balance as the amount, a space and a short tag for its credit family. NR1–NR3 give
    /// NR, UNR1–UNR2 give UNR, REDEEMABLE gives RE, REDEEMABLE_IN_KIND gives URE and POINT gives
    /// PT. UNKNOWN and any unlisted type return an empty string.
    /// </summary>
    public static String GetFormatBalance(Decimal Balance, ACCOUNT_PROMO_CREDIT_TYPE CreditType)
    {
      String _str_type;
      String _str_balance;

      switch (CreditType)
      {
      case ACCOUNT_PROMO_CREDIT_TYPE.NR1: 
      case ACCOUNT_PROMO_CREDIT_TYPE.NR2: 
      case ACCOUNT_PROMO_CREDIT_TYPE.NR3:
        _str_type = "NR";
        _str_balance = ((Currency)Balance).ToString();
        break;

      case ACCOUNT_PROMO_CREDIT_TYPE.UNR1: 
      case ACCOUNT_PROMO_CREDIT_TYPE.UNR2:
        _str_type = "UNR";
        // The UNR types are the only ones formatted with ToString(false).
        _str_balance = ((Currency)Balance).ToString(false);
        break;

      case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE: 
        _str_type = "RE";
        _str_balance = ((Currency)Balance).ToString();
        break;

      case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE_IN_KIND:
        _str_type = "URE";
        _str_balance = ((Currency)Balance).ToString();
        break;

      case ACCOUNT_PROMO_CREDIT_TYPE.POINT:
        _str_type = "PT";
        // Points are formatted through the Points type, not Currency.
        _str_balance = ((Points)Balance).ToString();
        break;


      case ACCOUNT_PROMO_CREDIT_TYPE.UNKNOWN:
      default:
        return "";
      }

      return String.Format("{0} {1}", _str_balance, _str_type);

    } // GetFormatBalance


    #endregion // MISC
  }
}
