/*
 * Activates one account promotion inside a caller-supplied SqlTransaction and records what it
 * credited. Trx_ActivatePromotion snapshots the account's balances, then gets the promotion's
 * amount, credit type, status, type and title. For promo pit rows it reads them from the given
 * DataRow; for all other rows it runs a query. It then maps the credit type to a balance bucket
 * and movement types, credits the account, books promotion cost and movements, and lets the
 * prize-tax helpers add their own movements. AwardAndSpendFlags runs last and uses the flag saying
 * whether balance was really added. The short Trx_PerformActionToPromotion overload forwards to a
 * longer overload.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.Junkets;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion : Promotion.TYPE_PROMOTION_DATA
  {

    /// <summary>
    /// Returns true both when a credit is fully applied and when nothing needs doing: a zero
    /// amount, or an EXPIRED status. It returns false on any failed step and logs a warning or the
    /// exception. This method itself never commits or rolls back SqlTrx, so every write it made
    /// before a false return stays pending for the caller. OperationId and PromoBalance are set as
    /// values are read, so they can hold partial data after a failure.
    /// </summary>
    private static Boolean Trx_ActivatePromotion(DataRow AccountPromotion,
                                                 AccountMovementsTable AccountMovements,
                                                 CashierMovementsTable CashierMovements,
                                                 Boolean AddPromotionToAccountBalance,
                                                 String Details,
                                                 out MultiPromos.PromoBalance PromoBalance,
                                                 out Int64 OperationId,
                                                 SqlTransaction SqlTrx,
                                                 Bralavia.Constants.Legacy.ENUM_DRAW_CONFIGURATION CashDeskDraw = 0,
                                                 Boolean IsPendingTerminalDraw = false,
                                                 Boolean IsTITOUploadCredits = false,
                                                 Boolean RedeemAndTransfer = false)
    {
      Decimal _account_promotion_balance;
      Int64 _account_id;
      Int64 _promotion_id;
      Int64 _unique_id;
      ACCOUNT_PROMO_CREDIT_TYPE _credit_type;
      MovementType _movement_type;
      CASHIER_MOVEMENT _cashier_type;
      ACCOUNT_PROMO_STATUS _status;
      MultiPromos.AccountBalance _account_balance;
      Decimal _account_balance_before;
      Decimal _account_balance_after;
      Decimal _account_points_before;
      Decimal _account_points_after;
      Decimal _account_fun_credits_before;
      Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE _promo_type;
      String _title;
      Int64 _ini_rowGuid_for_account_balance;
      Boolean _add_balance_to_account;
      Bralavia.Constants.Legacy.Promotions.PrizeType _prize_type;
      Decimal _prize_gross;
      Decimal _prize_tax1_pct;
      Decimal _prize_tax2_pct;
      Decimal _prize_tax1_amount;
      MultiPromos.AccountBalance _account_balance_to_update;
      PromoGame _promo_game;

      _add_balance_to_account = true;

      WELVOLIA.CommonA.Misc.SiteIdentifier();

      PromoBalance = MultiPromos.PromoBalance.Zero;
      _prize_type = 0;
      _prize_gross = 0;
      _prize_tax1_pct = 0;
      _prize_tax2_pct = 0;
      _prize_tax1_amount = 0;
      _unique_id = 0;
      _promo_type = 0;
      _title = "";
      _account_promotion_balance = 0;
      OperationId = 0;
      _status = 0;
      _credit_type = 0;

      try
      {
        // Starts as a default PromoGame so IsPromoGame can be tested later even when the row has
        // no promo game.
        _promo_game = new PromoGame();

        _account_id = (Int64)AccountPromotion[2];

        _unique_id = (Int64)AccountPromotion[0];

        // Only when the row holds a promo game promotion is the PromoGame built from the row's
        // promo game id column.
        if (ContainsPromoGamePromotion(AccountPromotion))
        {
          _promo_game = new PromoGame((Int64)AccountPromotion[SQL_COLUMN_ACP_PROMOGAME_ID]);
        }

        // Account balance 
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(_account_id, MultiPromos.AccountBalance.Zero, out _account_balance, out _account_points_before, out _ini_rowGuid_for_account_balance, out _account_fun_credits_before, SqlTrx))
        {
          return false;
        }

        Boolean isFromPromoPit = false;

        // isFromPromoPit is true only when the ACP_PROMO_TYPE column exists, is not null and
        // equals PROMOPIT. Rows without that column take the query path.
        if (AccountPromotion.Table.Columns.Contains("ACP_PROMO_TYPE") && !AccountPromotion.IsNull("ACP_PROMO_TYPE"))
        {
          isFromPromoPit = (Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE)AccountPromotion["ACP_PROMO_TYPE"] == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PROMOPIT;
        }
        IActivePromotionQuery query;
        if (isFromPromoPit)
        {
          // Promo pit rows are read by column position: 5 amount, 4 credit type, 3 promotion id, 1
          // operation id, 7 type, 8 title. A negative amount is clamped to 0; for example, -10
          // becomes 0.
          _account_promotion_balance = (Decimal)AccountPromotion[5];
          _account_promotion_balance = Math.Max(0, _account_promotion_balance);
          _credit_type = (ACCOUNT_PROMO_CREDIT_TYPE)AccountPromotion[4];
          _promotion_id = (Int64)AccountPromotion[3];
          OperationId = (Int64)AccountPromotion[1];
          _status = (ACCOUNT_PROMO_STATUS)AccountPromotion[SQL_COLUMN_ACP_STATUS];
          _promo_type = (Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE)AccountPromotion[7];

          if (WELVOLIA.CommonA.Misc.IsVoucherModeTV() && (Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE)AccountPromotion[7] == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.NORMAL)
          {
            _title = Resource.String("STR_PROMOTION_RAFFLE_RESULT");
          }
          else
          {
            _title = (String)AccountPromotion[8];
          }
        }
        else
        {
          // Get promotion details
          try
          {
            // PRE_ASIGNADA and DEVOLUCION_CASHDESK_DRAW use the preassigned query. Every other
            // type uses ActivePromotionQuery, and so does a row whose type column is missing or
            // null, because it is treated as NORMAL.
            switch (AccountPromotion.Table.Columns.Contains("ACP_PROMO_TYPE") && !AccountPromotion.IsNull("ACP_PROMO_TYPE")
                      ? (Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE)AccountPromotion[7]
                      : Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.NORMAL)
            {
              case Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PRE_ASIGNADA:
              case Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.DEVOLUCION_CASHDESK_DRAW:
                query = new ActivePreasignedPromotionQuery();
                break;
              default:
                query = new ActivePromotionQuery();
                break;
            }

            // The command runs on the transaction's own connection and transaction, so it sees
            // rows already written in this SqlTrx. The SQL text also depends on
            // IsPendingTerminalDraw and RedeemAndTransfer.
            using (SqlCommand sql_command = new SqlCommand(query.GetQuery(AccountPromotion, IsPendingTerminalDraw, RedeemAndTransfer), SqlTrx.Connection, SqlTrx))
            {
              // The status and credit-type enums are passed as Int32 parameters so the query text
              // can compare against them. Which ones it uses is decided by the query class.
              sql_command.Parameters.Add("@pPromotionTypePacin", SqlDbType.Int).Value = (Int32)Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PACIN;
              sql_command.Parameters.Add("@pStatusNotAwarded", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.NOT_AWARDED;
              sql_command.Parameters.Add("@pStatusAwarded", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.AWARDED;
              sql_command.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.ACTIVE;
              sql_command.Parameters.Add("@pStatusBought", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.BOUGHT;
              sql_command.Parameters.Add("@pStatusExpired", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.EXPIRED;
              sql_command.Parameters.Add("@pStatusRedeemed", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.REDEEMED;
              sql_command.Parameters.Add("@pStatusPreAssigned", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.PRE_ASSIGNED;
              sql_command.Parameters.Add("@pStatusPendingDraw", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.PENDING_DRAW;
              sql_command.Parameters.Add("@pCreditRedeemable", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR;
              sql_command.Parameters.Add("@pCreditPoint", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.POINT;
              sql_command.Parameters.Add("@pCreditGift", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.GIFT_REQUEST;
              sql_command.Parameters.Add("@pCreditFun", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.FUN_CREDIT;
              sql_command.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = _unique_id;

              if (AccountPromotion.Table.Columns.Contains("ACP_PROMO_TYPE") && !AccountPromotion.IsNull("ACP_PROMO_TYPE") &&
                  (Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE)AccountPromotion[7] == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PRE_ASIGNADA)
              {
                // The PRE_ASIGNADA test here and the PROMOBOX/DEVOLUCION_CASHDESK_DRAW test below
                // cannot both hold, so @pExpirationDate is added at most once.
                sql_command.Parameters.Add("@pExpirationDate", SqlDbType.DateTime).Value = AccountPromotion[SQL_COLUMN_ACP_EXPIRATION];
              }

              if (AccountPromotion.Table.Columns.Contains("ACP_PROMO_TYPE") && !AccountPromotion.IsNull("ACP_PROMO_TYPE"))
              {
                if ((Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE)AccountPromotion[7] == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PROMOBOX ||
                    (Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE)AccountPromotion[7] == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.DEVOLUCION_CASHDESK_DRAW)
                {
                  sql_command.Parameters.Add("@pExpirationDate", SqlDbType.DateTime).Value = AccountPromotion[SQL_COLUMN_ACP_EXPIRATION];
                  // Only PROMOBOX and DEVOLUCION_CASHDESK_DRAW queries also get the current site
                  // identifier as @pSiteRedeemed.
                  sql_command.Parameters.Add("@pSiteRedeemed", SqlDbType.Int).Value = WELVOLIA.CommonA.Misc.SiteIdentifier();
                }
              }

              using (SqlDataReader _reader = sql_command.ExecuteReader())
              {
                // If no row comes back, the promotion for this unique id does not pass the query's
                // filters. That case is logged and reported as false, not as "nothing to do".
                if (!_reader.Read())
                {
                  Log.Warning("Trx_ActivatePromotion: Promotion not found.  UniqueId: "
                            + _unique_id + ", AccountId: "
                            + _account_id);

                  return false;
                }

                // Reader column order: 0 amount, 1 credit type, 2 promotion id, 3 operation id, 4
                // status, 5 type, 6 title, 7 prize type, then the prize amounts. As on the promo
                // pit path, a negative amount is clamped to 0.
                _account_promotion_balance = _reader.GetDecimal(0);
                _account_promotion_balance = Math.Max(0, _account_promotion_balance);
                _credit_type = (ACCOUNT_PROMO_CREDIT_TYPE)_reader.GetInt32(1);
                _promotion_id = _reader.GetInt64(2);
                OperationId = _reader.GetInt64(3);
                _status = (ACCOUNT_PROMO_STATUS)_reader.GetInt32(4);
                _promo_type = (Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE)_reader.GetInt32(5);
                // In TV voucher mode a NORMAL promotion gets the localized raffle-result text as
                // its title instead of the stored one.
                if (WELVOLIA.CommonA.Misc.IsVoucherModeTV() && _promo_type == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.NORMAL)
                {
                  _title = Resource.String("STR_PROMOTION_RAFFLE_RESULT");
                }
                else
                {
                  _title = _reader.GetString(6);
                }

                //PRIZE TAXES
                _prize_type = (Bralavia.Constants.Legacy.Promotions.PrizeType)_reader.GetInt32(7);

                // The gross amount and tax values are read only for a non-zero prize type.
                // Otherwise they keep the zeros set at the start, which the tax helpers below
                // never see, because they run only for non-Null prize types.
                if (_prize_type != 0)
                {
                  _prize_gross = _reader.GetDecimal(8);
                  _prize_tax1_pct = _reader.GetDecimal(9);
                  _prize_tax2_pct = _reader.GetDecimal(SQL_COLUMN_ACP_EXPIRATION);
                  _prize_tax1_amount = _reader.GetDecimal(SQL_COLUMN_ACP_WITHHOLD);
                }

              } // using reader
            }   // using sql_command
          }
          catch (SqlException _sql_ex)
          {
            Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message
                           + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");

            return false;
          }
        }

        // Check if promotion already is awarded
        if (_status != ACCOUNT_PROMO_STATUS.AWARDED || _credit_type != ACCOUNT_PROMO_CREDIT_TYPE.GIFT_REQUEST)
        {
          if (_account_promotion_balance == 0)
          {
            return true; // nothing to do :)
          }
        }

        // The before value defaults to the total money balance. FUN_CREDIT and POINT replace it
        // below with their own counters, so each movement compares values of the same unit.
        _account_balance_before = _account_balance.TotalBalance;

        // Maps the credit type to the bucket it credits, the account movement type and the cashier
        // movement type. NRC and RE fill PromoNotRedeemable. NR and REINKIND fill PromoRedeemable.
        // GIFT_REQUEST credits no balance. Any other type is logged and rejected.
        switch (_credit_type)
        {
          case ACCOUNT_PROMO_CREDIT_TYPE.NRC:
          case ACCOUNT_PROMO_CREDIT_TYPE.RE:
            PromoBalance.Balance.PromoNotRedeemable = _account_promotion_balance;
            _movement_type = MovementType.Promotion;
            _cashier_type = CASHIER_MOVEMENT.PROMOTION;
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.NR:
            PromoBalance.Balance.PromoRedeemable = _account_promotion_balance;
            // Redeemable credit coming from a promo pit is booked as an Award movement instead of
            // PromotionRedeemable.
            _movement_type = _promo_type == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PROMOPIT ? MovementType.Award : MovementType.PromotionRedeemable;
            _cashier_type = CASHIER_MOVEMENT.PROMOTION_REDEEMABLE;
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.REINKIND:
            PromoBalance.Balance.PromoRedeemable = _account_promotion_balance;
            _movement_type = MovementType.PromotionRedeemable;
            // Gross prizes give PRIZE_IN_KIND_GROSS. Any other prize type, Null included, gives
            // PRIZE_IN_KIND_NET.
            _cashier_type = _prize_type == Bralavia.Constants.Legacy.Promotions.PrizeType.Gross ? CASHIER_MOVEMENT.PRIZE_IN_KIND_GROSS : CASHIER_MOVEMENT.PRIZE_IN_KIND_NET;
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.GIFT_REQUEST:
            _movement_type = MovementType.GiftRequest;
            _cashier_type = CASHIER_MOVEMENT.GIFT_REQUEST;
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.FUN_CREDIT:
            PromoBalance.FunCredits = _account_promotion_balance;
            _movement_type = MovementType.FunCreditPromo;
            _cashier_type = CASHIER_MOVEMENT.FUN_PROMO;
            _account_balance_before = _account_fun_credits_before;
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.POINT:
            PromoBalance.Points = _account_promotion_balance;
            _movement_type = MovementType.PointsAwardPromotion;        // Sums the total points
            _cashier_type = CASHIER_MOVEMENT.POINTS_GIFT_SERVICES;
            _account_balance_before = _account_points_before;
            break;

          default:
            Log.Warning("Trx_ActivatePromotion: Credit type unknown: "
              + _credit_type + ", UniqueId: "
              + _unique_id + " OperationId: "
              + OperationId + ", AccountId: "
              + _account_id + ", PromotionId: "
              + _promotion_id + ", AccountPromotionBalance: "
              + _account_promotion_balance);

            return false;
        }

        // EXPIRED promotions return true without updating the account. PromoBalance has already
        // been filled by the switch above, though.
        if (_status == ACCOUNT_PROMO_STATUS.EXPIRED)
        {
          return true;
        }

        // When terminal draw is enabled, a promo game may adjust the balance by reference. That
        // happens before it is chosen as the update amount and before the redeemable cost below
        // reads it.
        if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled() && _promo_game.IsPromoGame)
        {
          _promo_game.RecalculateAccountBalance(ref PromoBalance.Balance);
        }

        _account_balance_to_update = PromoBalance.Balance;

        // PromoRedeemable are transfers balance direct
        if (WELVOLIA.CommonA.Misc.IsPromoGamesEnabled() && !AddPromotionToAccountBalance && _promo_game.IsPromoGame ||
            IsTITOUploadCredits && !AddPromotionToAccountBalance)
        {
          _account_balance_to_update = MultiPromos.AccountBalance.Zero;
          // Setting this to false later makes AwardAndSpendFlags skip reading the promotion and
          // awarding its flags.
          _add_balance_to_account = false;
        }
        // Update Account balance 
        MultiPromos.AccountBalance _new_account_balance;
        // Applies the money delta and PromoBalance.Points, which is non-zero only for POINT, and
        // returns the new balances used as the after values.
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(_account_id, _account_balance_to_update, PromoBalance.Points, out _new_account_balance, out _account_points_after, SqlTrx))
        {
          return false;
        }
        switch (_credit_type)
        {
          case ACCOUNT_PROMO_CREDIT_TYPE.NRC:
          case ACCOUNT_PROMO_CREDIT_TYPE.RE:
            // The NRC/RE cost is booked only if the account held no non-redeemable credit in the
            // first snapshot. It uses that snapshot's redeemable total. For example, with 0
            // non-redeemable and 100 redeemable before, the cost call receives 100.
            if (_account_balance.TotalNotRedeemable == 0)
            {
              if (!WELVOLIA.CommonA.MultiPromos.Trx_AccountPromotionCost(_account_id, ACCOUNTS_PROMO_COST.PROMOCIONALES_NO_REDIMIBLES_AL_RECARGAR_SALDO_REAL, _account_balance.TotalRedeemable, SqlTrx))
              {
                return false;
              }
            }
            _account_balance_after = _new_account_balance.TotalBalance;
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.NR:
          case ACCOUNT_PROMO_CREDIT_TYPE.REINKIND:
            // For NR and REINKIND the cost is the redeemable amount that was credited, after any
            // promo game recalculation.
            if (!WELVOLIA.CommonA.MultiPromos.Trx_AccountPromotionCost(_account_id, ACCOUNTS_PROMO_COST.PROMOCIONALES_REDIMIBLES, PromoBalance.Balance.PromoRedeemable, SqlTrx))
            {
              return false;
            }
            _account_balance_after = _new_account_balance.TotalBalance;
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.GIFT_REQUEST:
            _account_balance_after = 0;
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.POINT:
            _account_balance_after = _account_points_after;
            break;
          case ACCOUNT_PROMO_CREDIT_TYPE.FUN_CREDIT:
            // The fun credit after value is computed rather than read back. For example, 20 before
            // plus a 5 promotion gives 25.
            _account_balance_after = _account_balance_before + _account_promotion_balance;
            break;
          default:
            return false;
        }

        // Promo game promotions, whether detected from the row or by type, get no account or
        // cashier movements here.
        if (!_promo_game.IsPromoGame && _promo_type != Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PROMOGAME)
        {
          // Add Account movement
          if (AccountMovements != null)
          {
            // The movement records before, nothing subtracted, the promotion amount added, and the
            // after value chosen above.
            AccountMovements.Add(OperationId, _account_id, _movement_type, _account_balance_before, 0, _account_promotion_balance, _account_balance_after, _title);
          }

          // Add Cashier movements 
          if (CashierMovements != null && _prize_type == Bralavia.Constants.Legacy.Promotions.PrizeType.Null)
          {
            CashierMovements.Add(OperationId, _cashier_type, _account_promotion_balance, _account_id, "", _title);
          }
        }

        // Game coupon prizes go through GenerateMovementsReInKind; every other promotion type with
        // a prize goes through GenerateMovementsUNR. Both paths accept only Gross or Net. Any
        // other non-Null prize type is logged and returns false.
        if (_promo_type == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PROMOGAMECOUPON)
        {
          // Create Cashier movements for promotion GAME COUPONS
          if (_prize_type != Bralavia.Constants.Legacy.Promotions.PrizeType.Null)
          {
            switch (_prize_type)
            {
              case Bralavia.Constants.Legacy.Promotions.PrizeType.Gross:
              case Bralavia.Constants.Legacy.Promotions.PrizeType.Net:
              {
                if (!CashDeskDrawBusinessLogic.GenerateMovementsReInKind(OperationId, _account_id, _prize_type, _prize_gross, _prize_tax1_pct, _prize_tax2_pct, _prize_tax1_amount,
                                                                         AccountMovements, CashierMovements, SqlTrx))
                {
                  Log.Warning("GenerateMovementsReInKind failed. Credit type: " + _credit_type + ", UniqueId: "
                              + _unique_id + " OperationId: "
                              + OperationId + ", AccountId: "
                              + _account_id + ", PromotionId: "
                              + _promotion_id + ", AccountPromotionBalance: "
                              + _account_promotion_balance);

                  return false;
                }
                break;

              }
              default:

                Log.Warning("Unknown PrizeType: " + _prize_type + ". Credit type: " + _credit_type + ", UniqueId: "
                              + _unique_id + " OperationId: "
                              + OperationId + ", AccountId: "
                              + _account_id + ", PromotionId: "
                              + _promotion_id + ", AccountPromotionBalance: "
                              + _account_promotion_balance);

                return false;
            }
          }
        }
        else
        {
          // Create Cashier movements for promotion TAXES

          // Check Tax 
          if (_prize_type != Bralavia.Constants.Legacy.Promotions.PrizeType.Null)
          {
            switch (_prize_type)
            {
              case Bralavia.Constants.Legacy.Promotions.PrizeType.Gross:
            case Bralavia.Constants.Legacy.Promotions.PrizeType.Net:

                if (!CashDeskDrawBusinessLogic.GenerateMovementsUNR(OperationId, _account_id, _prize_type, _prize_gross, _prize_tax1_pct, _prize_tax2_pct, _prize_tax1_amount,
                                                                    AccountMovements, CashierMovements, SqlTrx))
                {
                  Log.Warning("GenerateMovementsUNR failed. Credit type: " + _credit_type + ", UniqueId: "
                              + _unique_id + " OperationId: "
                              + OperationId + ", AccountId: "
                              + _account_id + ", PromotionId: "
                              + _promotion_id + ", AccountPromotionBalance: "
                              + _account_promotion_balance);

                  return false;
                }
                break;

          default:
                Log.Warning("Unknown PrizeType: " + _prize_type + ". Credit type: " + _credit_type + ", UniqueId: "
                              + _unique_id + " OperationId: "
                              + OperationId + ", AccountId: "
                              + _account_id + ", PromotionId: "
                              + _promotion_id + ", AccountPromotionBalance: "
                              + _account_promotion_balance);

                return false;
            }
          }
        }

        // Flags are handled last, after all balance and movement work. A flag failure still
        // returns false with that earlier work pending in SqlTrx.
        if (!AwardAndSpendFlags(_account_id, _promotion_id, CashierMovements, _add_balance_to_account, SqlTrx))
        {
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    } // Trx_ActivatePromotion

    #region ValidateFlags


    /// <summary>
    /// Awards the promotion's flags to the account only when balance was actually added, then
    /// spends required flags when the promotion asks for it. When add_balance_to_account is false,
    /// the promotion data is never read and stays freshly constructed, so the required-flag step
    /// works from that empty instance. It returns false on the first failed read or spend; earlier
    /// awards or spends stay in the transaction.
    /// </summary>
    private static Boolean AwardAndSpendFlags(long accountId, long promotionId, CashierMovementsTable cashierMovementsDt, bool add_balance_to_account, SqlTransaction sqlTransaction)
    {
      var _promotionData = new Promotion.TYPE_PROMOTION_DATA();
      var _flags_required = new System.Data.DataTable();
      System.Data.DataTable _nopar_promotion_flags;
      DataRow[] _temp_flags_required = null;
      DataTable _active_flags;
      if (add_balance_to_account)
      {
        if (!Promotion.ReadPromotionData(sqlTransaction, promotionId, _promotionData))
        {
          return false;
        }

        //Se asignan flags a cliente solo si se asignan saldos a cliente
        if (_promotionData.flags_awarded != null && _promotionData.flags_awarded.Rows.Count > 0)
        {
          // The awarding user is the cashier session's authorizing user. It is -1 when there is no
          // movements table or no session info.
          Int64 _user_id = cashierMovementsDt != null && cashierMovementsDt.CashierSessionInfo != null
            ? cashierMovementsDt.CashierSessionInfo.AuthorizedByUserId
            : -1;

          Promotion.AddFlagsToAccount(_promotionData.flags_awarded, accountId, promotionId, _user_id, sqlTransaction);
        }
      }

      if (_promotionData.flags_required != null)
      {
        // Only required flags whose PF_FLAG_COUNT_EXCLUDED is null are kept. Clone copies the
        // table's columns but no rows, and ImportRow then adds just the kept rows. If
        // flags_required is null, an empty, column-less table is used.
        _temp_flags_required = _promotionData.flags_required.Rows.Count > 0
          ? _promotionData.flags_required.Select("PF_FLAG_COUNT_EXCLUDED IS NULL")
          : null;

        _flags_required = _promotionData.flags_required.Clone();

        if (_temp_flags_required != null)
        {
          foreach (DataRow _row in _temp_flags_required)
          {
            _flags_required.ImportRow(_row);
          }
        }
      }

      // The account's current active flags are read in the same transaction, so they include any
      // flags awarded just above.
      if (!Promotion.GetActiveFlags(accountId, sqlTransaction, out _active_flags))
      {
        return false;
      }

      // The rows this check returns in _nopar_promotion_flags are the ones spent below when
      // SpentRequiredFlag is set.
      Promotion.CheckRequiredPromotionFlags(_flags_required, _active_flags, _promotionData.FlagRequire, out _nopar_promotion_flags);

      if (_promotionData.SpentRequiredFlag && _nopar_promotion_flags != null)
      {
        foreach (DataRow _flag in _nopar_promotion_flags.Rows)
        {
          var _spend_flag = true;
          //Se elimina el gasto de flags en promoGame AS01-560 - PROMOCION AL INGRESAR
          if (_promotionData.PromoGameId != 0)
          {
            foreach (DataRow _awarded_flags in _promotionData.flags_awarded.Rows)
            {
              if ((Int64)_flag["PF_FLAG_ID"] == (Int64)_awarded_flags["PF_FLAG_ID"])
              {
                _spend_flag = false;
              }
            }
          }

          // Each flag is spent by its PF_FLAG_COUNT. The first failed spend stops the loop and
          // returns false, while earlier spends remain in the transaction.
          if (_spend_flag && !JunketsBusinessLogic.SpendFlags(accountId, (Int64)_flag["PF_FLAG_ID"], (Int32)_flag["PF_FLAG_COUNT"], sqlTransaction))
          {
            return false;
          }
        }
      }

      return true;
    } // AwardAndSpendFlags

    #endregion

    #region ExecutePromotionAction


    /// <summary>
    /// Forwards to the longer overload, passing 0 for the argument that follows Details; all other
    /// arguments pass through unchanged.
    /// </summary>
    private static Boolean Trx_PerformActionToPromotion(Bralavia.Constants.Legacy.Promotions.ActionToPerform Action,
                                                        DataRow AccountPromotion,
                                                        AccountMovementsTable AccountMovements,
                                                        CashierMovementsTable CashierMovements,
                                                        String Details,
                                                        out MultiPromos.PromoBalance PromoBalance,
                                                        SqlTransaction SqlTrx
                                                        )
    {
      return Trx_PerformActionToPromotion(Action, AccountPromotion, AccountMovements, CashierMovements, Details, 0, out PromoBalance, SqlTrx);
    } // Trx_PerformActionToPromotion
    #endregion
  }
}
