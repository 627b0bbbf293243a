/*
 * Changes the state of account promotions and derives values from them. It decides whether a
 * periodic promotion is due, reads promotion rows by date or status, and activates, cancels,
 * expires, undoes or re-statuses them. It also records promotion cost and formats balances. The
 * row-level actions share the PromotionAction shape, so the Trx_PromotionApplySystemAction
 * overloads can run any of them over a DataTable. They run it either with one DB_TRX per row or
 * with every row inside a caller's transaction, then save the account and cashier movements the
 * actions collected. Several methods log exceptions and return false, zero or a possibly empty
 * table instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Transactions;
using Bralavia.Database;
using Bralavia.Constants.Legacy.Promotions;
using Bralavia.Enums;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;
using WELVOLIA.CommonA;
using WELVOLIA.CommonA.TerminalDraw;
using WELVOLIA.Common.TITO;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion : Promotion.TYPE_PROMOTION_DATA
  {
    #region Public methods

    /// <summary>
    /// Decides whether a promotion of PromotionType should run again, given its last run and the
    /// current time. Both times are first mapped to their working-day opening with Misc.Opening, so
    /// two runs inside the same working day count as one.
    /// </summary>
    public static Boolean HaveToApply(PROMOTION_TYPE PromotionType, DateTime LastExecuted, DateTime Now)
    {
      // A never-executed promotion is always due, whatever its type.
      if (LastExecuted == DateTime.MinValue)
      {
        return true;
      }

      DateTime _now_opening;
      DateTime _last_execute_opening;

      _now_opening = WELVOLIA.CommonA.Misc.Opening(Now);
      _last_execute_opening = WELVOLIA.CommonA.Misc.Opening(LastExecuted);

      // Already executed in the current working day (or a later one), so no type can run again.
      if (_last_execute_opening >= _now_opening)
      {
        return false;
      }

      switch (PromotionType)
      {
        // BIRTHDAY and ANNIVERSARY run at most once per calendar year of the current opening. A
        // last run in any earlier year returns true; one earlier in the same year falls through to
        // false.
        case PROMOTION_TYPE.BIRTHDAY:
        case PROMOTION_TYPE.ANNIVERSARY:
          // Check if anniversary promotion was executed this year
          _now_opening = new DateTime(_now_opening.Year, 1, 1);

          if (_last_execute_opening < _now_opening)
          {
            return true;
          }

          break;
        // ON_SALE is due once per working day: reaching this point means the last run was in an
        // earlier opening.
        case PROMOTION_TYPE.ON_SALE:
          // They should be executed only once.
          return true;

        // Every other promotion type is never re-applied by this check.
        default:
          break;
      }

      return false;
    }

    /// <summary>
    /// Returns the ACP_ACCOUNT_ID of every account that received PromoId with a promo date in the
    /// half-open range IniDate inclusive to FinDate exclusive. On a query error the exception is
    /// logged and the table is returned empty or as far as it was filled.
    /// </summary>
    public static DataTable GetPreviouslyAwarded(DateTime IniDate, DateTime FinDate, Int64 PromoId, SqlTransaction SqlTrx)
    {
      DataTable _dt;

      _dt = new DataTable();

      try
      {
        StringBuilder _sb;
        
        _sb = new StringBuilder();

        _sb.AppendLine(" SELECT   ACP_ACCOUNT_ID                    ");
        _sb.AppendLine("   FROM   ACCOUNT_PROMOTIONS WITH(INDEX(IX_acp_promo_id_promo_date)) ");
        _sb.AppendLine("  WHERE   ACP_PROMO_ID = @pPromoId          ");
        _sb.AppendLine("    AND   ACP_PROMO_DATE >= @pIniDate       ");
        _sb.AppendLine("    AND   ACP_PROMO_DATE <  @pFinDate       ");

        // Runs on the caller's connection and transaction, so the read sees uncommitted awards
        // made earlier in SqlTrx.
        using(SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@pIniDate",  SqlDbType.DateTime).Value = IniDate;
          _sql_command.Parameters.Add("@pFinDate",  SqlDbType.DateTime).Value = FinDate;
          _sql_command.Parameters.Add("@pPromoId",  SqlDbType.BigInt).Value = PromoId;
          
          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_command))
          {
            _sql_da.Fill(_dt);
    
            return _dt;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _dt;
    }

    /// <summary>
    /// Activates each row in AccountPromotions inside SqlTrx, recording movements in the given
    /// tables. It stops at the first failure and returns false. Rows already activated stay in
    /// SqlTrx, and the caller decides whether to commit or roll back.
    /// </summary>
    public static bool Trx_ActivatePromotionsOnAccount(DataTable AccountPromotions,
                                                        AccountMovementsTable AccountMovements,
                                                        CashierMovementsTable CashierMovements,
                                                        Boolean AddPromotionToAccountBalance,
                                                        SqlTransaction SqlTrx,
                                                        ENUM_DRAW_CONFIGURATION CashDeskDraw = ENUM_DRAW_CONFIGURATION.NONE,
                                                        Boolean IsPlayDrawOption = false)
    {
      MultiPromos.PromoBalance _unused;
      long _unused_draw_id;

      foreach (DataRow _row in AccountPromotions.Rows)
      {
        // IsPlayDrawOption goes into the same argument slot that the promo-game overload below
        // fills with its execute-promo-game-automatically flag. The two trailing flags are false.
        if (!Trx_ActivatePromotion(_row, AccountMovements, CashierMovements, AddPromotionToAccountBalance, null, out _unused, out _unused_draw_id, SqlTrx, CashDeskDraw, IsPlayDrawOption, false, false))
        {
          return false;
        }
      }

      return true;
    } //Trx_ActivatePromotionsOnAccount

    /// <summary>
    /// Same loop without movement tables: null is passed for both. IsTITOUploadCredits goes into
    /// the eleventh argument of Trx_ActivatePromotion instead of the tenth.
    /// </summary>
    public static bool Trx_ActivatePromotionsOnAccount(DataTable AccountPromotions,
                                                        Boolean AddPromotionToAccountBalance,
                                                        SqlTransaction SqlTrx,
                                                        ENUM_DRAW_CONFIGURATION CashDeskDraw = ENUM_DRAW_CONFIGURATION.NONE,
                                                        Boolean IsTITOUploadCredits = false)
    {
      MultiPromos.PromoBalance _unused;
      long _unused_draw_id;

      foreach (DataRow _row in AccountPromotions.Rows)
      {
        if (!Trx_ActivatePromotion(_row, null, null, AddPromotionToAccountBalance, null, out _unused, out _unused_draw_id, SqlTrx, CashDeskDraw, false, IsTITOUploadCredits, false))
        {
          return false;
        }
      }

      return true;
    } //Trx_ActivatePromotionsOnAccount

    /// <summary>
    /// Convenience overload that never adds to the account balance and passes false for the
    /// draw-option flag.
    /// </summary>
    public static Boolean Trx_ActivatePromotionsOnAccount(DataTable AccountPromotions,
                                                          AccountMovementsTable AccountMovements,
                                                          CashierMovementsTable CashierMovements,
                                                          SqlTransaction SqlTrx,
                                                          ENUM_DRAW_CONFIGURATION CashDeskDraw = ENUM_DRAW_CONFIGURATION.NONE)
    {
      return Trx_ActivatePromotionsOnAccount(AccountPromotions, AccountMovements, CashierMovements, false, SqlTrx, CashDeskDraw, false);
    } //Trx_ActivatePromotionsOnAccount

    /// <summary>
    /// Activates promotion rows while handling rows linked to a PromoGame. Rows with a promo game
    /// are skipped entirely while PromoGames is disabled. PlayCash games are also skipped unless
    /// play cash runs automatically or this is a draw process. When RedeemAndTransfer is set, each
    /// activation is followed by a redeem from an external source. Any failure returns false at
    /// once and leaves earlier rows in SqlTrx.
    /// </summary>
    public static Boolean Trx_ActivatePromotionsOnAccount(DataTable AccountPromotions,
                                                          AccountMovementsTable AccountMovements,
                                                          CashierMovementsTable CashierMovements,
                                                          SqlTransaction SqlTrx, ENUM_DRAW_CONFIGURATION CashDeskDraw = ENUM_DRAW_CONFIGURATION.NONE, Boolean IsProcessDraw = false, Boolean RedeemAndTransfer = false)
    {
      MultiPromos.PromoBalance _unused;

       long _unused_draw_id = 0;
      bool _promogame_programmed;
      bool _add_promotion_to_balance;
      bool _execute_promo_game_automatically;
      PromoGame _promogame = null;

      foreach (DataRow _row in AccountPromotions.Rows)
      {
        // Reset per row so a PromoGame from a previous row never leaks into the next one.
        _promogame = null;
        _promogame_programmed = false;
        if (ContainsPromoGamePromotion(_row))
        {
          _promogame_programmed = true;
          _promogame = new PromoGame((Int64)_row[SQL_COLUMN_ACP_PROMOGAME_ID]);
        }

        // Verify Promogames is enabled
        if (!WELVOLIA.CommonA.Misc.IsPromoGamesEnabled() && _promogame_programmed)
        {
          // Skip promogames while PromoGames is disable
          continue;
        }
        else
        {
          // Short-circuit evaluation makes the PromoGame cast reachable only when
          // _promogame_programmed is true, so _promogame is non-null there. The only rows that
          // fail this test are PlayCash games when play cash is not automatic and no draw is being
          // processed.
          if (Promotion.ExecutePlayCashAutomatically() || IsProcessDraw || !_promogame_programmed || ((PromoGame)_promogame).Type != PromoGame.GameType.PlayCash)
          {
            // Default split: plain promotions go straight to the balance, while promo-game
            // promotions are not credited but have their game executed automatically.
            _add_promotion_to_balance = !_promogame_programmed;
            _execute_promo_game_automatically = _promogame_programmed;
            
            // During draw processing every row is credited to the balance and no game is launched,
            // even for promo-game rows.
            if (IsProcessDraw)
            {
              _add_promotion_to_balance = true;
              _execute_promo_game_automatically = false;
            }

            if (!Trx_ActivatePromotion(_row, AccountMovements, CashierMovements, _add_promotion_to_balance ,null, out _unused, out _unused_draw_id, SqlTrx, CashDeskDraw, _execute_promo_game_automatically, false, RedeemAndTransfer))
            {
              return false;
            }

            // The draw id produced by the activation is passed as the OperationId of the
            // external-source redeem, linking both steps.
            if (RedeemAndTransfer)
            {
              // increase the redeemable for the transfer from an external source.
              if (!Trx_RedeemFromExternalSourcePromotion(_row, AccountMovements, CashierMovements, string.Empty, _unused_draw_id, out _unused, SqlTrx))
              {
                return false;
              }
            }
          }
        }
        
      }

      return true;
    } //Trx_ActivatePromotionsOnAccount

    /// <summary>
    /// Search for the the TITO ticket to be deleted
    /// </summary>
    /// <param name="AccountPromoId"></param>
    /// <param name="DateCreated"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static TicketDetailDto GetTicketTitoByAccountPromotionId(Int64 AccountPromoId, DateTime DateCreated, SqlTransaction SqlTrx)
    {
      // Looks up the TITO ticket linked to an account promotion through the stored procedure,
      // filtering by promotion id and creation time. The call runs on a DB_TRX it opens itself.
      const string _SP_TICKET_TITO = "SP_get_ticket_tito_by_promotion";
      TicketDetailDto _ticket_info = null;
      int _num_occurrences = 0;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_SP_TICKET_TITO, _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _sql_cmd.CommandType = CommandType.StoredProcedure;
            _sql_cmd.Parameters.AddRange( new[]
                                          {
                                            new SqlParameter { ParameterName = "@pAccountPromotionId", Value = AccountPromoId, SqlDbType = SqlDbType.BigInt },
                                            new SqlParameter { ParameterName = "@pCreateDatetime", Value = DateCreated, SqlDbType = SqlDbType.DateTime },
                                          });

            using (SqlDataReader _sql_read = _sql_cmd.ExecuteReader())
            {
              // Every row read overwrites _ticket_info and bumps the counter, so only the last row
              // survives the loop.
              while (_sql_read.Read())
              {
                _ticket_info = new TicketDetailDto();
                _ticket_info.TicketId = (Int64)_sql_read["TI_TICKET_ID"];
                _ticket_info.Status = (TITO_TICKET_STATUS)_sql_read["TI_STATUS"];
                _num_occurrences++;
              }

              // Exactly one match is accepted. Zero rows or several rows both yield null plus a
              // warning, so callers never act on an ambiguous ticket.
              if (_num_occurrences != 1)
              {
                _ticket_info = null;
                Log.Warning(String.Format("AccountPromotion --> GetTicketTitoByAccountPromotionId() --> Found more than one ticket or zero tickets with AccountPromoId: {0}", AccountPromoId));
              }
            }
          }
        }
      }
      catch (Exception _e)
      {
        Log.Exception(_e);
      }

      return _ticket_info;
    }

    /// <summary>
    /// This method is used to cancel a ticket by any promotion.
    /// </summary>
    /// <param name="AccountPromoId"></param>
    /// <param name="DateCreated"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private static bool CancelTicketTito(Int64 AccountPromoId, DateTime DateCreated, Int32 GuiUSer, SqlTransaction SqlTrx)
    {
      // Undoes the ticket tied to the promotion through Ticket.UndoTicket inside SqlTrx. It
      // returns false both when the undo fails and when no single ticket was found, so a missing
      // ticket is treated as a failure.
      TITO_TICKET_STATUS _status_cancel;

      TicketDetailDto _ticket_info = GetTicketTitoByAccountPromotionId(AccountPromoId, DateCreated, SqlTrx);

      if (_ticket_info != null)
      {
        if (!WELVOLIA.CommonA.Ticket.UndoTicket(_ticket_info.TicketId, out _status_cancel, SqlTrx, GuiUSer, true))
        {
          return false;
        }

        return true;
        
      }

      return false;
    }

    /// <summary>
    /// Applies PromotionAction to each row, each in its own DB_TRX, and reports how many rows
    /// succeeded. Successful rows are copied into AccountPromotionsUpdated and their balances
    /// summed into TotalBalance. A failed row leaves its DB_TRX uncommitted and the loop moves on.
    /// An exception is logged and also moves on to the next row.
    /// </summary>
    public static Int32 Trx_PromotionApplySystemAction(PromotionAction PromotionAction, DataTable AccountPromotions, String Details, out MultiPromos.PromoBalance TotalBalance, out DataTable AccountPromotionsUpdated)
    {
      CashierSessionInfo _cashier_session_info;
      AccountMovementsTable _account_movements;
      CashierMovementsTable _cashier_movements;
      Int32 _count_promotions_updated;
      MultiPromos.PromoBalance _promo_balance;

      TotalBalance = MultiPromos.PromoBalance.Zero;
      _count_promotions_updated = 0;
      AccountPromotionsUpdated = CreateAccountPromotionTable();

      foreach (DataRow _row in AccountPromotions.Rows)
      {

        try
        {

          // The system cashier session is fetched per row so each row gets fresh movement tables.
          // If it cannot be obtained, the loop stops and the remaining rows are left unprocessed.
          _cashier_session_info = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);

          if (_cashier_session_info == null)
          {
            break;
          }

          _account_movements = new AccountMovementsTable(_cashier_session_info);
          _cashier_movements = new CashierMovementsTable(_cashier_session_info);

          using (DB_TRX _db_trx = new DB_TRX())
          {
            if (!PromotionAction(_row, _account_movements, _cashier_movements, Details, out _promo_balance, _db_trx.SqlTransaction))
            {
              continue;
            }

            // Rows tied to a promo game commit without saving the movement tables; all other rows
            // need both saves to succeed before commit.
            if (!ContainsPromoGamePromotion(_row))
            {
              if (!_account_movements.Save(_db_trx.SqlTransaction))
              {
                continue;
              }

              if (!_cashier_movements.Save(_db_trx.SqlTransaction))
              {
                continue;
              }
            }

            _db_trx.Commit();

            // The row is copied only after commit, so the output table lists just promotions whose
            // change is persisted.
            AccountPromotionsUpdated.Rows.Add(_row.ItemArray);

            TotalBalance += _promo_balance;

            _count_promotions_updated++;
          }

        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }

      return _count_promotions_updated;
    }

    /// <summary>
    /// Variant that applies PromotionAction to every row inside the caller's Trx with no per-row
    /// commit. When InsertMovements is false, null movement tables are handed to the action. When
    /// it is true, the movements are collected from all rows and saved once at the end.
    /// </summary>
    public static Int32 Trx_PromotionApplySystemAction(PromotionAction PromotionAction,
                                                   DataTable AccountPromotions,
                                                   Boolean InsertMovements,
                                                   out MultiPromos.PromoBalance TotalBalance,
                                                   SqlTransaction Trx)
    {
      CashierSessionInfo _cashier_session_info;
      AccountMovementsTable _account_movements;
      CashierMovementsTable _cashier_movements;
      Int32 _count_promotions_updated;
      MultiPromos.PromoBalance _promo_balance;

      TotalBalance = MultiPromos.PromoBalance.Zero;
      _count_promotions_updated = 0;

      try
      {
        _account_movements = null;
        _cashier_movements = null;

        if (InsertMovements)
        {
          _cashier_session_info = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);

          if (_cashier_session_info == null)
          {
            // Without a system cashier session no row is processed and 0 is returned.
            return 0;
          }

          _account_movements = new AccountMovementsTable(_cashier_session_info);
          _cashier_movements = new CashierMovementsTable(_cashier_session_info);
        }

        foreach (DataRow _row in AccountPromotions.Rows)
        {
          try
          {
            // Details is always null here, unlike the per-row overload.
            if (!PromotionAction(_row, _account_movements, _cashier_movements, null, out _promo_balance, Trx))
            {
              continue;
            }

            TotalBalance += _promo_balance;

            _count_promotions_updated++;
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);
          }
        }

        // A failed save returns 0 even though the row actions already ran in Trx. The caller is
        // expected to treat 0 as grounds for rolling back Trx.
        if (InsertMovements)
        {
          if (!_account_movements.Save(Trx))
          {
            return 0;
          }

          if (!_cashier_movements.Save(Trx))
          {
            return 0;
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _count_promotions_updated;
    }

    /// <summary>
    /// Records refund and recharge promotion costs for the account. Any refund above the initial
    /// promotional RE balance is then booked as redeemable cost on one NR1 or NR2 promotion. For
    /// example, an initial balance of 100 with a refund of 130 adds 30, while a refund of 80 adds
    /// nothing. Returns false on a missing account, a failed step or an exception.
    /// </summary>
    public static Boolean Trx_SetRedeemableCostOfPromotionNRE(Int64 AccountId, DataTable AccountPromotions, Decimal BalanceRERefund, Decimal BalanceREAfterRefund, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Decimal _player_initial_promo_balance;
      Decimal _redeemable_to_add;
      DataRow[] _rows;
      Int64 _last_unique_id;
      List<Int32> _credit_types;

      try
      {
        ////////////////////////////////////////////////////////////////////////////////////////
        // Check Refund RE

        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   AC_PROMO_INI_RE_BALANCE ");
        _sb.AppendLine("   FROM   ACCOUNTS ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID = @pAccountId");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          using (SqlDataReader _reader = _sql_command.ExecuteReader())
          {
            // No ACCOUNTS row for AccountId is a failure.
            if (!_reader.Read())
            {
              return false;
            }

            if (_reader.IsDBNull(0))
            {
              // Is not for promotion with _initial_balance or In the middle of promotion set off and withotu final balance (nothing to do)
              return true;
            }

            // The reader is closed by its using block before the following commands run on the
            // same connection.
            _player_initial_promo_balance = _reader.GetDecimal(0);
          }
        }


        // As refund was only done for cashout, allways refund to gain (refund) 
        if (!WELVOLIA.CommonA.MultiPromos.Trx_AccountPromotionCost(AccountId, ACCOUNTS_PROMO_COST.REFUND, BalanceRERefund, Trx))
        {
          return false;
        }

        if (!WELVOLIA.CommonA.MultiPromos.Trx_AccountPromotionCost(AccountId, ACCOUNTS_PROMO_COST.RECHARGE, BalanceREAfterRefund, Trx))
        {
          return false;
        }

        // Only the excess of the refund over the initial promotional balance counts as redeemable;
        // the result is never negative.
        if (BalanceRERefund > _player_initial_promo_balance)
        {
          _redeemable_to_add = BalanceRERefund - _player_initial_promo_balance;
        }
        else
        {
          _redeemable_to_add = 0;
        }

        if (_redeemable_to_add <= 0)
        {
          // Nothind to do
          return true;
        }


        ////////////////////////////////////////////////////////////////////////////////////////
        // Search Last Promotion on AccountPromotion

        //Favor Last activated PromoNRE
        _credit_types = new List<Int32>();
        // The order of this list is the priority: any played NR1 row wins over NR2 rows, whatever
        // their activation times. Only within one credit type does the latest activation win.
        _credit_types.Add((Int32)WELVOLIA.Common.ACCOUNT_PROMO_CREDIT_TYPE.NR1);
        _credit_types.Add((Int32)WELVOLIA.Common.ACCOUNT_PROMO_CREDIT_TYPE.NR2);


        _last_unique_id = 0;
        if (AccountPromotions.Rows.Count > 0)
        {
          foreach(Int32 _credit in _credit_types)
          {
            // DataTable.Select needs ACP_CREDIT_TYPE, ACP_PLAYED, ACP_ACTIVATION and ACP_UNIQUE_ID
            // in AccountPromotions. A missing column throws, which is caught below and returns
            // false.
            _rows = AccountPromotions.Select("ACP_CREDIT_TYPE = " + _credit   // Filter
                                           + " AND ACP_PLAYED > 0 "                         // Not unsed
                                          , "ACP_ACTIVATION DESC" );           // Activation time descending

            if (_rows.Length >= 1)
            {
              _last_unique_id = (Int64)_rows[0]["ACP_UNIQUE_ID"];
              break;
            }
          }
        }

        // Zero means no candidate was found in memory. The database is then searched for the
        // latest activated and played NR1 or NR2 promotion already redeemed, expired or cancelled.
        if (_last_unique_id == 0)
        {
          _sb.Length = 0;
          _sb.AppendLine(" SELECT   TOP 1 ACP_UNIQUE_ID ");
          _sb.AppendLine("   FROM   ACCOUNT_PROMOTIONS WITH (INDEX(IX_acp_account_status)) ");
          _sb.AppendLine("  WHERE   ACP_ACCOUNT_ID   = @pAccountId ");
          _sb.AppendLine("    AND   ACP_STATUS      IN ( @pStatusRedeemed, @pStatusExpired, @pStatusCancelled, @pStatusCancelledByPlayer)");
          _sb.AppendLine("    AND   ACP_CREDIT_TYPE IN (@pNR1, @pNR2)");
          _sb.AppendLine("    AND   ACP_ACTIVATION  IS NOT NULL ");
          _sb.AppendLine("    AND   ACP_PLAYED      > 0 ");
          _sb.AppendLine("  ORDER   BY ACP_ACTIVATION DESC ");

          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _sql_command.Parameters.Add("@pNR1", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR1;
            _sql_command.Parameters.Add("@pNR2", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR2;
            _sql_command.Parameters.Add("@pStatusExpired", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.EXPIRED;
            _sql_command.Parameters.Add("@pStatusCancelled", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED;
            _sql_command.Parameters.Add("@pStatusCancelledByPlayer", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED_BY_PLAYER;
            _sql_command.Parameters.Add("@pStatusRedeemed", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.REDEEMED;

            using (SqlDataReader _reader = _sql_command.ExecuteReader())
            {
              // Having no such promotion is not an error: the costs are recorded and no redeemable
              // cost is assigned.
              if (!_reader.Read())
              {
                // Not found any promotion Redeemabled
                return true;
              }

              _last_unique_id = _reader.GetInt64(0);
            }
          }
        }

        _sb.Length = 0;
        _sb.AppendLine(" UPDATE   ACCOUNT_PROMOTIONS ");
        // ISNULL lets the first addition start from zero instead of producing NULL.
        _sb.AppendLine("    SET   ACP_REDEEMABLE_COST     = ISNULL(ACP_REDEEMABLE_COST, 0) + @pRedeembleCost ");
        _sb.AppendLine("  WHERE   ACP_UNIQUE_ID           = @pUniqueId ");
        _sb.AppendLine("    AND   ACP_ACCOUNT_ID          = @pAccountId ");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = _last_unique_id;
          _sql_command.Parameters.Add("@pRedeembleCost", SqlDbType.Money).Value = _redeemable_to_add;
          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          // True only when the promotion row exists for this account and was updated.
          return _sql_command.ExecuteNonQuery() > 0;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Reads promotions in the given status, excluding gift requests, for one promotion or for all
    /// promotions when PromoId is zero or negative. Column order matters: ChangeStatusPromotions
    /// reads unique id, account id and balance by positions 0, 2 and 5.
    /// </summary>
    public static DataTable GetAccountPromotionsByStatus(Int64 PromoId, ACCOUNT_PROMO_STATUS Status)
    {
      StringBuilder _sql_sb;
      DataTable _account_promotions = new DataTable();

      try
      {
        _sql_sb = new StringBuilder();

        _sql_sb.AppendLine("      SELECT   ACP_UNIQUE_ID                                           ");
        _sql_sb.AppendLine("             , ACP_OPERATION_ID                                        ");
        _sql_sb.AppendLine("             , ACP_ACCOUNT_ID                                          ");
        _sql_sb.AppendLine("             , ACP_PROMO_ID                                            ");
        _sql_sb.AppendLine("             , ACP_CREDIT_TYPE                                         ");
        _sql_sb.AppendLine("             , ACP_BALANCE                                             ");
        _sql_sb.AppendLine("             , ACP_ACCOUNT_LEVEL                                       ");
        _sql_sb.AppendLine("             , ACP_PROMO_TYPE                                          ");
        _sql_sb.AppendLine("             , ACP_PROMO_NAME                                          ");
        _sql_sb.AppendLine("             , ACP_PROMO_DATE                                          ");
        _sql_sb.AppendLine("             , ACP_EXPIRATION                                          ");
        _sql_sb.AppendLine("             , ACP_WITHHOLD                                            ");
        _sql_sb.AppendLine("             , ACP_WONLOCK                                             ");
        _sql_sb.AppendLine("             , ACP_STATUS                                              ");
        _sql_sb.AppendLine("        FROM   ACCOUNT_PROMOTIONS WITH (INDEX(IX_acp_status_promo_id)) ");
        _sql_sb.AppendLine("       WHERE   ACP_STATUS = @pStatus                                   ");
        _sql_sb.AppendLine("          AND  ACP_CREDIT_TYPE <> @pCreditTypeGift                     ");

        if (PromoId > 0)
        {
          _sql_sb.AppendLine("    AND   ACP_PROMO_ID = @pPromoId");
        }

        // To put together in the same gui all promotions for the same account, even when the status change
        _sql_sb.AppendLine("  ORDER   BY  ACP_ACCOUNT_ID, ACP_PROMO_ID ");

        // The DB_TRX is used only to read and is never committed.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(_sql_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_command.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status;
            _sql_command.Parameters.Add("@pCreditTypeGift", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.GIFT_REQUEST;

            if (PromoId > 0)
            {
              _sql_command.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = PromoId;
            }

            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_command))
            {
              _sql_da.Fill(_account_promotions);

              return _account_promotions;
            }
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _account_promotions;
    }

    /// <summary>
    /// Activates every AWARDED promotion of PromoId, one DB_TRX per row, through the
    /// Trx_ActivatePromotion overload that matches PromotionAction. Returns true only when every
    /// row was activated. An empty set compares 0 with 0 and also gives true.
    /// </summary>
    public static Boolean ActivateAwardedPromotion(Int64 PromoId)
    {
      DataTable _account_promotions = GetAccountPromotionsByStatus(PromoId, ACCOUNT_PROMO_STATUS.AWARDED);
      MultiPromos.PromoBalance _unused;
      DataTable _account_promotions_updated;

      return Trx_PromotionApplySystemAction(Trx_ActivatePromotion,
                                            _account_promotions,
                                            null,
                                            out _unused,
                                            out _account_promotions_updated) == _account_promotions.Rows.Count;
    }

    /// <summary>
    /// Cancels each row in its own DB_TRX through Trx_CancelPromotion, appending Details, and
    /// returns how many were cancelled; successful rows are copied to AccountPromotionsUpdated.
    /// </summary>
    public static Int32 AccountsPromotionCancelation(String Details, DataTable AccountPromotions, out DataTable AccountPromotionsUpdated)
    {
      MultiPromos.PromoBalance _unused;

      return Trx_PromotionApplySystemAction(Trx_CancelPromotion, AccountPromotions, Details, out _unused, out AccountPromotionsUpdated);
    }

    /// <summary>
    /// Moves each promotion row to NewStatus in its own DB_TRX. The update applies only if the row
    /// is still in the status it had when read, so a concurrent change makes the row be skipped
    /// with a warning. Committed rows get their current ACP_BALANCE written into column 5 before
    /// being copied to AccountPromotionsUpdated.
    /// </summary>
    public static Int32 ChangeStatusPromotions(String Details, DataTable AccountPromotions,
                                               ACCOUNT_PROMO_STATUS NewStatus, out DataTable AccountPromotionsUpdated)
    {
      StringBuilder _sb;
      StringBuilder _sb_log;
      Decimal _cancel_balance;
      Int64 _unique_id;
      Int64 _account_id;
      ACCOUNT_PROMO_STATUS _old_status;
      Int32 _count;

      _count = 0;

      AccountPromotionsUpdated = CreateAccountPromotionTable();

      try
      {
        _sb_log = new StringBuilder();

        _sb = new StringBuilder();

        _sb.AppendLine(" UPDATE   ACCOUNT_PROMOTIONS");
        _sb.AppendLine("    SET   ACP_STATUS    = @pNewStatus");
        // Details is appended after a space to any existing text; a NULL ACP_DETAILS starts as an
        // empty string.
        _sb.AppendLine("        , ACP_DETAILS   = (CASE WHEN ACP_DETAILS IS NULL THEN '' ELSE ACP_DETAILS + ' ' END) + @pDetails ");
        _sb.AppendLine("   FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions)) ");
        _sb.AppendLine("  WHERE   ACP_UNIQUE_ID = @pUniqueId ");
        _sb.AppendLine("    AND   ACP_STATUS    = @pOldStatus");

        _sb.AppendLine(" SELECT ACP_BALANCE  ");
        _sb.AppendLine("   FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions)) ");
        // @@ROWCOUNT here holds the row count of the preceding UPDATE. The SELECT therefore
        // returns the balance only when the status actually changed, and the reader's first Read
        // tells whether it did.
        _sb.AppendLine(" WHERE   @@ROWCOUNT > 0");
        _sb.AppendLine("          AND ACP_UNIQUE_ID        = @pUniqueId ");
        
        foreach (DataRow _row in AccountPromotions.Rows)
        {
          try
          {
            // Positions 0 and 2 are the unique id and account id in the column order produced by
            // GetAccountPromotionsByStatus.
            _account_id = (Int64)_row[2];
            _unique_id = (Int64)_row[0];
            _old_status = (ACCOUNT_PROMO_STATUS)_row[SQL_COLUMN_ACP_STATUS];

            using (DB_TRX _db_trx = new DB_TRX())
            {
              using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
              {
                _sql_command.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = NewStatus;
                _sql_command.Parameters.Add("@pOldStatus", SqlDbType.Int).Value = _old_status;
                _sql_command.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = _unique_id;
                _sql_command.Parameters.Add("@pDetails", SqlDbType.NVarChar, 100).Value = Details;

                using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
                {

                  if (!_sql_reader.Read())
                  {
                    _sb_log.Length = 0;
                    _sb_log.AppendFormat("Promotion not changed status - Detected on ChangeStatusPromotions ");
                    _sb_log.AppendLine();
                    _sb_log.AppendFormat(" - AccountId: {0}, ", _account_id);
                    _sb_log.AppendLine();
                    _sb_log.AppendFormat(" - PromotionUniqueId: {0} ", _unique_id);
                    _sb_log.AppendLine();
                    Log.Warning(_sb_log.ToString());

                    // Continuing disposes the DB_TRX without a commit, so nothing for this row is
                    // persisted.
                    continue;

                  }
                  _cancel_balance = _sql_reader.GetDecimal(0);                   

                }
              }

              // Delete temporal recharge
              if (!WELVOLIA.CommonA.TerminalDraw.TerminalDraw.DB_DeleteTerminalDrawRechargeByUniqueIdAndaccountId(_unique_id, _account_id, _db_trx.SqlTransaction))
              {
                continue;
              }

              _db_trx.Commit();

              _row[5] = _cancel_balance;

              AccountPromotionsUpdated.Rows.Add(_row.ItemArray);

              _count++;
            }

          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _count;
    }

    /// <summary>
    /// Expires one promotion row via Trx_PerformActionToPromotion inside Trx; it has the
    /// PromotionAction shape.
    /// </summary>
    public static Boolean Trx_ExpirePromotion(DataRow AccountPromotion, AccountMovementsTable AccountMovementsTable, CashierMovementsTable CashierMovementsTable,
                                              String Details, out MultiPromos.PromoBalance PromoBalance, SqlTransaction Trx)
    {
      return Trx_PerformActionToPromotion(ActionToPerform.EXPIRE, AccountPromotion, AccountMovementsTable, CashierMovementsTable, Details, out PromoBalance, Trx);
    }

    /// <summary>
    /// Cancels one promotion row inside Trx. In TITO or Mico3 mode, a row whose status was
    /// CANCELLED_BY_PLAYER also has its linked ticket undone by CurrentUserUpdatingPromotion.
    /// </summary>
    public static Boolean Trx_CancelPromotion(DataRow AccountPromotion, AccountMovementsTable AccountMovementsTable, CashierMovementsTable CashierMovementsTable,
                                              String Details, out MultiPromos.PromoBalance PromoBalance, SqlTransaction Trx)
    {
      ACCOUNT_PROMO_STATUS _promo_status;

      // The status is captured before the cancel action runs. A row without an ACP_STATUS column,
      // or with a null value, keeps the enum default and so never triggers ticket cancellation.
      _promo_status = default(ACCOUNT_PROMO_STATUS);
      if (AccountPromotion.Table.Columns.Contains("ACP_STATUS"))
      {
        if (!AccountPromotion.IsNull("ACP_STATUS"))
        {
          _promo_status = (ACCOUNT_PROMO_STATUS)AccountPromotion["ACP_STATUS"];
        }
      }

      if (!Trx_PerformActionToPromotion(ActionToPerform.CANCEL, AccountPromotion, AccountMovementsTable, CashierMovementsTable, Details, out PromoBalance, Trx))
      {
        return false;
      }

      if (TITO.Utils.IsTitoMode() || TITO.Utils.IsMico3())
      {
        // If the promotion was cancelled by the player, the associated ticket is cancelled too.
        if (_promo_status == ACCOUNT_PROMO_STATUS.CANCELLED_BY_PLAYER)
        {
          // Failure here returns false after the promotion was already cancelled in Trx. This also
          // happens when no single ticket matches, and the caller's transaction handling decides
          // the outcome.
          if (!CancelTicketTito((Int64)AccountPromotion["ACP_UNIQUE_ID"], (DateTime)AccountPromotion["ACP_CREATED"],
                                CurrentUserUpdatingPromotion, Trx))
          {
            return false;
          }
        }
      }
 
      return true;
    }

    /// <summary>
    /// Undoes one promotion through the Trx_PerformActionToPromotion overload that takes
    /// OperationId.
    /// </summary>
    public static Boolean Trx_UndoPromotion(DataRow AccountPromotion, AccountMovementsTable AccountMovementsTable, CashierMovementsTable CashierMovementsTable,
                                              String Details, Int64 OperationId, out MultiPromos.PromoBalance PromoBalance, SqlTransaction Trx)
    {
      return Trx_PerformActionToPromotion(ActionToPerform.UNDO, AccountPromotion, AccountMovementsTable, CashierMovementsTable, Details, OperationId, out PromoBalance, Trx);
    }

    /// <summary>
    /// Cancels one promotion as requested by the player; it has the PromotionAction shape.
    /// </summary>
    public static Boolean Trx_CancelByPlayerPromotion(DataRow AccountPromotion, AccountMovementsTable AccountMovementsTable, CashierMovementsTable CashierMovementsTable,
                                                     String Details, out MultiPromos.PromoBalance PromoBalance, SqlTransaction Trx)
    {
      return Trx_PerformActionToPromotion(ActionToPerform.CANCELBYPLAYER, AccountPromotion, AccountMovementsTable, CashierMovementsTable, Details, out PromoBalance, Trx);
    }

    /// <summary>
    /// Cancels one promotion from the cashier side; it has the PromotionAction shape.
    /// </summary>
    public static Boolean Trx_CancelByCashierPromotion(DataRow AccountPromotion, AccountMovementsTable AccountMovementsTable, CashierMovementsTable CashierMovementsTable,
                                                     String Details, out MultiPromos.PromoBalance PromoBalance, SqlTransaction Trx)
    {
      return Trx_PerformActionToPromotion(ActionToPerform.CANCELBYCASHIER, AccountPromotion, AccountMovementsTable, CashierMovementsTable, Details, out PromoBalance, Trx);
    }

    /// <summary>
    /// Redeems one promotion from an external source, tagging the action with OperationId.
    /// Trx_ActivatePromotionsOnAccount passes the activation draw id here.
    /// </summary>
    public static Boolean Trx_RedeemFromExternalSourcePromotion(DataRow AccountPromotion, AccountMovementsTable AccountMovementsTable, CashierMovementsTable CashierMovementsTable,
                                                       String Details, Int64 OperationId, out MultiPromos.PromoBalance PromoBalance, SqlTransaction Trx)
    {
      return Trx_PerformActionToPromotion(ActionToPerform.REDEEM_FROM_EXTERNAL_SOURCE, AccountPromotion, AccountMovementsTable, CashierMovementsTable, Details, OperationId, out PromoBalance, Trx);
    }

    /// <summary>
    /// Renders a promotion balance as "&lt;amount&gt; &lt;suffix&gt;", with the suffix and the
    /// amount formatter chosen by credit type. A credit type not handled here returns an empty
    /// string.
    /// </summary>
    public static String GetFormatBalance(Decimal Balance, ACCOUNT_PROMO_CREDIT_TYPE CreditType)
    {
      String _format;
      String _sufix;
      String _normal_string;

      switch (CreditType)
      {
        case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
        case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
        case ACCOUNT_PROMO_CREDIT_TYPE.NR3:
          _sufix = "NR";
          _normal_string = ((Currency)Balance).ToString();
          break;

        case ACCOUNT_PROMO_CREDIT_TYPE.UNR1:
        case ACCOUNT_PROMO_CREDIT_TYPE.UNR2:
          _sufix = "UNR";
          // The UNR types use Currency.ToString(false), while the other currency types use the
          // parameterless ToString.
          _normal_string = ((Currency)Balance).ToString(false);
          break;

        case ACCOUNT_PROMO_CREDIT_TYPE.RE:
          _sufix = "RE";
          _normal_string = ((Currency)Balance).ToString();
          break;

        // UNR3 is labelled "URE", not "UNR" like the other UNR types.
        case ACCOUNT_PROMO_CREDIT_TYPE.UNR3:
          _sufix = "URE";
          _normal_string = ((Currency)Balance).ToString();
          break;

        case ACCOUNT_PROMO_CREDIT_TYPE.POINT:
          _sufix = "PT";
          // Points are formatted as Points, not Currency.
          _normal_string = ((Points)Balance).ToString();
          break;

        default:
          return "";
      }

      _format = string.Format("{0} {1}", _normal_string, _sufix);

      return _format;

    } // GetFormatBalance
    #endregion
  }
}
