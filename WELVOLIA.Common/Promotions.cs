//-------------------------------------------------------------------
//
// MODULE NAME:   Promotions.cs
// DESCRIPTION:   Promotions functions
//
//-------------------------------------------------------------------
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using PROMOTION_TYPE = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE;

namespace WELVOLIA.Common
{
  public partial class Promotion
  {
    /// <summary>
    /// Enriches a caller-supplied promotion table with reward and sort data read from PROMOTIONS,
    /// drops rows that do not qualify, and returns the same table instance. The caller's table must
    /// already hold PM_PROMOTION_ID, made the primary key here so its values must be unique and
    /// non-null, and PM_NAME, which the final view sort uses. On return the table keeps SORT and
    /// REWARD, the helper columns added for filtering are removed again, and the rows left are
    /// those whose REWARD text is not empty.
    /// </summary>
    static public DataTable GetApplicablePromotions (Int64 AccountId, Boolean VirtualMode, DataTable _dt, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      // The key lets Rows.Find match each queried row back to the caller's row by promotion id.
      _dt.PrimaryKey = new DataColumn[] { _dt.Columns["PM_PROMOTION_ID"] };

      _sb = new StringBuilder ();

      _sb.AppendLine (" SELECT   PM_PROMOTION_ID                                                ");
      _sb.AppendLine ("        , PM_CREDIT_TYPE                                                 ");
      // MIN_CASH_IN takes the smaller of the minimum and the regular cash-in, and
      // MIN_CASH_IN_REWARD takes the reward belonging to that same threshold; for example a
      // minimum of 100 and a cash-in of 50 give 50 paired with PM_CASH_IN_REWARD.
      _sb.AppendLine ("        , CASE WHEN PM_MIN_CASH_IN > PM_CASH_IN THEN PM_CASH_IN          ");
      _sb.AppendLine ("               ELSE PM_MIN_CASH_IN                                       ");
      _sb.AppendLine ("          END AS MIN_CASH_IN                                             ");
      _sb.AppendLine ("        , CASE WHEN PM_MIN_CASH_IN > PM_CASH_IN                          ");
      _sb.AppendLine ("               THEN PM_CASH_IN_REWARD                                    ");
      _sb.AppendLine ("               ELSE PM_MIN_CASH_IN_REWARD                                ");
      _sb.AppendLine ("          END AS MIN_CASH_IN_REWARD                                      ");
      // REWARD starts as an empty string, so rows for which ComputeReward writes nothing are
      // caught by the final REWARD = '' filter and removed.
      _sb.AppendLine ("        , ''  AS REWARD                                                  ");
      // The EXCLUDE_ prefix keeps this column out of the caller's table; it is only read from the
      // query result to choose the SORT value.
      _sb.AppendLine ("        , PM_WON_LOCK AS EXCLUDE_WON_LOCK                                ");
      // Placeholder only; the real SORT value is derived per row in the switch below.
      _sb.AppendLine ("        , 0           AS SORT                                            ");
      _sb.AppendLine ("        , PM_TYPE                                                        ");

      // For the gift credit type each of these reward columns is forced to 1, so a gift promotion
      // can never meet the all-zero reward test that removes rows; for other types the larger of
      // the reward and its minimum is taken, e.g. 0 and 5 give 5.
      _sb.AppendLine ("        , CASE  WHEN PM_CREDIT_TYPE = @pCreditTypeGift THEN 1            ");
      _sb.AppendLine ("                ELSE (CASE  WHEN PM_SPENT_REWARD > PM_MIN_SPENT_REWARD   ");
      _sb.AppendLine ("                            THEN PM_SPENT_REWARD                         ");
      _sb.AppendLine ("                            ELSE PM_MIN_SPENT_REWARD END)                ");
      _sb.AppendLine ("          END AS SPENT_REWARD                                            ");
      _sb.AppendLine ("        , PM_MIN_SPENT                                                   ");

      _sb.AppendLine ("        , CASE  WHEN PM_CREDIT_TYPE = @pCreditTypeGift THEN 1            ");
      _sb.AppendLine ("                ELSE (CASE WHEN PM_COININ_REWARD > PM_MIN_COININ_REWARD  ");
      _sb.AppendLine ("                      THEN PM_COININ_REWARD                              ");
      _sb.AppendLine ("                      ELSE PM_MIN_COININ_REWARD END)                     ");
      _sb.AppendLine ("          END AS COININ_REWARD                                           ");
      _sb.AppendLine ("        , PM_MIN_COININ                                                  ");

      _sb.AppendLine ("        , CASE  WHEN PM_CREDIT_TYPE = @pCreditTypeGift THEN 1            ");
      _sb.AppendLine ("                ELSE (CASE WHEN PM_POINTS_REWARD > PM_MIN_POINTS_REWARD  ");
      _sb.AppendLine ("                      THEN PM_POINTS_REWARD                              ");
      _sb.AppendLine ("                      ELSE PM_MIN_POINTS_REWARD END)                     ");
      _sb.AppendLine ("          END AS POINTS_REWARD                                           ");
      _sb.AppendLine ("        , PM_MIN_POINTS                                                  ");
      _sb.AppendLine ("   FROM   PROMOTIONS                                                     ");
      // With an empty table no WHERE clause is added and every promotion is read, but no queried
      // row finds a match, so nothing is computed and the table comes back empty.
      if (_dt.Rows.Count > 0)
      {
        var _in_statement = new string[_dt.Rows.Count];

        for (int _idx = 0; _idx < _dt.Rows.Count; _idx++)
        {
          // The ids come from the caller's key column and are written as plain numbers into the IN
          // list.
          _in_statement[_idx] = _dt.Rows[_idx]["PM_PROMOTION_ID"].ToString();
        }

        _sb.AppendLine ("  WHERE   PM_PROMOTION_ID IN ( " + String.Join (", ", _in_statement) + " )");
      }


      // The command runs on the caller's connection inside its transaction, so it sees work done
      // earlier in that same transaction.
      using (SqlCommand sql_cmd = new SqlCommand (_sb.ToString (), SqlTrx.Connection, SqlTrx))
      {
        // Only the gift credit type is a parameter; the id list is already part of the command
        // text.
        sql_cmd.Parameters.Add ("@pCreditTypeGift", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR3;

        System.Collections.Generic.List<DataColumn> _columns_appended;
        DataRow _pr;

        _columns_appended = new System.Collections.Generic.List<DataColumn> ();

        using (DataTable _dt_temporal = new DataTable ())
        {
          // Loading into a separate table gives the query's column types, which are reused when
          // adding matching columns to the caller's table.
          _dt_temporal.Load (sql_cmd.ExecuteReader ());

          foreach (DataColumn _c in _dt_temporal.Columns)
          {
            // Columns the caller already has are never overwritten by the copy loop below; only
            // columns added here are copied, which is why _columns_appended is tracked.
            if (!_c.ColumnName.StartsWith ("EXCLUDE_") && !_dt.Columns.Contains (_c.ColumnName))
            {
              _dt.Columns.Add (_c.ColumnName, _c.DataType);
              _columns_appended.Add (_c);
            }
          }

          foreach (DataRow _dr in _dt_temporal.Rows)
          {
            // Rows returned by the query but absent from the caller's table, possible only when no
            // WHERE filter was applied, are skipped.
            _pr = _dt.Rows.Find (_dr["PM_PROMOTION_ID"]);

            if (_pr != null)
            {
              Boolean _available_promotion;

              _available_promotion = true;

              // Promotion id 0 is exempt from the removal test, still gets its columns filled and
              // a reward computed, and is taken out after the loop.
              if ((Int64)_dr["PM_PROMOTION_ID"] == 0)
              {
                _available_promotion = false;
              }

              // If promotion is Anonymous (or associated to no account) must be showed to all accounts
              if ((PROMOTION_TYPE)_dr["PM_TYPE"] == PROMOTION_TYPE.ANONYMOUS
                || (PROMOTION_TYPE)_dr["PM_TYPE"] == PROMOTION_TYPE.CASHIER
                || (PROMOTION_TYPE)_dr["PM_TYPE"] == PROMOTION_TYPE.TERMINAL)
              {
                _available_promotion = false;
              }

              // Only promotions that are neither id 0 nor anonymous, cashier or terminal go
              // through the removal test; the others keep their row whatever their rewards are.
              if (_available_promotion)
              {
                // A row is dropped when it offers no reward at all, or when it needs a positive
                // cash-in; with MIN_CASH_IN at 50 the row goes even if its rewards are set, and
                // continue skips the column copy and ComputeReward for it.
                if (((Decimal)_dr["MIN_CASH_IN_REWARD"] == 0 && (Decimal)_dr["SPENT_REWARD"] == 0 && (Decimal)_dr["COININ_REWARD"] == 0 && (Decimal)_dr["POINTS_REWARD"] == 0)
                  || (_dr["MIN_CASH_IN"] != DBNull.Value && (Decimal)_dr["MIN_CASH_IN"] > 0))
                {
                  _dt.Rows.Remove (_pr);
                  continue;
                }
              }

              foreach (DataColumn _c in _columns_appended)
              {
                // Every added column receives the queried value except SORT, whose value is
                // derived.
                switch (_c.ColumnName)
                {
                  // PM_WON_LOCK IS NOT NULL -> 2 | GIFT -> PM_MIN_SPENT | DEFAULT -> PM_CREDIT_TYPE
                  case "SORT":
                    // A non-null won lock takes precedence over the credit type, so a gift
                    // promotion with a won lock still sorts as 2.
                    if (!_dr.IsNull ("EXCLUDE_WON_LOCK"))
                    {
                      _pr[_c.ColumnName] = 2;
                    }
                    else
                    {
                      if ((ACCOUNT_PROMO_CREDIT_TYPE)_dr["PM_CREDIT_TYPE"] == ACCOUNT_PROMO_CREDIT_TYPE.NR3)
                      {
                        _pr[_c.ColumnName] = _dr["PM_MIN_SPENT"];
                      }
                      else
                      {
                        _pr[_c.ColumnName] = _dr["PM_CREDIT_TYPE"];
                      }
                    }
                    break;

                  default:
                    _pr[_c.ColumnName] = _dr[_c.ColumnName];
                    break;
                }
              }

              // ComputeReward writes the REWARD text into the caller's row; it runs only for rows
              // that survived the removal test.
              ComputeReward (AccountId, VirtualMode, _pr, SqlTrx);
            }
          }

          // Remove the received promotion with PM_PROMOTION_ID 0.
          _pr = _dt.Rows.Find (0);
          // The id 0 row was processed like the others above and is only taken out here, after
          // every queried row has been handled.
          if (_pr != null)
            _dt.Rows.Remove (_pr);

        } // using datatable
      } // using SqlCommand

      // The sort applies only to DefaultView; _dt.Rows keeps its order, and callers such as
      // GeneratePromotionsTypeGift order rows with their own Select.
      _dt.DefaultView.Sort = "SORT,PM_NAME";

      // Each column named here exists at this point, either from the caller or added above, so the
      // removals find it; SORT, REWARD and PM_CREDIT_TYPE stay, and EXCLUDE_WON_LOCK was never
      // added.
      _dt.Columns.Remove ("MIN_CASH_IN");
      _dt.Columns.Remove ("MIN_CASH_IN_REWARD");
      _dt.Columns.Remove ("SPENT_REWARD");
      _dt.Columns.Remove ("PM_TYPE");
      _dt.Columns.Remove ("PM_MIN_SPENT");
      _dt.Columns.Remove ("COININ_REWARD");
      _dt.Columns.Remove ("PM_MIN_COININ");
      _dt.Columns.Remove ("POINTS_REWARD");
      _dt.Columns.Remove ("PM_MIN_POINTS");

      const String _delete = "REWARD";
      // Select returns an array, so removing rows while looping over it does not disturb the
      // enumeration; empty REWARD marks rows where ComputeReward found no positive reward, left
      // early or failed.
      foreach (DataRow _dr in _dt.Select (_delete + " = ''"))
      {
        _dt.Rows.Remove (_dr);
      }

      return _dt;
    }

    /// <summary>
    /// Calculate reward for promotion associate to this account
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="Dr">DataRow of promotion will be updated</param>
    /// <param name="SqlTransac"></param>
    private static void ComputeReward (Int64 AccountId, bool VirtualMode, DataRow Dr, SqlTransaction SqlTransac)
    {
      DataTable _flags_active;
      Currency _spent;
      Currency _cash_in;
      Int32 _num_tokens;
      Promotion.TYPE_PROMOTION_DATA _promo_data;
      Currency _daily_remaining_spent;
      Currency _daily_remaining_cash_in;
      Currency _daily_remaining_coin_cash;
      Currency _daily_remaining_points;
      Currency _reward;
      Currency _won_lock;
      Currency _spent_used;
      String _reward_tokens;
      Int64 _promotion_id;
      ACCOUNT_PROMO_CREDIT_TYPE _credit_type;

      // REWARD receives a non-empty text only when a positive reward with a handled credit type is
      // found.
      _reward_tokens = "";

      try
      {
        // To check if account has promotion's restrictions flags active to know if they deserve awards.
        _flags_active = null;
        // In virtual mode the flag check and per-terminal remaining amounts are skipped, so the
        // applicability check runs with null flags and every daily remaining amount at zero.
        if (!VirtualMode)
        {
          if (!GetActiveFlags (AccountId, SqlTransac, out _flags_active))
          {
            // An account whose flags cannot be read leaves REWARD untouched, so the row keeps its
            // empty text and is dropped.
            return;
          }
        }

        _spent = 0;
        _cash_in = 0;
        _num_tokens = 0;

        _daily_remaining_spent = 0;
        _daily_remaining_cash_in = 0;
        _daily_remaining_coin_cash = 0;
        _daily_remaining_points = 0;
        // Both casts require the row to hold a non-null promotion id and credit type.
        _promotion_id = (Int64)Dr["PM_PROMOTION_ID"];
        _credit_type = (ACCOUNT_PROMO_CREDIT_TYPE)Dr["PM_CREDIT_TYPE"];

        _promo_data = new TYPE_PROMOTION_DATA ();

        // When the promotion data cannot be read, the reward text written below is the empty
        // string.
        if (ReadPromotionData (SqlTransac, _promotion_id, _promo_data))
        {
          if (!VirtualMode)
          {
            // Remaining amounts are computed for this promotion id, whereas ValidatePromotion
            // passes 0 to AccountRemainingDataPerTerminal.
            CaculateDataByTerminal (AccountRemainingDataPerTerminal (AccountId, SqlTransac, _promotion_id), _promo_data, _promotion_id, out _daily_remaining_spent, out _daily_remaining_cash_in, out _daily_remaining_coin_cash, out _daily_remaining_points, SqlTransac);
          }

          // The returned status is ignored here; only the reward out value decides whether text is
          // written.
          CheckPromotionApplicable (SqlTransac, _promotion_id, AccountId, true, _flags_active,
                                    ref _spent, ref _cash_in,
                                    _daily_remaining_spent, _daily_remaining_cash_in, _daily_remaining_coin_cash, _daily_remaining_points,
                                    ref _num_tokens, ref _promo_data, out _reward, out _won_lock, out _spent_used,
                                    WGDB.Now, (DataTable) null, true);

          // A zero or negative reward leaves the text empty, which later removes the row.
          if (_reward > 0)
          {
            switch (_credit_type)
            {
              case ACCOUNT_PROMO_CREDIT_TYPE.NR3:
                // The text is the reward's ToString form followed by a suffix for the credit type;
                // the gift type gets GIFT.
                _reward_tokens = String.Format ("{0} {1}", _reward.ToString (), "GIFT");
                break;
              case ACCOUNT_PROMO_CREDIT_TYPE.NR:
              case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
                _reward_tokens = String.Format ("{0} {1}", _reward.ToString (), "NR");
                break;
              case ACCOUNT_PROMO_CREDIT_TYPE.RE:
                _reward_tokens = String.Format ("{0} {1}", _reward.ToString (), "RE");
                break;
              case ACCOUNT_PROMO_CREDIT_TYPE.POINT:
                // Point rewards go through SqlMoney into Points so they print in the points format
                // instead of as currency.
                _reward_tokens = String.Format ("{0} {1}", ((Points)_reward.SqlMoney).ToString (), "PT");
                break;
              case ACCOUNT_PROMO_CREDIT_TYPE.FREE_PLAY:
                _reward_tokens = String.Format ("{0} {1}", _reward.ToString (), "FP");
                break;
              default:
                // Any other credit type returns before REWARD is assigned, so the row keeps its
                // empty text and is removed.
                return;
            }
          }
        }

        // Reached on every path that did not return early, including an empty text when no
        // positive reward was found.
        Dr["REWARD"] = _reward_tokens;
      }
      catch (Exception ex)
      {
        // Exceptions are logged and swallowed, leaving REWARD as it was, so one failing promotion
        // does not stop the others from being processed.
        Log.Exception (ex);
      }

    } // ComputeReward

    /// <summary>
    /// Generate all the promotions of type gift that the currently beneficiary is valid and includes these gift in the account
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="SqlTransac"></param>
    /// <returns></returns>
    public static Boolean GeneratePromotionsTypeGift (Int64 AccountId, SqlTransaction SqlTransac)
    {
      // The empty terminal name is used by the system cashier session lookup when no usable
      // cashier session exists.
      return GeneratePromotionsTypeGift (AccountId, "", SqlTransac);
    }

    /// <summary>
    /// Awards every gift promotion the account currently qualifies for. It exits with success when
    /// gift promotions are off or the account has no recent play session, builds the candidate
    /// list, and for each candidate validates it, creates a redeemable-gift operation and assigns
    /// the gift. A failure for one promotion is logged and the loop moves on; only an exception
    /// returns false. All database work uses the caller's transaction.
    /// </summary>
    public static Boolean GeneratePromotionsTypeGift (Int64 AccountId, String TerminalName, SqlTransaction SqlTransac)
    {
      DataTable _apl_promo;
      List<ACCOUNT_PROMO_CREDIT_TYPE> lfltr;
      PROMOTION_STATUS status;
      DataTable _errors;
      Currency _reward;
      Currency _won_lock;
      Currency _unitary_reward;
      Currency _spent_used;
      Int32 _dummy_qty;
      Int64 _promo_id;
      Int64 _operation_id;

      CashierSessionInfo _session_info;

      // The filter limits the candidate list to the gift credit type.
      lfltr = new List<ACCOUNT_PROMO_CREDIT_TYPE> () { ACCOUNT_PROMO_CREDIT_TYPE.NR3 };
      _errors = new DataTable ();
      // Passed by ref to ValidatePromotion as its minimum cash-in quantity.
      _dummy_qty = 1;
      _session_info = null;

      try
      {

        //Promotions of type gift will not be processed.
        if (!PromotionsCreditTypeGift (SqlTransac))
        {
          // Returning true here means nothing had to be done, so callers see the same result as
          // after a completed run.
          return true;
        }

        // Without a finished play session since the configured lower limit no gift is processed,
        // and success is still reported.
        if (!GetRemainingDataPerTerminal (AccountId, SqlTransac))
        {
          return true;
        }


        //Get list with applicable promotions for "Any" promotion kind.
        _apl_promo = GetApplicablePromotionList (AccountId, Resource.String ("STR_FRM_AMOUNT_INPUT_002"), lfltr, WELVOLIA.CommonA.Misc.PromotionKind.Any, out status, SqlTransac, ref _errors, false, 0, true, true);

        // The second pass leaves only rows with a computed REWARD, each carrying a SORT value.
        _apl_promo = GetApplicablePromotions (AccountId, false, _apl_promo, SqlTransac);

        // Rows run by descending SORT, which for gift rows is 2 when a won lock exists and the
        // minimum spent otherwise, then by name.
        foreach (DataRow _dr in _apl_promo.Select ("", "SORT DESC, PM_NAME"))
        {
          _promo_id = (Int64)_dr["PM_PROMOTION_ID"];

          // Validation runs per promotion inside the loop, so it reads database changes made by
          // gifts already assigned earlier in this transaction.
          status = ValidatePromotion (AccountId, _promo_id, false, 0, 0, true, SqlTransac, out _reward, out _won_lock, out _unitary_reward, out _spent_used, ref _dummy_qty);

          switch (status)
          {
            // A reduced reward is still accepted; every other status skips the promotion with a
            // warning.
            case PROMOTION_STATUS.PROMOTION_OK:
            case PROMOTION_STATUS.PROMOTION_REDUCED_REWARD:
              break;
            default:
              Log.Warning ("GeneratePromotionsTypeGift:: Failed validate promotion. PromoId: " + _promo_id + " AccountId: " + AccountId + " PromoStatus: " + status);

              continue;
          }

          // The session is resolved once, on the first promotion that passes validation, and
          // reused for the rest.
          if (_session_info == null)
          {
            // The current cashier session is used only when present, with a positive id and not
            // opened through the API; otherwise the system user's session for TerminalName is
            // taken.
            if ( CommonCashierInformation.CashierSessionInfo () != null
              && CommonCashierInformation.CashierSessionInfo ().CashierSessionId > 0 
              && !CommonCashierInformation.CashierSessionInfo ().IsSessionFromApi)
            {
              _session_info = CommonCashierInformation.CashierSessionInfo ();
            }
            else
            { 
              _session_info = Cashier.GetSystemCashierSessionInfo (Bralavia.Enums.GU_USER_TYPE.SYS_SYSTEM, SqlTransac, TerminalName);
            }
          }

          {
            // The operation records the promotion id and the won lock from validation; its id
            // links the account promotion, movements and vouchers created afterwards.
            var _request = WELVOLIA.Common.OperationsBusiness.CommonOperationsFactory.Create (_session_info.CashierSessionId)
                                                                                 .Create (OperationCode.PROMOTION_REDEEMABLE_GIFT, AccountId, _session_info.CashierSessionId, 0, 0, _promo_id, 0, _won_lock, 0, 0, 0, string.Empty);


            var _response = WELVOLIA.Common.OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger()).OperationsBusinessLogic.InsertOperation(_request, SqlTransac);
            _operation_id = _response.DataOut;

            // On failure no gift is assigned for this promotion and the loop continues with the
            // next one.
            if (!_response.Success)
            {
              Log.Warning ("GeneratePromotionsTypeGift:: Failed create operation. PromoId: " + _promo_id + " AccountId: " + AccountId);

              continue;
            }
          }
          // The spent used from validation is passed so the assignment can update the promotion's
          // spent counters when it is positive.
          if (!AsignPromotionGift (_session_info, AccountId, _promo_id, _operation_id, _spent_used, SqlTransac))
          {
            Log.Warning ("GeneratePromotionsTypeGift:: Failed create Gift instance. PromoId: " + _promo_id + " AccountId: " + AccountId);

            continue;
          }
        } // foreach
      }
      catch (Exception _ex)
      {
        // Any exception ends the whole run with false, including promotions not yet reached.
        Log.Exception (_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Generate all the promotions of type gift Without Requeriments that the currently beneficiary is valid and includes these gift in the account
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="TerminalName"></param>
    /// <param name="SqlTransac"></param>
    /// <returns></returns>
    public static Boolean GeneratePromotionsTypeGiftWithoutRequirement (Int64 AccountId, String TerminalName, SqlTransaction SqlTransac)
    {
      DataTable _apl_promo;
      List<ACCOUNT_PROMO_CREDIT_TYPE> lfltr;
      PROMOTION_STATUS status;
      DataTable _errors;
      Currency _reward;
      Currency _won_lock;
      Currency _unitary_reward;
      Currency _spent_used;
      Int32 _dummy_qty;
      Int64 _promo_id;
      Int64 _operation_id;

      CashierSessionInfo _session_info;

      // Follows the same steps as GeneratePromotionsTypeGift, but gates on
      // PromotionsCreditTypeGiftWithoutRequirement, does not require a recent play session, and
      // passes false instead of true as the last argument of GetApplicablePromotionList.
      lfltr = new List<ACCOUNT_PROMO_CREDIT_TYPE> () { ACCOUNT_PROMO_CREDIT_TYPE.NR3 };
      _errors = new DataTable ();
      _dummy_qty = 1;
      _session_info = null;

      try
      {

        //Promotions of type gift Without Requeriments will not be processed.
        if (!PromotionsCreditTypeGiftWithoutRequirement (SqlTransac))
        {
          return true;
        }

        //Get list with applicable promotions for "Any" promotion kind.
        _apl_promo = GetApplicablePromotionList (AccountId, Resource.String ("STR_FRM_AMOUNT_INPUT_002"), lfltr, WELVOLIA.CommonA.Misc.PromotionKind.Any, out status, SqlTransac, ref _errors, false, 0, true, false);

        _apl_promo = GetApplicablePromotions (AccountId, false, _apl_promo, SqlTransac);

        foreach (DataRow _dr in _apl_promo.Select ("", "SORT DESC, PM_NAME"))
        {
          _promo_id = (Int64)_dr["PM_PROMOTION_ID"];

          status = ValidatePromotion (AccountId, _promo_id, false, 0, 0, true, SqlTransac, out _reward, out _won_lock, out _unitary_reward, out _spent_used, ref _dummy_qty);

          switch (status)
          {
            case PROMOTION_STATUS.PROMOTION_OK:
            case PROMOTION_STATUS.PROMOTION_REDUCED_REWARD:
              break;
            default:
              // The warnings reuse the GeneratePromotionsTypeGift prefix, so log entries from both
              // methods read the same.
              Log.Warning("GeneratePromotionsTypeGift:: Failed validate promotion. PromoId: " + _promo_id + " AccountId: " + AccountId + " PromoStatus: " + status);

              continue;
          }

          if (_session_info == null)
          {
            if ((CommonCashierInformation.CashierSessionInfo() != null)
              && (CommonCashierInformation.CashierSessionInfo().CashierSessionId > 0)
              && !CommonCashierInformation.CashierSessionInfo().IsSessionFromApi)
            {
              _session_info = CommonCashierInformation.CashierSessionInfo();
            }
            else
            {
              _session_info = Cashier.GetSystemCashierSessionInfo(Bralavia.Enums.GU_USER_TYPE.SYS_SYSTEM, SqlTransac, TerminalName);
            }
          }


          {
            var _request = WELVOLIA.Common.OperationsBusiness.CommonOperationsFactory.Create (_session_info.CashierSessionId)
                                                                                 .Create (OperationCode.PROMOTION_REDEEMABLE_GIFT, AccountId, _session_info.CashierSessionId, 0, 0, _promo_id, 0, _won_lock, 0, 0, 0, string.Empty);


            var _response = WELVOLIA.Common.OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger()).OperationsBusinessLogic.InsertOperation(_request, SqlTransac);
            _operation_id = _response.DataOut;

            if (!_response.Success)
            {
              Log.Warning("GeneratePromotionsTypeGift:: Failed create operation. PromoId: " + _promo_id + " AccountId: " + AccountId);

              continue;
            }
          }

          if (!AsignPromotionGift (_session_info, AccountId, _promo_id, _operation_id, _spent_used, SqlTransac))
          {
            Log.Warning("GeneratePromotionsTypeGift:: Failed create Gift instance. PromoId: " + _promo_id + " AccountId: " + AccountId);

            continue;
          }

        } // foreach
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Convenience overload that opens its own DB_TRX and discards every out value, returning only
    /// the status; the minimum cash-in quantity starts at 0.
    /// </summary>
    public static PROMOTION_STATUS ValidatePromotion (Int64 AccountId, Int64 PromoId, bool VirtualMode, Currency InputAmount, Int32 NumTokens, bool ValidateAmount)
    {
      Currency _reward;
      Currency _won_lock;
      Currency _unitary_reward;
      Currency _spent_used;
      Int32 _qty_for_min_cash_in = 0;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        return Promotion.ValidatePromotion ( AccountId, PromoId, VirtualMode, InputAmount, NumTokens, ValidateAmount, _db_trx.SqlTransaction, out _reward, out _won_lock, out _unitary_reward, out _spent_used, ref _qty_for_min_cash_in);
      }
    }
    
    /// <summary>
    /// Reads the promotion, checks account flags and per-terminal remaining amounts unless in
    /// virtual mode, and takes the status from CheckPromotionApplicable. The outs are zeroed first
    /// so every exit returns defined values; an exception yields PROMOTION_GENERIC_ERROR with
    /// whatever values were set before it.
    /// </summary>
    public static PROMOTION_STATUS ValidatePromotion (Int64 AccountId
                                                             , Int64 PromoId
                                                             , bool VirtualMode
                                                             , Currency InputAmount
                                                             , Int32 NumTokens
                                                             , bool ValidateAmount
                                                             , SqlTransaction SqlTransac
                                                             , out Currency Reward
                                                             , out Currency WonLock
                                                             , out Currency UnitaryReward
                                                             , out Currency SpentUsed
                                                             , ref Int32 QuantityForMinCashIn)
    {
      Currency _tmp_spent;
      Currency _tmp_coin_in;
      Currency _tmp_points;
      Currency _tmp_cash_in;
      Promotion.TYPE_PROMOTION_DATA _promo_data;
      Currency _daily_remaining_spent;
      Currency _daily_remaining_cash_in;
      Currency _daily_remaining_coin_cash;
      Currency _daily_remaining_points;
      Currency _to_check_amount;
      Currency _tmp_amount;
      Int32    _num_tokens;

      DateTime _now;
      PROMOTION_STATUS _promo_status;

      Boolean _found;
      DataTable _flags_active;

      _tmp_spent = 0;
      _tmp_coin_in = 0;
      _tmp_points = 0;
      _tmp_cash_in = 0;
      Reward = 0;
      WonLock = 0;
      UnitaryReward = 0;
      SpentUsed = 0;

      // The input amount is copied into two locals because CheckPromotionApplicable takes both by
      // ref; it can reassign them without touching InputAmount.
      _to_check_amount = InputAmount;
      _tmp_amount = InputAmount;
      _num_tokens = NumTokens;
      _daily_remaining_spent = 0;
      _daily_remaining_cash_in = 0;
      _daily_remaining_coin_cash = 0;
      _daily_remaining_points = 0;
      // One timestamp is read and passed for both time arguments, so the check sees a single
      // instant.
      _now = WGDB.Now;

      _promo_status = PROMOTION_STATUS.PROMOTION_OK;

      try
      {
        _promo_data = new Promotion.TYPE_PROMOTION_DATA ();

        _found = ReadPromotionData (SqlTransac, PromoId, _promo_data);
        if (!_found)
        {
          Log.Error ("ValidatePromotion. Promotion not found: " + PromoId + ".");

          return PROMOTION_STATUS.PROMOTION_NOT_FOUND;
        }

        // The default unitary reward is the minimum cash-in reward, replaced below for anonymous
        // or spent, coin-in or points based promotions.
        UnitaryReward = _promo_data.min_cash_in_reward;

        // To check if account has promotion's restrictions flags active to know if they deserve awards.
        _flags_active = null;
        if (!VirtualMode)
        {
          if (!GetActiveFlags (AccountId, SqlTransac, out _flags_active))
          {
            // Unreadable flags report the account as blocked, and the remaining amounts are never
            // computed.
            return PROMOTION_STATUS.PROMOTION_ACCT_BLOCKED;
          }

          // Promotion id 0 goes to AccountRemainingDataPerTerminal here, while PromoId goes to
          // CaculateDataByTerminal.
          CaculateDataByTerminal (AccountRemainingDataPerTerminal (AccountId, SqlTransac, 0), _promo_data, PromoId, out _daily_remaining_spent, out _daily_remaining_cash_in, out _daily_remaining_coin_cash, out _daily_remaining_points, SqlTransac);
        }

        _promo_status = CheckPromotionApplicable (SqlTransac, PromoId, AccountId, ValidateAmount, _flags_active,
                                                  ref _to_check_amount, ref _tmp_amount,
                                                  _daily_remaining_spent, _daily_remaining_cash_in, _daily_remaining_coin_cash, _daily_remaining_points,
                                                  ref _num_tokens, ref _promo_data,
                                                  out _tmp_spent, out _tmp_coin_in, out _tmp_cash_in, out _tmp_points,
                                                  _now, _now, ref QuantityForMinCashIn, (DataTable) null, true);

        // For example a promotion with spent_reward 5 and min_cash_in_reward 20 reports the
        // check's first out amount as unitary reward instead of 20.
        if (_promo_data.type == PROMOTION_TYPE.ANONYMOUS || _promo_data.min_spent_reward > 0 || _promo_data.spent_reward > 0 || _promo_data.min_coinin_reward > 0 || _promo_data.coinin_reward > 0 || _promo_data.min_points_reward > 0 || _promo_data.points_reward > 0)
        {
          // For anonymous requires, min_cash_in_reward has no meaning so we return the reward asociated with min/max spent reward or points
          UnitaryReward = _tmp_spent;
        }

        // The check's outs map by position: the first gives Reward, the second WonLock, the third
        // SpentUsed; the fourth is not returned.
        Reward = _tmp_spent;
        WonLock = _tmp_coin_in;
        SpentUsed = _tmp_cash_in;
      }
      catch (Exception _e)
      {
        Log.Exception (_e);

        _promo_status = PROMOTION_STATUS.PROMOTION_GENERIC_ERROR;
      }

      return _promo_status;
    } 

    /// <summary>
    /// Returns true when the account has at least one finished slot or gaming-table play session
    /// since the lower limit; false when none exists or the query throws.
    /// </summary>
    private static Boolean GetRemainingDataPerTerminal (Int64 AccountId, SqlTransaction SqlTransac)
    {
      Int32 _promo_days_before_today;
      DateTime _playing_session_lower_limit;
      StringBuilder _sb;

      try
      {
        // Get Important GP's
        if (!Int32.TryParse (WELVOLIA.CommonA.Misc.ReadGeneralParams ("Cashier", "Promotions.HoursBeforeTodayOpening", SqlTransac), out _promo_days_before_today))
        {
          // A missing or unparsable general parameter means 0, so the lower limit is exactly
          // today's opening.
          _promo_days_before_today = 0;
        }

        _sb = new StringBuilder ();
        // Slot sessions also need spent remaining above zero, gaming-table sessions do not; both
        // exclude virtual cashier and virtual terminal accounts and accounts at holder level 0,
        // with a null level counted as 0.
        _sb.AppendLine (@"
          SELECT TOP 1 1
          FROM 
          (
            SELECT TOP 1  ps_play_session_id PLAY_SESSION_ID
            FROM PLAY_SESSIONS                                          
            LEFT JOIN ACCOUNTS ON AC_ACCOUNT_ID = PS_ACCOUNT_ID         
            WHERE PS_FINISHED >=  @pLowerLimitDatetime                   
              AND PS_STATUS <> 0                                        
              AND PS_SPENT_REMAINING > 0                                
              AND AC_TYPE NOT IN (@pVirtualCashier, @pVirtualTerminal)  
              AND PS_ACCOUNT_ID = @pAccountId                           
              AND ISNULL(AC_HOLDER_LEVEL, 0) <> @pAnonymous 
    
            UNION ALL 

            SELECT TOP 1 GTPS_PLAY_SESSION_ID PLAY_SESSION_ID
            FROM GT_PLAY_SESSIONS
            LEFT JOIN ACCOUNTS ON AC_ACCOUNT_ID = GTPS_ACCOUNT_ID
            WHERE GTPS_FINISHED >= @pLowerLimitDatetime      
            AND GTPS_STATUS <> 0
            AND AC_TYPE NOT IN (@pVirtualCashier, @pVirtualTerminal)  
            AND GTPS_ACCOUNT_ID = @pAccountId        
            AND ISNULL(AC_HOLDER_LEVEL, 0) <> @pAnonymous 
          ) AS A
        ");

        // The parameter is subtracted in hours; for example an opening at 08:00 with the parameter
        // at 24 gives 08:00 of the previous day.
        _playing_session_lower_limit = WELVOLIA.CommonA.Misc.TodayOpening ().AddHours (-1 * _promo_days_before_today);

        using (SqlCommand _cmd = new SqlCommand (_sb.ToString (), SqlTransac.Connection, SqlTransac))
        {
          _cmd.Parameters.Add ("@pLowerLimitDatetime", SqlDbType.DateTime).Value = _playing_session_lower_limit;
          _cmd.Parameters.Add ("@pVirtualCashier", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_CASHIER;
          _cmd.Parameters.Add ("@pVirtualTerminal", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_TERMINAL;
          _cmd.Parameters.Add ("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add ("@pAnonymous", SqlDbType.Int).Value = 0;

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader ())
          {
            // The first row answers the question, so the loop returns on its first read.
            while (_sql_reader.Read ())
            {
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return false;
    }

    /// <summary>
    /// Assigns one gift promotion to the account under an existing operation: it loads tax splits
    /// and the account, adds the promotion to a pending table, runs a zero-amount recharge that
    /// applies it with movements, sets the operation balance, optionally builds vouchers, and
    /// creates the gift instance. Any failing step returns false and leaves earlier writes to the
    /// caller's transaction.
    /// </summary>
    public static Boolean AsignPromotionGift(CashierSessionInfo SessionInfo, Int64 AccountId, Int64 PromoId, Int64 OperationId, Currency SpentUsed, SqlTransaction SqlTrx)
    {
      CardData _card_data;
      RechargeInputParameters _recharge_input;
      RechargeOutputParameters _recharge_output;
      AccountPromotion _promotion_instance;
      DataTable _pending_promotions_table;
      AccountMovementsTable _account_movements;
      CashierMovementsTable _cashier_movements;
      String _created_string;
      Int32 _voucher_on_promotion_awarded;
      Bralavia.Taxes.Application.BusinessLayer.Split.Dtos.TypeSplitsDto _splits;
      ResponseDto<Bralavia.Taxes.Application.BusinessLayer.Split.Dtos.TypeSplitsDto> _splits_response;
      Bralavia.Taxes.Application.Controllers.Interfaces.ISplitController _split_controller;
      Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherBuilderPromoLostDto _voucher_params;
      ArrayList _vouchers;

      MultiPromos.AccountBalance _cashier_balance_dummy;

      _created_string = String.Empty;

      _card_data = new CardData ();
      _promotion_instance = new AccountPromotion ();
      _pending_promotions_table = AccountPromotion.CreateAccountPromotionTable ();
      _vouchers = new ArrayList ();

      _split_controller = new Bralavia.Taxes.Application.Controllers.SplitController (Log.GetLogger ());
      _splits_response = _split_controller.SplitBusinessLogic.ReadSplitParameters ();

      // A split loading failure stops the assignment before any write; the splits are only used by
      // the voucher builder below.
      if (!_splits_response.Success)
      {
        Log.Error ("AsignPromotion. Split loading failed. ");

        return false;
      }

      _splits = _splits_response.DataOut;

      if (!CardData.DB_CardGetAllData (AccountId, _card_data, SqlTrx))
      {
        Log.Error ("AsignPromotion. Account loading failed.");

        return false;
      }

      // Recharge parameters must be created before movement datatables
      _recharge_input = new RechargeInputParameters ();
      // Vouchers are not generated by the recharge itself; they are built separately below when
      // the general parameter asks for them, and the card counts as paid at price 0.
      _recharge_input.NoMoney = false;
      _recharge_input.GenerateVouchers = false;
      _recharge_input.AccountId = _card_data.AccountId;
      _recharge_input.AccountLevel = _card_data.PlayerTracking.CardLevel;
      _recharge_input.ExternalTrackData = _card_data.TrackData;
      _recharge_input.VoucherAccountInfo = _card_data.VoucherAccountInfo ();
      _recharge_input.CardPaid = true;
      _recharge_input.CardPrice = 0;

      _account_movements = new AccountMovementsTable (SessionInfo);
      _cashier_movements = new CashierMovementsTable (SessionInfo);

      // The promotion is read into the AccountPromotion instance that AddPromotionToAccount and
      // CreateGiftInstance use.
      if (!ReadPromotionData (SqlTrx, PromoId, _promotion_instance))
      {
        return false;
      }

      // Add selected promotion to pending promotions
      if (!AccountPromotion.AddPromotionToAccount ((Int64)OperationId,
                                                    AccountId,
                                                    _card_data.PlayerTracking.CardLevel,
                                                    0,   // balance_to_spend
                                                    0,   // points_to_spend
                                                    true, //use balance
                                                    SpentUsed,
                                                    _promotion_instance, _pending_promotions_table))
      {
        return false;
      }

      // Update NumX if promotion has a related rule. 
      if ((SpentUsed > 0) && (!UpdateSpentUsedInPromotion (SpentUsed, _card_data.AccountId, _promotion_instance, SqlTrx, out _created_string)))
      {
        // The text filled by UpdateSpentUsedInPromotion is appended to the log; the update is
        // attempted only when SpentUsed is positive.
        Log.Error ("Promotion.AsignPromotionGift:: UpdateSpentUsedInPromotion " + _created_string);

        return false;
      }

      // The recharge with amount 0 applies the pending promotions table, fills both movement
      // tables and returns the account promotion id needed by CreateGiftInstance.
      if (!Accounts.DB_Recharge((Int64)OperationId,
                                  _recharge_input,
                                  0,
                                  _pending_promotions_table,
                                  _account_movements,
                                  _cashier_movements,
                                  WELVOLIA.CommonA.Misc.RechargeTerminalType.Unknown,
                                  SqlTrx,
                                  out _recharge_output))
      {
        Log.Error ("Promotion.AsignPromotionGift:: Accounts.DB_Recharge");

        return false;
      }

      // Movements are saved only after a successful recharge, within the caller's transaction.
      _account_movements.Save (SqlTrx);
      _cashier_movements.Save (SqlTrx);

      _cashier_balance_dummy = new MultiPromos.AccountBalance ();

      // Defaults to 0, so no vouchers; any positive value builds them, and exactly 1 sets the flag
      // passed to the builder to true.
      _voucher_on_promotion_awarded = GeneralParam.GetInt32 ("Cashier.Voucher", "VoucherOnPromotionAwarded", 0);

      // An empty balance is recorded for the operation.
      if (!WELVOLIA.Common.OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger()).OperationsBusinessLogic.SetOperationBalanceTito(OperationId, _cashier_balance_dummy, SqlTrx))
      {
        return false;
      }

      if (_voucher_on_promotion_awarded > 0)
      {
        _voucher_params = new WELVOLIA.Common.VoucherBusinessLogic.Factories.VoucherBuilderPromoLostFactory ().Create (OperationId,
                                                                                                                 PrintMode.Print,
                                                                                                                 OperationCode.PROMOTION_REDEEMABLE_GIFT,
                                                                                                                 _card_data.VoucherAccountInfo (),
                                                                                                                 AccountId,
                                                                                                                 _splits,
                                                                                                                 _voucher_on_promotion_awarded == 1,
                                                                                                                 _pending_promotions_table,
                                                                                                                 true,
                                                                                                                 null,
                                                                                                                 SqlTrx);

        if (!Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherBuilder.PromoLost (_voucher_params, SqlTrx, out _vouchers))
        {
          return false;
        }

        foreach (Bralavia.Vouchers.Application.VoucherBusinessLogics.Voucher _voucher in _vouchers)
        {
          // A voucher that fails to save is only logged; the assignment continues and can still
          // return true.
          if (!_voucher.Save (_voucher_params.OperationId, SqlTrx))
          {
            Log.Warning ("Promotion.AsignPromotionGift:: Error saving voucher.");
          }
        }
      }

      // Uses the account promotion id produced by DB_Recharge, so this step must follow the
      // recharge.
      if (!CreateGiftInstance (_card_data, _promotion_instance, SessionInfo, OperationId, _recharge_output.AccountPromotionId, SqlTrx))
      {
        Log.Error ("Promotion.AsignPromotionGift:: CreateGiftInstance");

        return false;
      }

      return true;
    }
    } // Promotion
} // WELVOLIA.Common
