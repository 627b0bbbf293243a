/*
 * Applies one promotion action to a single account promotion row inside the caller's SQL
 * transaction, then adjusts the account balance and records movements for whatever balance the
 * promotion held. Trx_PerformActionToPromotion first reads the account's balances, refuses
 * accounts in a play session, and unlinks session promotions. For most promotions it runs one
 * batched SELECT-then-UPDATE that reads the promotion's balance, credit type and status and moves
 * it to the action's new status. Multisite NRC promotions skip that batch and take their balance
 * from the DataRow. The balance is then clamped to what the account holds, stored back, subtracted
 * from the account where required, and reported to the optional AccountMovements and
 * CashierMovements tables. Failure paths return false, most after logging, and the method never
 * commits or rolls back SqlTrx itself.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion : Promotion.TYPE_PROMOTION_DATA
  {
    /// <summary>
    /// Returns true when the action was applied, including when no balance had to move, and false
    /// on any failure. PromoBalance starts as Zero and is filled only once a balance and credit
    /// type are known, in the field that matches the credit type. The DataRow must carry
    /// ACP_ACCOUNT_ID and ACP_UNIQUE_ID as Int64, and its ACP_BALANCE is overwritten. All SQL runs
    /// on SqlTrx's connection.
    /// </summary>
    private static Boolean Trx_PerformActionToPromotion(Bralavia.Constants.Legacy.Promotions.ActionToPerform Action
                                                      , DataRow AccountPromotion
                                                      , AccountMovementsTable AccountMovements
                                                      , CashierMovementsTable CashierMovements
                                                      , String Details
                                                      , Int64 OperationId
                                                      , out MultiPromos.PromoBalance PromoBalance
                                                      , SqlTransaction SqlTrx)
    {
      // Balance of the promotion being processed. It may be clamped to the account's holdings and
      // is negated for USE_FOR_PRIZE_COUPON before it becomes the cashier movement amount.
      decimal _promo_currentblance;
      decimal _promo_old_balance;
      // Account balances as read at entry; every later comparison and clamp is made against these
      // figures.
      MultiPromos.AccountBalance _allpromos_balance;
      MultiPromos.AccountBalance _final_balance;
      Int64 _account_id;
      Int64 _promo_unq;
      Int64 _play_session_id;
      decimal _points;
      decimal _final_points;
      decimal _fun_credits;
      MovementType _promo_operation_mov_type;
      // Cage concept and movement type are both chosen by the action and credit type switch near
      // the end.
      CASHIER_MOVEMENT _promo_operation_cageconcept;
      // Decides which balance bucket the amount comes from and which movement pair is written.
      ACCOUNT_PROMO_CREDIT_TYPE _credit_type;
      StringBuilder _sb;
      // Promotion status as returned by the SELECT, so the value before the batched UPDATE changed
      // it; multisite NRC promotions use REDEEMED instead.
      Int32 _check_status;
      string _promo_name;
      // Account total used as the initial figure of the account movement; it is replaced by points
      // or fun credits for those credit types.
      decimal _allpromo_ini;

      // Default output, so every exit before the credit-type switch reports that nothing moved.
      PromoBalance = MultiPromos.PromoBalance.Zero;
      _promo_currentblance = 0;
      _check_status = 0;
      Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE _promo_type = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.UNDEFINED;
      Bralavia.Constants.Legacy.Promotions.PrizeType _prize_type = Bralavia.Constants.Legacy.Promotions.PrizeType.Cash;
      Boolean _is_pn_multisite = false;

      _sb = new StringBuilder();
      try
      {
        // Both IDs are unboxed straight to Int64, so a missing column or a DBNull value throws and
        // ends in the outer catch, returning false.
        _account_id = (Int64)AccountPromotion["ACP_ACCOUNT_ID"];
        _promo_unq = (Int64)AccountPromotion["ACP_UNIQUE_ID"];
        //
        // Get current Account Balance
        //
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(_account_id, MultiPromos.AccountBalance.Zero, out _allpromos_balance, out _points, out _play_session_id, out _fun_credits, SqlTrx))
        {
          Log.Error(String.Format("Trx_UpdateAccountBalance. Account id.: {0}.", _account_id.ToString()));
          return false;
        }

        // _allpromos_balance, _points, _play_session_id and _fun_credits come from the
        // Trx_UpdateAccountBalance call above, which is made with a zero delta so it serves as a
        // read of the account. An account with an open play session (non-zero id) is refused
        // without a log entry.
        if (_play_session_id != 0)
        {
          return false;
        }

        //
        // The promotion session must become free
        //
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UnlinkPromotionsInSession(_account_id, 0, 0, SqlTrx))
        {
          return false;
        }

        // ACP_PROMO_TYPE is optional in the row. When it is absent or null, the type stays
        // UNDEFINED and the promotion takes the database path below.
        _is_pn_multisite = false;
        if (AccountPromotion.Table.Columns.Contains("ACP_PROMO_TYPE") && !AccountPromotion.IsNull("ACP_PROMO_TYPE"))
        {
          _promo_type = (Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE)AccountPromotion["ACP_PROMO_TYPE"];
          _is_pn_multisite = (_promo_type == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PROMOTION_NRC_MULTISITE);
        }

        if (_is_pn_multisite)
        {
          // Multisite NRC promotions are neither read from nor updated in ACCOUNT_PROMOTIONS here.
          // The row's balance is used, with negative values raised to 0, and it is always treated
          // as PROMO2 credit with REDEEMED status. That skips the draw deletion, the gift handling
          // and the early-return status checks of the other path.
          _promo_currentblance = (decimal)AccountPromotion["ACP_BALANCE"];
          _promo_currentblance = Math.Max(0, _promo_currentblance);

          _credit_type = ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_PROMO2;
          _check_status = (Int32)ACCOUNT_PROMO_STATUS.ACP_REDEEMED;
        }
        else
        {
          // This inner try catches only SqlException so it can log the action and IDs; other
          // exceptions reach the outer catch.
          try
          {
            //
            // Get Balance
            //
            // PromoBalance: Default Zero
            //
            using (SqlCommand _sql_cmd_get = new SqlCommand(String.Empty, SqlTrx.Connection, SqlTrx))
            {
              // Every action's batch shares this one parameter set, and each batch references only
              // the parameters it needs.
              _sql_cmd_get.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACP_ACTIVE;
              _sql_cmd_get.Parameters.Add("@pStatusExpired", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACP_EXPIRED;
              _sql_cmd_get.Parameters.Add("@pStatusAwarded", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACP_AWARDED;
              _sql_cmd_get.Parameters.Add("@pStatusRedeemed", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACP_REDEEMED;
              _sql_cmd_get.Parameters.Add("@pStatusActiveCanceled", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACP_CANCELED;
              _sql_cmd_get.Parameters.Add("@pStatusAwardedCanceled", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACP_AWARDED_CANCELED;
              _sql_cmd_get.Parameters.Add("@pStatusCancelledByPlayer", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACP_CANCELED_BY_PLAYER;
              _sql_cmd_get.Parameters.Add("@pStatusPreassigned", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACP_PREASSIGNED;
              _sql_cmd_get.Parameters.Add("@pStatusPendingPlayer", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.ACP_PENDING_PLAYER;
              _sql_cmd_get.Parameters.Add("@pStatusBought", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.ACP_BOUGHT;
              _sql_cmd_get.Parameters.Add("@pStatusPendingDraw", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.ACP_PENDING_DRAW;
              _sql_cmd_get.Parameters.Add("@pMultisitePromotion", SqlDbType.Int).Value = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PROMOTION_MULTISITE;
              _sql_cmd_get.Parameters.Add("@pMultiSitePreassignedPromotion", SqlDbType.Int).Value = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PROMOTION_MULTISITE_PREASSIGNED;
              _sql_cmd_get.Parameters.Add("@pCreditTypeGift", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_GIFT_REQUEST;
              _sql_cmd_get.Parameters.Add("@pGiftInstanceRequestStatus", SqlDbType.BigInt).Value = Bralavia.Constants.Legacy.GIFT_REQUEST_STATUS.PENDING;
              _sql_cmd_get.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = _promo_unq;

              // Each case builds a two-statement batch. The SELECT returns the row only if it is
              // in a status the action accepts and not in a play session. The UPDATE that follows
              // is guarded by @@ROWCOUNT > 0, so the status changes only when that SELECT found
              // the row. The values read below are therefore the pre-update ones.
              switch (Action)
              {
                case Bralavia.Constants.Legacy.Promotions.ActionToPerform.EXCHANGE:
                  // EXCHANGE accepts active, pending-player, pending-draw and bought promotions,
                  // plus awarded ones only when they are gift requests, and marks them EXPIRED.
                  // Example: an AWARDED cash promotion returns no row, so the UPDATE is skipped
                  // and the method returns false.
                  _sb.Length = 0;
                  _sb.AppendLine("  SELECT   ACP_BALANCE                                            ");
                  _sb.AppendLine("         , ACP_CREDIT_TYPE                                        ");
                  _sb.AppendLine("         , ACP_STATUS                                             ");
                  _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions))  ");
                  _sb.AppendLine("   WHERE   ACP_UNIQUE_ID  = @pUniqueId                            ");
                  _sb.AppendLine("     AND   (ACP_STATUS IN ( @pStatusActive                        ");
                  _sb.AppendLine("                         , @pStatusPendingPlayer                  ");
                  _sb.AppendLine("                         , @pStatusPendingDraw                    ");
                  _sb.AppendLine("                         , @pStatusBought)                        ");
                  _sb.AppendLine("    OR ACP_STATUS = @pStatusAwarded AND  ACP_CREDIT_TYPE = @pCreditTypeGift ) ");
                  _sb.AppendLine("     AND   ACP_PLAY_SESSION_ID IS NULL                            ");
                  _sb.AppendLine("  UPDATE   ACCOUNT_PROMOTIONS                                     ");
                  _sb.AppendLine("     SET   ACP_STATUS     = @pStatusExpired                       ");
                  _sb.AppendLine("         , ACP_UPDATED    = GETDATE()                             ");
                  _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions))  ");
                  _sb.AppendLine("   WHERE   @@ROWCOUNT > 0                                         ");
                  _sb.AppendLine("     AND   ACP_UNIQUE_ID  = @pUniqueId                            ");
                  break;

                case Bralavia.Constants.Legacy.Promotions.ActionToPerform.CANCEL:
                  // PromoBalance: Default Zero
                  _sb.Length = 0;
                  // A gift-request promotion can be canceled only while a GIFT_INSTANCES row with
                  // GIN_DATA_01 equal to the unique id is in PENDING request status. Other credit
                  // types need only the status and session checks.
                  _sb.AppendLine("  SELECT   ACP_BALANCE                                           ");
                  _sb.AppendLine("         , ACP_CREDIT_TYPE                                       ");
                  _sb.AppendLine("         , ACP_STATUS                                            ");
                  _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions)) ");
                  _sb.AppendLine("   WHERE   ACP_UNIQUE_ID  = @pUniqueId  ");
                  _sb.AppendLine("   AND   ACP_STATUS     IN (@pStatusAwarded, @pStatusActive, @pStatusPreassigned, @pStatusPendingPlayer, @pStatusPendingDraw, @pStatusBought, @pStatusCancelledByPlayer) ");
                  _sb.AppendLine("     AND   ACP_PLAY_SESSION_ID IS NULL  ");
                  _sb.AppendLine("     AND   ((ACP_CREDIT_TYPE = @pCreditTypeGift                                                                                                             ");
                  _sb.AppendLine("             AND (SELECT GIN_GIFT_INSTANCE_ID FROM GIFT_INSTANCES WHERE GIN_DATA_01 = @pUniqueId AND GIN_REQUEST_STATUS = @pGiftInstanceRequestStatus) > 0) ");
                  _sb.AppendLine("             OR ACP_CREDIT_TYPE <> @pCreditTypeGift)                                                                                                        ");
                  _sb.AppendLine("  UPDATE   ACCOUNT_PROMOTIONS                                                                                                     ");
                  // Active-like statuses, including CANCELED_BY_PLAYER, become CANCELED; AWARDED
                  // and PREASSIGNED become AWARDED_CANCELED.
                  _sb.AppendLine("     SET   ACP_STATUS     = (CASE WHEN ACP_STATUS IN (@pStatusActive, @pStatusPendingPlayer, @pStatusPendingDraw, @pStatusBought, @pStatusCancelledByPlayer) ");
                  _sb.AppendLine("                                  THEN @pStatusActiveCanceled                                                                     ");
                  _sb.AppendLine("                                  ELSE (CASE WHEN ACP_STATUS IN (@pStatusAwarded, @pStatusPreassigned)                            ");
                  _sb.AppendLine("                                             THEN @pStatusAwardedCanceled                                                         ");
                  _sb.AppendLine("                                        END)                                                                                      ");
                  _sb.AppendLine("                             END)                                                                                                 ");
                  _sb.AppendLine("         , ACP_UPDATED    = GETDATE()                                                                                             ");
                  
                  if (!string.IsNullOrEmpty(Details))
                  {
                    // Appends the caller's Details after any existing text with one space, or
                    // starts from an empty string when ACP_DETAILS is null. @pDetails is declared
                    // as NVarChar(100) and only when this clause is emitted.
                    _sb.AppendLine("         , ACP_DETAILS    = (CASE WHEN ACP_DETAILS IS NULL THEN '' ELSE ACP_DETAILS + ' ' END) + @pDetails ");
                    _sql_cmd_get.Parameters.Add("@pDetails", SqlDbType.NVarChar, 100).Value = Details;
                  }

                  _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions)) ");
                  _sb.AppendLine("   WHERE   @@ROWCOUNT > 0                                        ");
                  _sb.AppendLine("     AND   ACP_UNIQUE_ID  = @pUniqueId                           ");
                  break;

                case Bralavia.Constants.Legacy.Promotions.ActionToPerform.USE_WON:
                case Bralavia.Constants.Legacy.Promotions.ActionToPerform.USE_FOR_PRIZE_COUPON:
                  // PromoBalance: Default Zero
                  _sb.Length = 0;
                  // This SELECT has no status filter: any row not in a play session is returned,
                  // so promotions already canceled or redeemed also reach the code below.
                  // USE_FOR_PRIZE_COUPON also reads the prize type as column 3, with NULL read as
                  // 0.
                  _sb.AppendLine("  SELECT   ACP_BALANCE         ");
                  _sb.AppendLine("         , ACP_CREDIT_TYPE     ");
                  _sb.AppendLine("         , ACP_STATUS           ");
                  if (Action == Bralavia.Constants.Legacy.Promotions.ActionToPerform.USE_FOR_PRIZE_COUPON)
                  {
                    _sb.AppendLine("         , ISNULL (ACP_PRIZE_TYPE,  0) ");
                  }
                  _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions)) ");
                  _sb.AppendLine("   WHERE   ACP_UNIQUE_ID  = @pUniqueId  ");
                  _sb.AppendLine("     AND   ACP_PLAY_SESSION_ID IS NULL  ");
                  _sb.AppendLine("  UPDATE   ACCOUNT_PROMOTIONS           ");
                  // Unlike CANCEL, this mapping also turns REDEEMED promotions into
                  // AWARDED_CANCELED.
                  _sb.AppendLine("     SET   ACP_STATUS     = (CASE WHEN ACP_STATUS IN (@pStatusActive, @pStatusPendingPlayer, @pStatusPendingDraw, @pStatusBought)  ");
                  _sb.AppendLine("                                  THEN @pStatusActiveCanceled ");
                  _sb.AppendLine("                                  ELSE (CASE WHEN ACP_STATUS IN (@pStatusAwarded, @pStatusPreassigned, @pStatusRedeemed) ");
                  _sb.AppendLine("                                             THEN @pStatusAwardedCanceled");
                  // In TITO mode a nested CASE also turns CANCELED_BY_PLAYER into CANCELED. The
                  // END lines after it close the outer CASEs in both modes.
                  if (TITO.Utils.IsTitoMode())
                  {
                    _sb.AppendLine("                                           ELSE (CASE WHEN ACP_STATUS IN (@pStatusCancelledByPlayer) ");
                    _sb.AppendLine("                                                      THEN @pStatusActiveCanceled ");
                    _sb.AppendLine("                                                 END) ");
                  }

                  _sb.AppendLine("                                        END) ");
                  _sb.AppendLine("                             END) ");
                  _sb.AppendLine("         , ACP_UPDATED    = GETDATE()   ");
                    
                  if (!string.IsNullOrEmpty(Details))
                  {
                    _sb.AppendLine("         , ACP_DETAILS    = (CASE WHEN ACP_DETAILS IS NULL THEN '' ELSE ACP_DETAILS + ' ' END) + @pDetails ");
                    _sql_cmd_get.Parameters.Add("@pDetails", SqlDbType.NVarChar, 100).Value = Details;
                  }

                  _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions)) ");
                  _sb.AppendLine("   WHERE   @@ROWCOUNT > 0  ");
                  _sb.AppendLine("          AND ACP_UNIQUE_ID        = @pUniqueId ");
                  break;

                case Bralavia.Constants.Legacy.Promotions.ActionToPerform.RETURN:
                  // PromoBalance <= ACP_BALANCE
                  _sb.Length = 0;
                  // RETURN also accepts redeemed promotions, and preassigned ones too in WASS
                  // mode. Matching rows become CANCELLED_BY_PLAYER, a status the later balance
                  // UPDATE can revert when the returned balance ends up at 0.
                  _sb.AppendLine("  SELECT   ACP_BALANCE         ");
                  _sb.AppendLine("         , ACP_CREDIT_TYPE     ");
                  _sb.AppendLine("         , ACP_STATUS          ");
                  _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions)) ");
                  _sb.AppendLine("   WHERE   ACP_UNIQUE_ID  = @pUniqueId  ");

                  if (WELVOLIA.CommonA.Misc.IsWassMode())
                  {
                    _sb.AppendLine("     AND   ACP_STATUS     IN (@pStatusAwarded, @pStatusActive, @pStatusRedeemed, @pStatusPendingPlayer, @pStatusPendingDraw, @pStatusBought, @pStatusPreassigned) ");
                  }
                  else
                  {
                    _sb.AppendLine("     AND   ACP_STATUS     IN (@pStatusAwarded, @pStatusActive, @pStatusRedeemed, @pStatusPendingPlayer, @pStatusPendingDraw, @pStatusBought) ");
                  }

                  _sb.AppendLine("     AND   ACP_PLAY_SESSION_ID IS NULL  ");
                  _sb.AppendLine("  UPDATE   ACCOUNT_PROMOTIONS           ");
                  _sb.AppendLine("     SET   ACP_STATUS     = @pStatusCancelledByPlayer ");
                  _sb.AppendLine("         , ACP_UPDATED    = GETDATE()   ");
                  _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS WITH(INDEX(PK_account_promotions)) ");
                  _sb.AppendLine("   WHERE   @@ROWCOUNT > 0  ");
                  _sb.AppendLine("          AND ACP_UNIQUE_ID        = @pUniqueId ");
                  break;

                case Bralavia.Constants.Legacy.Promotions.ActionToPerform.COLLECTED_DRAW:
                  _sb.Length = 0;
                  // Only awarded, active or preassigned rows qualify, and they become REDEEMED.
                  // This batch runs without the primary-key index hint that the other actions use.
                  _sb.AppendLine("  SELECT   ACP_BALANCE                            ");
                  _sb.AppendLine("         , ACP_CREDIT_TYPE                        ");
                  _sb.AppendLine("         , ACP_STATUS                             ");
                  _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS                     ");
                  _sb.AppendLine("   WHERE   ACP_UNIQUE_ID  = @pUniqueId            ");
                  _sb.AppendLine("     AND   ACP_PLAY_SESSION_ID IS NULL            ");
                  _sb.AppendLine("     AND   ACP_STATUS     IN (@pStatusAwarded     ");
                  _sb.AppendLine("                            , @pStatusActive      ");
                  _sb.AppendLine("                            , @pStatusPreassigned)");
                  _sb.AppendLine("  UPDATE   ACCOUNT_PROMOTIONS                     ");
                  _sb.AppendLine("     SET   ACP_STATUS   = @pStatusRedeemed        ");
                  _sb.AppendLine("         , ACP_UPDATED  = GETDATE()               ");

                  if (!String.IsNullOrEmpty(Details))
                  {
                    _sb.AppendLine("         , ACP_DETAILS    = (CASE WHEN ACP_DETAILS IS NULL THEN '' ELSE ACP_DETAILS + ' ' END) + @pDetails ");
                    _sql_cmd_get.Parameters.Add("@pDetails", SqlDbType.NVarChar, 100).Value = Details;
                  }

                  _sb.AppendLine("    FROM  ACCOUNT_PROMOTIONS          ");
                  _sb.AppendLine("   WHERE  @@ROWCOUNT > 0              ");
                  _sb.AppendLine("     AND  ACP_UNIQUE_ID  = @pUniqueId ");
                  break;

                default:
                  // An unknown action is logged and rejected before any promotion query is built
                  // or run.
                  _sb.Length = 0;
                  _sb.AppendFormat("Unexpected action: {0}", Action.ToString());
                  _sb.AppendLine();
                  _sb.AppendFormat(" - AccountId: {0}, Balance: {1}", _account_id.ToString(), _allpromos_balance.ToString());
                  _sb.AppendLine();
                  _sb.AppendFormat(" - PromotionUniqueId: {0} ", _promo_unq.ToString());
                  _sb.AppendLine();
                  Log.Error(_sb.ToString());

                  return false;
              }

              // Only the first result set, the SELECT, is read; the UPDATE runs on the server as
              // part of the same command.
              _sql_cmd_get.CommandText = _sb.ToString();
              using (SqlDataReader _reader = _sql_cmd_get.ExecuteReader())
              {
                // No row means the promotion is unknown, in a play session, or in a status the
                // action does not accept. This is logged as a warning rather than an error, and
                // the method returns false.
                if (!_reader.Read())
                {
                  _sb.Length = 0;
                  _sb.AppendFormat("Promotion not found (Status/InSession) - Detected on action: {0}", Action.ToString());
                  _sb.AppendLine();
                  _sb.AppendFormat(" - AccountId: {0}, Balance: {1}", _account_id.ToString(), _allpromos_balance.ToString());
                  _sb.AppendLine();
                  _sb.AppendFormat(" - PromotionUniqueId: {0} ", _promo_unq.ToString());
                  _sb.AppendLine();
                  Log.Warning(_sb.ToString());

                  return false;
                }

                // Columns are read by position: 0 is the balance, 1 the credit type, 2 the status
                // before the UPDATE, and 3 the prize type for USE_FOR_PRIZE_COUPON only.
                _promo_currentblance = _reader.GetDecimal(0);
                _credit_type = (ACCOUNT_PROMO_CREDIT_TYPE)_reader.GetInt32(1);
                _check_status = _reader.GetInt32(2);

                if (Action == Bralavia.Constants.Legacy.Promotions.ActionToPerform.USE_FOR_PRIZE_COUPON)
                {
                  _prize_type = (Bralavia.Constants.Legacy.Promotions.PrizeType)_reader.GetInt32(3);
                }

                // The caller's DataRow receives the balance as stored, before any clamping below.
                AccountPromotion["ACP_BALANCE"] = _promo_currentblance;

              } // DataReader
            } // Using Command

            // Any terminal draw recharge tied to this promotion and account is removed; a failure
            // there aborts with false.
            if (!WELVOLIA.CommonA.TerminalDraw.TerminalDraw.DB_DeleteTerminalDrawRechargeByUniqueIdAndaccountId(_promo_unq, _account_id, SqlTrx))
            {
              return false;
            }

            // Gift requests whose status was already a canceled one when read are flagged REMOVED
            // in GIFT_INSTANCES. Only USE_WON and USE_FOR_PRIZE_COUPON, which have no status
            // filter, can read ACP_CANCELED or ACP_AWARDED_CANCELED. ACP_CANCELED_BY_PLAYER can
            // also arrive through CANCEL.
            if (_credit_type == ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_GIFT_REQUEST)
            {              
              // CANCEL || USE_WON || RETURN
              if (_check_status == (Int32)ACCOUNT_PROMO_STATUS.ACP_CANCELED || _check_status == (Int32)ACCOUNT_PROMO_STATUS.ACP_CANCELED_BY_PLAYER || _check_status == (Int32)ACCOUNT_PROMO_STATUS.ACP_AWARDED_CANCELED)
              {
                if (!GiftInstance.DB_GiftInstanceStatusByUniqueIdAccountId(_promo_unq, _account_id, Bralavia.Constants.Legacy.GIFT_REQUEST_STATUS.REMOVED, SqlTrx))
                {
                  return false;
                }
              }
            }

            // EXCHANGE
            if (Action == Bralavia.Constants.Legacy.Promotions.ActionToPerform.EXCHANGE)
            {              
              // This branch runs for a gift request that was AWARDED before the exchange, the only
              // gift request status the EXCHANGE SELECT accepts. The UPDATE then set it to EXPIRED.
              if (_credit_type == ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_GIFT_REQUEST && _check_status == (Int32)ACCOUNT_PROMO_STATUS.ACP_AWARDED)
              {                
                if (!GiftInstance.DB_GiftInstanceStatusByUniqueIdAccountId(_promo_unq, _account_id, Bralavia.Constants.Legacy.GIFT_REQUEST_STATUS.DELIVERED, SqlTrx))
                {
                  return false;
                }                
              }
            }

            // Early success with PromoBalance still Zero. The status UPDATE has already run, but
            // nothing is deducted from the account when the balance is 0 or the status read was
            // AWARDED, PREASSIGNED (except for COLLECTED_DRAW), PENDING_PLAYER, PENDING_DRAW or
            // BOUGHT. Other statuses, such as ACTIVE or REDEEMED, go on when the balance is
            // non-zero.
            if (_promo_currentblance == 0 || _check_status == (Int32)ACCOUNT_PROMO_STATUS.ACP_AWARDED
              || ((_check_status == (Int32)ACCOUNT_PROMO_STATUS.ACP_PREASSIGNED) && Action != Bralavia.Constants.Legacy.Promotions.ActionToPerform.COLLECTED_DRAW)
              || (_check_status == (Int32)ACCOUNT_PROMO_STATUS.ACP_PENDING_PLAYER || _check_status == (Int32)ACCOUNT_PROMO_STATUS.ACP_PENDING_DRAW || _check_status == (Int32)ACCOUNT_PROMO_STATUS.ACP_BOUGHT))
            {
              // PromoBalance: Default Zero - Not Enabled or Nothing done
              return true;
            }
          }// try
          catch (SqlException _sql_ex)
          {
            // A SqlException thrown anywhere in the block above is logged here with the action,
            // IDs, SQL error number and message.
            _sb.Length = 0;
            _sb.AppendFormat("Sql Exception - Detected on action: {0}", Action.ToString());
            _sb.AppendLine();
            _sb.AppendFormat(" - AccountId: {0}, Balance: {1}", _account_id.ToString(), _allpromos_balance.ToString());
            _sb.AppendLine();
            _sb.AppendFormat(" - PromotionUniqueId: {0} ", _promo_unq.ToString());
            _sb.AppendLine();
            _sb.AppendFormat(" - SqlException Number: {0}", _sql_ex.Number.ToString());
            _sb.AppendLine();
            _sb.AppendFormat(" - SqlException Message: {0}", _sql_ex.Message);
            _sb.AppendLine();
            Log.Error(_sb.ToString());

            return false;
          }//catch
        }

        // Get current Account Balance
        _allpromo_ini = _allpromos_balance.TotalBalance;

        //
        // Correction & Log for PromotionBalance
        //
        switch ((ACCOUNT_PROMO_CREDIT_TYPE)_credit_type)
        {
          // Puts the balance into the PromoBalance field for its credit type: CASH_IN and PROMO1
          // are non-redeemable, PROMO2 is redeemable. Unknown and unlisted credit types fail here,
          // after the status UPDATE has already run.
          case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_CASH_IN:
          case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_PROMO1:
            PromoBalance.Balance.PromoNotRedeemable = _promo_currentblance;
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_PROMO2:
            PromoBalance.Balance.PromoRedeemable = _promo_currentblance;
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_GIFT_REQUEST:
            // Gift requests move no credit. Their balance becomes 0, so the code further on
            // returns true before touching the account or writing movements.
            _promo_currentblance = 0;
            // PromoBalance: Default Zero - No Cashier Move
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_POINT:
            // For points, the movement's initial figure is the account's point total rather than
            // its money total.
            PromoBalance.Points = _promo_currentblance;
            _allpromo_ini = _points;
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_FUNCREDIT:
            PromoBalance.FunCredits = _promo_currentblance;
            break;
            

          // No Operation / Unknown
          case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_UNKNOWN:
          default:
            _sb.Length = 0;
            _sb.AppendFormat("Unknown Credit Type - Detected on action: {0}", Action.ToString());
            _sb.AppendLine();
            _sb.AppendFormat(" - AccountId: {0}, Balance: {1}", _account_id.ToString(), _allpromos_balance.ToString());
            _sb.AppendLine();
            _sb.AppendFormat(" - PromotionUniqueId: {0}, CreditType: {1},  Balance: {2}", _promo_unq.ToString(), _credit_type.ToString(), _promo_currentblance.ToString());
            _sb.AppendLine();
            Log.Error(_sb.ToString());

            return false;
        }

        // Before update Account Promotion - Ensure Coherence Between Account Balance and Promotion Balance
        _promo_old_balance = _promo_currentblance;

        // Redeemable is not set from the promotion in this method. Apart from that, the check
        // fires when the promotion claims more than the account holds in the matching bucket, and
        // each part is then clamped to the account's amount. Example: a PROMO2 promotion of 50 on
        // an account holding 30 PromoRedeemable is cut to 30 and logged as a warning.
        if (PromoBalance.Balance.Redeemable > 0 ||
            PromoBalance.Balance.PromoRedeemable > _allpromos_balance.PromoRedeemable ||
            PromoBalance.Balance.PromoNotRedeemable > _allpromos_balance.PromoNotRedeemable ||
            PromoBalance.FunCredits > _fun_credits ||
            PromoBalance.Points > _points)
        {
          _sb.Length = 0;
          _sb.AppendFormat("Account Balance / Promo Balance - Action: {0}", Action.ToString());
          _sb.AppendLine();
          _sb.AppendFormat(" - AccountId: {0}, Balance: {1}", _account_id.ToString(), _allpromos_balance.ToString());
          _sb.AppendLine();
          _sb.AppendFormat(" - PromotionUniqueId: {0}, CreditType: {1},  Balance: {2}", _promo_unq.ToString(), _credit_type.ToString(), PromoBalance.ToString());
          _sb.AppendLine();

          PromoBalance.Balance.Redeemable = 0;
          PromoBalance.Balance.PromoRedeemable = Math.Min(_allpromos_balance.PromoRedeemable, PromoBalance.Balance.PromoRedeemable);
          PromoBalance.Balance.PromoNotRedeemable = Math.Min(_allpromos_balance.PromoNotRedeemable, PromoBalance.Balance.PromoNotRedeemable);
          PromoBalance.Points = Math.Min(_points, PromoBalance.Points);
          PromoBalance.FunCredits = Math.Min(_fun_credits, PromoBalance.FunCredits);

          _sb.AppendFormat(" - Promotion balance changed to: {0}", PromoBalance.ToString());
          _sb.AppendLine();
          Log.Warning(_sb.ToString());

          //
          // Update Promotion Balance
          //
          switch ((ACCOUNT_PROMO_CREDIT_TYPE)_credit_type)
          {
            // The clamped amount becomes the promotion's balance; gift requests and unlisted types
            // keep the one they have.
            case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_CASH_IN:
            case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_PROMO1:
              _promo_currentblance = PromoBalance.Balance.PromoNotRedeemable;
              break;

            case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_PROMO2:
              _promo_currentblance = PromoBalance.Balance.PromoRedeemable;
              break;
            case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_POINT:
              _promo_currentblance = PromoBalance.Points;
              break;

            case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_FUNCREDIT:
              _promo_currentblance = PromoBalance.FunCredits;
              break;

            default:
              break;
          }
        }

        // The balance can only change through the clamp above. The new value is stored in
        // ACCOUNT_PROMOTIONS, except for multisite NRC promotions, where only the DataRow is
        // updated.
        if (_promo_currentblance != _promo_old_balance)
        {
          if (!_is_pn_multisite)
          {
            _sb.Length = 0;
            _sb.AppendLine("UPDATE   ACCOUNT_PROMOTIONS ");
            _sb.AppendLine("   SET   ACP_BALANCE   = @pNewBalance ");
            // A RETURN clamped to 0 writes back the status read before the batch, undoing the
            // CANCELLED_BY_PLAYER set by the RETURN UPDATE. @pOldStatus is bound every time but
            // referenced only in this case.
            if (Action == Bralavia.Constants.Legacy.Promotions.ActionToPerform.RETURN && _promo_currentblance == 0)
            {
              _sb.AppendLine("       , ACP_STATUS    = @pOldStatus ");
            }
            _sb.AppendLine(" WHERE   ACP_UNIQUE_ID = @pUniqueId ");
            using (SqlCommand _sql_cmd_update = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
            {
              _sql_cmd_update.Parameters.Add("@pNewBalance", SqlDbType.Money).Value = _promo_currentblance;
              _sql_cmd_update.Parameters.Add("@pOldStatus", SqlDbType.Int).Value = _check_status;
              _sql_cmd_update.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = _promo_unq;

              // If no row was updated, the unique id no longer matches, and this is treated as a
              // failure.
              if (_sql_cmd_update.ExecuteNonQuery() < 1)
              {
                Log.Error(String.Format("Trx_PerformActionToPromotion. ACCOUNT_PROMOTIONS ACP_UNIQUE_ID: {0}. ACP_STATUS", _promo_unq.ToString(), _check_status));
                return false;
              }
            }
          }

          AccountPromotion["ACP_BALANCE"] = _promo_currentblance;
        }

        //
        // Set ToZero Movement 
        //
        if (_promo_currentblance == 0)
        {
          // A zero balance, whether stored, produced by the clamp or set for a gift request, ends
          // here with no account change and no movements.
          return true;
        }

        //
        // Update Account Balance - Remove Promotion Balance
        //
        if ((Action == Bralavia.Constants.Legacy.Promotions.ActionToPerform.USE_FOR_PRIZE_COUPON && _credit_type == ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_PROMO2)
           || _credit_type == ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_FUNCREDIT)
        {
          // Prize coupons paid from PROMO2, and all fun-credit promotions, leave the account
          // balance untouched, so the final figures equal the initial read.
          _final_balance = _allpromos_balance;
          _final_points = _points;
        }
        else if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(_account_id, MultiPromos.AccountBalance.Negate(PromoBalance.Balance), -PromoBalance.Points, out _final_balance, out _final_points, SqlTrx))
        {
          // Subtracts the promotion's amounts by passing its negated balance and negated points as
          // the delta. The call returns the account's new balance and points.
          return false;
        }

        //
        // Set Movement - CashDeskMovements - AccountMovements
        //
        decimal _cashier_ini;
        // By default, the cashier figure goes from the promotion balance to 0 and the account goes
        // from its initial to its final total; the cases below override these.
        decimal _cashier_fin;
        decimal _allpromo_fin;
        _cashier_ini = _promo_currentblance;
        _cashier_fin = 0;
        _allpromo_fin = _final_balance.TotalBalance;
        
        Log.Message(String.Format("Tx_PerformActionToPromotion. Credit type: {0}. Action To Perform: {1}",_credit_type.ToString(),Action.ToString()));
        switch (Action)
        {
          case Bralavia.Constants.Legacy.Promotions.ActionToPerform.EXCHANGE:

            // For EXCHANGE, PROMO2, points and unknown credit types have no movement defined and
            // fail with a logged error.
            _promo_operation_cageconcept = CASHIER_MOVEMENT.PROMOTION;

            switch (_credit_type)
            {
              case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_CASH_IN:

                _promo_operation_mov_type = MovementType.PromotionCancelled;
                break;

              case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_PROMO1:

                _promo_operation_mov_type = MovementType.PromoToCashDeskCancel;
                break;

              case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_FUNCREDIT:
                _promo_operation_cageconcept = CASHIER_MOVEMENT.FUNCREDITCANCEL;
                _promo_operation_mov_type = MovementType.FunCreditCancel;
                // Fun credits are reported from the fun-credit total: with 20 fun credits and a
                // promotion of 5, the initial figure is 25 and the final is 20.
                _allpromo_ini = _fun_credits + _promo_currentblance;
                _allpromo_fin = _fun_credits;
                break;

              case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_UNKNOWN:
              case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_POINT:

              default:
                _sb.Length = 0;
                _sb.AppendFormat("Unexpected Credit Type - Detected on action: {0}", Action.ToString());
                _sb.AppendLine();
                _sb.AppendFormat(" - AccountId: {0}, Balance: {1}", _account_id.ToString(), _allpromos_balance.ToString());
                _sb.AppendLine();
                _sb.AppendFormat(" - PromotionUniqueId: {0}, CreditType: {1},  Balance: {2}", _promo_unq.ToString(), _credit_type.ToString(), PromoBalance.ToString());
                _sb.AppendLine();
                Log.Error(_sb.ToString());

                return false;
            }
            break;

          case Bralavia.Constants.Legacy.Promotions.ActionToPerform.CANCEL:
          case Bralavia.Constants.Legacy.Promotions.ActionToPerform.USE_WON:
            // CANCEL and USE_WON pick the movement by credit type; CASH_IN, PROMO1 and unknown
            // types fall to the default pair.
            switch (_credit_type)
            {
              case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_POINT:

                _promo_operation_cageconcept = CASHIER_MOVEMENT.PromotionPoint;
                _promo_operation_mov_type = MovementType.PromotionPointDel;
                // Points report the account's point total after deduction, to match the
                // point-based initial figure set earlier.
                _allpromo_fin = _final_points;
                break;

              case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_FUNCREDIT:
                _promo_operation_cageconcept = CASHIER_MOVEMENT.FUNCREDITADD;
                _promo_operation_mov_type = MovementType.FunCreditAdd;
                _allpromo_ini = _fun_credits;
                // Example: with 20 fun credits and a promotion of 5, the movement reads from 20
                // down to 15.
                _allpromo_fin = _fun_credits - _promo_currentblance;
                break;

              case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_PROMO2:

                _promo_operation_cageconcept = CASHIER_MOVEMENT.PromotionCanceled;
                _promo_operation_mov_type = MovementType.PromotionCancelledCanceled;
                break;

              case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_UNKNOWN:
              default:

                _promo_operation_cageconcept = CASHIER_MOVEMENT.OPEN_CASH_DRAWER;
                _promo_operation_mov_type = MovementType.PromoCashDeskOpen;
                break;
            }
            break;

          // For RETURN the account deduction above has already happened; only the movements are
          // skipped.
          case Bralavia.Constants.Legacy.Promotions.ActionToPerform.RETURN:

            // No Operation / Reported As Account Movement
            return true;

          case Bralavia.Constants.Legacy.Promotions.ActionToPerform.USE_FOR_PRIZE_COUPON:

            // Prize coupons record the amount as a negative cashier flow starting from 0. A
            // balance of 100 gives a cashier initial of 0, a final of -100 and a cashier movement
            // amount of -100.
            _promo_currentblance = -_promo_currentblance;
            _cashier_ini=0;
            _cashier_fin=_promo_currentblance;
            switch (_credit_type)
            {
              case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_POINT:

                _promo_operation_cageconcept = CASHIER_MOVEMENT.PromotionPointNoRedeemable;
                _promo_operation_mov_type = MovementType.PromotionPointDelWithoutCashable;
                _allpromo_fin = _final_points;

                break;

              case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_PROMO2:

                _promo_operation_cageconcept = CASHIER_MOVEMENT.MANUAL_PRIZE_FOR_GIFT;
                _promo_operation_mov_type = MovementType.MANUAL_PRIZE_FOR_GIFT;

                break;

              case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_PROMO1:
              case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_CASH_IN:

                // The prize type read from column 3 picks the cage concept; values not listed use
                // the cash concept.
                switch (_prize_type)
                {
                  case Bralavia.Constants.Legacy.Promotions.PrizeType.Cash:
                  default:
                    _promo_operation_cageconcept = CASHIER_MOVEMENT.PRIZE_COUPON_WON;
                    break;
                  case Bralavia.Constants.Legacy.Promotions.PrizeType.Coverage:
                    _promo_operation_cageconcept = CASHIER_MOVEMENT.PRIZE_COVERAGE_COUPON_WON;
                    break;
                  case Bralavia.Constants.Legacy.Promotions.PrizeType.Tax:
                    _promo_operation_cageconcept = CASHIER_MOVEMENT.PRIZE_TAX_WON;
                    break;
                }
                _promo_operation_mov_type = MovementType.PrizeCoupon;

                break;

              case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_MANUAL_PRIZE:

                switch (_prize_type)
                {                  
                  case Bralavia.Constants.Legacy.Promotions.PrizeType.Cash:
                  default:
                    _promo_operation_cageconcept = CASHIER_MOVEMENT.MANUAL_PRIZE_FOR_GIFT;
                    break;
                  case Bralavia.Constants.Legacy.Promotions.PrizeType.Coverage:
                    _promo_operation_cageconcept = CASHIER_MOVEMENT.MANUAL_PRIZE_COVERAGE_FOR_GIFT;
                    break;
                  case Bralavia.Constants.Legacy.Promotions.PrizeType.Tax:
                    _promo_operation_cageconcept = CASHIER_MOVEMENT.MANUAL_PRIZE_TAX_FOR_GIFT;
                    break;
                }
                _promo_operation_mov_type = MovementType.MANUAL_PRIZE_FOR_GIFT;
                break;

              case ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_FUNCREDIT:
                _promo_operation_cageconcept = CASHIER_MOVEMENT.FUNCREDITSUB;
                _promo_operation_mov_type = MovementType.FunCreditSub;
                break;

              default:
                _promo_operation_cageconcept = CASHIER_MOVEMENT.PRIZE_COUPON_WON;
                _promo_operation_mov_type = MovementType.PrizeCoupon;
                break;
            }
            break;

          case Bralavia.Constants.Legacy.Promotions.ActionToPerform.COLLECTED_DRAW:

            // Draw collections are recorded as tax provisions under a cash-in cage concept; below,
            // only an account movement is written for them.
            _promo_operation_mov_type = MovementType.TITO_TaxProvisions;
            _promo_operation_cageconcept = CASHIER_MOVEMENT.N_CASH_IN;
            break;

          default:
            _sb.Length = 0;
            _sb.AppendFormat("Unexpected action: {0}", Action.ToString());
            _sb.AppendLine();
            _sb.AppendFormat(" - AccountId: {0}, Balance: {1}", _account_id.ToString(), _allpromos_balance.ToString());
            _sb.AppendLine();
            _sb.AppendFormat(" - PromotionUniqueId: {0} ", _promo_unq.ToString());
            _sb.AppendLine();
            Log.Error(_sb.ToString());

            return false;
        }


        // The promotion name is optional in the row; without that column the movements carry an
        // empty name.
        _promo_name = string.Empty;
        if (AccountPromotion.Table.Columns.Contains("ACP_PROMO_NAME"))
        {
          _promo_name = (string)AccountPromotion["ACP_PROMO_NAME"];
        }

        // Prize coupons for PRIZE_TAX1 promotions, or for PROMO2 or fun-credit credit, write no
        // movements at all. Everything else writes to whichever of the two tables was supplied.
        if (!(Action == Bralavia.Constants.Legacy.Promotions.ActionToPerform.USE_FOR_PRIZE_COUPON 
          && (_promo_type == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PROMOTION_PRIZE_TAX1 || _credit_type == ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_PROMO2 || _credit_type == ACCOUNT_PROMO_CREDIT_TYPE.ACP_CT_FUNCREDIT)))
        {
          if (Action == Bralavia.Constants.Legacy.Promotions.ActionToPerform.COLLECTED_DRAW)
          {
            if (AccountMovements != null)
            {
              // COLLECTED_DRAW account movements carry extra arguments (0, the promotions external
              // source name and two nulls), and no cashier movement is added for them.
              AccountMovements.Add(
                                    OperationId, _account_id
                                    , _promo_operation_mov_type
                                    , _allpromo_ini, _cashier_ini, _cashier_fin, _allpromo_fin
                                    , _promo_name
                                    , 0, WELVOLIA.CommonA.Misc.PromotionsExternalSourceName()
                                    , null, null);

            }
          }
          else
          {
            if (AccountMovements != null)
            {
              
          AccountMovements.Add(
                                     OperationId, _account_id
                                     , _promo_operation_mov_type
                                     , _allpromo_ini ,_cashier_ini ,_cashier_fin, _allpromo_fin
                                     , _promo_name);

              
            }

            // commit movements
            if (CashierMovements != null && _promo_operation_cageconcept != CASHIER_MOVEMENT.FUNCREDITADD)
            {
              // FUNCREDITADD, from a fun-credit CANCEL or USE_WON, gets an account movement but no
              // cashier movement. The cashier amount is the promotion balance, which is negative
              // for prize coupons.
              CashierMovements.Add(OperationId, _promo_operation_cageconcept, _promo_currentblance, _account_id, "", _promo_name);
            }
          }
        }

        return true;
      } // try
      catch (Exception _ex)
      {
        // Any other exception, such as a bad cast of a row value, is logged and turns into false;
        // SqlTrx is left to the caller.
        Log.Exception(_ex);
      }

      return false;
    } // Trx_PerformActionToPromotion
  } // AccountPromotion
} // WELVOLIA.Common
