// MultiPromos (part): the TITO steps of a play session: its promotions moved to the machine at the start and
// back at the end, their cost, the ticket, cash and tax meters of PLAY_SESSIONS and their read-back.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using Bralavia.Logger;
using AccountBalance = WELVOLIA.Common.MultiPromos.AccountBalance;

namespace WELVOLIA.CommonA
{
  public static partial class MultiPromos
  {
    //------------------------------------------------------------------------------
    // PURPOSE: The start of a session in a TITO site: the balance of each listed active promotion
    //          (ACP_UNIQUE_ID, ACP_CREDIT_TYPE, ACP_BALANCE) goes to the machine, so it is taken off the
    //          promotion, which is linked to the play session. The amounts taken must be the promotional
    //          parts of PlayableBalance (the sums of the same rows); the account itself is debited by the caller.
    //          Only promotions of the session opened on TerminalId (PS_TERMINAL_ID) are moved. TransactionId is
    //          logged only: no column of ACCOUNT_PROMOTIONS names a transaction (Trx_UpdateAccountInSession keeps it).
    //
    public static Boolean Trx_TITO_UpdateAccountPromotionBalance(Int64 AccountId,
                                                                 AccountBalance PlayableBalance,
                                                                 Int32 TerminalId,
                                                                 Int64 PlaySessionId,
                                                                 Int64 TransactionId,
                                                                 DataTable ActivePromotions,
                                                                 SqlTransaction Trx)
    {
      StringBuilder _sb;
      Decimal _balance;
      // The redeemable balances of the rows that were sent to the machine are summed here, so the
      // total can be checked against PlayableBalance after the loop.
      Decimal _taken_re;
      // The not redeemable balances (NR1, NR2 and NR3) are summed here. It starts at 0, so an
      // empty ActivePromotions table leaves both sums at 0.
      Decimal _taken_nr;

      _taken_re = 0;
      _taken_nr = 0;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   ACCOUNT_PROMOTIONS                            ");
        // The whole listed balance is subtracted, not a part of it. A row that was updated at the
        // start of the session should therefore end at 0, unless the stored balance changed after
        // ActivePromotions was read.
        _sb.AppendLine("    SET   ACP_BALANCE         = ACP_BALANCE - @pBalance ");
        _sb.AppendLine("        , ACP_PLAY_SESSION_ID = @pPlaySessionId         ");
        _sb.AppendLine("        , ACP_UPDATED         = GETDATE()               ");
        _sb.AppendLine("  WHERE   ACP_UNIQUE_ID       = @pUniqueId              ");
        _sb.AppendLine("    AND   ACP_ACCOUNT_ID      = @pAccountId             ");
        _sb.AppendLine("    AND   ACP_STATUS          = @pStatusActive          ");
        // The EXISTS test ties the update to a session opened on TerminalId. If PlaySessionId
        // belongs to another terminal, no row matches, and the check on the row count turns that
        // into a false return.
        _sb.AppendLine("    AND   EXISTS ( SELECT   1                           ");
        _sb.AppendLine("                     FROM   PLAY_SESSIONS               ");
        _sb.AppendLine("                    WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId ");
        _sb.AppendLine("                      AND   PS_TERMINAL_ID     = @pTerminalId ) ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // @pBalance and @pUniqueId are added with no value because they change for each
          // promotion. One command is reused for every row, and the other parameters stay fixed.
          _sql_cmd.Parameters.Add("@pBalance", SqlDbType.Money);
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          _sql_cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt);
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.ACTIVE;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          foreach (DataRow _promo in ActivePromotions.Rows)
          {
            // A NULL balance counts as 0. The update still runs for that row, so the promotion is
            // linked to the session with nothing taken.
            _balance = _promo.IsNull("ACP_BALANCE") ? 0 : Convert.ToDecimal(_promo["ACP_BALANCE"]);

            // Convert.ToInt32 on a NULL or non-numeric credit type throws. The catch below then
            // logs the exception and the method returns false.
            switch ((ACCOUNT_PROMO_CREDIT_TYPE)Convert.ToInt32(_promo["ACP_CREDIT_TYPE"]))
            {
              case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
              case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
              case ACCOUNT_PROMO_CREDIT_TYPE.NR3:
                _taken_nr += _balance;
                break;

              case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE:
                _taken_re += _balance;
                break;

              // The continue skips the update as well as the sums. Such rows keep their balance,
              // stay unlinked from the session and are left out of the final comparison.
              default:
                // Other credits (points, ...) are not sent to the machine
                continue;
            }

            // Both per-row values are set just before the command runs. Any row that reaches this
            // point has already been added to one of the two sums.
            _sql_cmd.Parameters["@pBalance"].Value = _balance;
            _sql_cmd.Parameters["@pUniqueId"].Value = Convert.ToInt64(_promo["ACP_UNIQUE_ID"]);

            // Zero rows are updated when the promotion is not active, belongs to another account,
            // or the session is not on TerminalId. Updates already run for earlier rows stay in
            // Trx; what happens to them is up to the caller's transaction.
            if (_sql_cmd.ExecuteNonQuery() != 1)
            {
              Log.Error(String.Format("Trx_TITO_UpdateAccountPromotionBalance: promotion not updated. UniqueId: {0}, AccountId: {1}, PlaySessionId: {2}, TerminalId: {3}",
                                      _promo["ACP_UNIQUE_ID"], AccountId, PlaySessionId, TerminalId));

              return false;
            }
          }
        }

        // The decimal comparison must be exact. For example, NR rows of 10 and 5 and one
        // redeemable row of 20 give 15 NR and 20 RE, so PlayableBalance must hold
        // PromoNotRedeemable 15 and PromoRedeemable 20, or false is returned after every update
        // has run.
        if (_taken_re != PlayableBalance.PromoRedeemable || _taken_nr != PlayableBalance.PromoNotRedeemable)
        {
          Log.Error(String.Format("Trx_TITO_UpdateAccountPromotionBalance: promotions ({0} RE, {1} NR) differ from the playable balance {2}. AccountId: {3}, TerminalId: {4}, TransactionId: {5}",
                                  _taken_re, _taken_nr, PlayableBalance, AccountId, TerminalId, TransactionId));

          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception, from SQL or from converting a column, is logged and swallowed. The caller
        // sees only the false return below.
        Log.Exception(_ex);
      }

      return false;
    } // Trx_TITO_UpdateAccountPromotionBalance

    //------------------------------------------------------------------------------
    // PURPOSE: The end of an account session in a TITO site: the not redeemable credit the machine gives
    //          back goes onto the account's active NR promotions of the session, each up to its initial
    //          balance in the order they were given; what is left goes onto the last one.
    //          TransactionId is 0 for every caller and no column links a promotion to a transaction: it is logged only.
    //
    public static Boolean Trx_TITO_UploadPromoNR_OnEndSession(Int32 TerminalId, Int64 AccountId, Int64 PlaySessionId, Int64 TransactionId,
                                                              Decimal PromoNotRedeemable, SqlTransaction Trx)
    {
      StringBuilder _sb;
      List<Int64> _ids;
      // _room runs parallel to _ids: the entry at each index is how much that promotion can take
      // back before it is back at its initial balance.
      List<Decimal> _room;
      Decimal _left;
      Decimal _add;

      // With nothing to give back, or a negative amount, the method returns true without touching
      // the database.
      if (PromoNotRedeemable <= 0)
      {
        return true;
      }

      _ids = new List<Int64>();
      _room = new List<Decimal>();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("   SELECT   ACP_UNIQUE_ID                                                   ");
        // The room is the initial balance minus the current one, with NULL read as 0. For example,
        // a promotion given with 30 that now holds 5 has room for 25.
        _sb.AppendLine("          , ISNULL(ACP_INI_BALANCE, 0) - ISNULL(ACP_BALANCE, 0)             ");
        _sb.AppendLine("     FROM   ACCOUNT_PROMOTIONS                                              ");
        _sb.AppendLine("    WHERE   ACP_ACCOUNT_ID      = @pAccountId                               ");
        _sb.AppendLine("      AND   ACP_PLAY_SESSION_ID = @pPlaySessionId                           ");
        _sb.AppendLine("      AND   ACP_STATUS          = @pStatusActive                            ");
        _sb.AppendLine("      AND   ACP_CREDIT_TYPE    IN (@pCreditNR1, @pCreditNR2, @pCreditNR3)   ");
        // Ascending ACP_UNIQUE_ID sets the order in which the credit is spread. It also makes the
        // highest id the last one, and the last one takes any excess.
        _sb.AppendLine(" ORDER BY   ACP_UNIQUE_ID ASC                                               ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          _sql_cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.ACTIVE;
          _sql_cmd.Parameters.Add("@pCreditNR1", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR1;
          _sql_cmd.Parameters.Add("@pCreditNR2", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR2;
          _sql_cmd.Parameters.Add("@pCreditNR3", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR3;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _ids.Add(_reader.GetInt64(0));
              // A negative room, where the current balance is above the initial one, is clamped to
              // 0. Such a promotion takes nothing unless it is the last in the list.
              _room.Add(Math.Max(0, _reader.GetDecimal(1)));
            }
          }
        }

        // This returns true, not false: having no matching promotion is a logged warning, not a
        // failure, and the session end goes on.
        if (_ids.Count == 0)
        {
          // The credit stays on the account balance only: no promotion of the session can hold it
          Log.Warning(String.Format("Trx_TITO_UploadPromoNR_OnEndSession: no NR promotion in the session for {0}. AccountId: {1}, PlaySessionId: {2}, TerminalId: {3}, TransactionId: {4}",
                                    PromoNotRedeemable, AccountId, PlaySessionId, TerminalId, TransactionId));

          return true;
        }

        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   ACCOUNT_PROMOTIONS                            ");
        _sb.AppendLine("    SET   ACP_BALANCE   = ISNULL(ACP_BALANCE, 0) + @pAdd ");
        _sb.AppendLine("        , ACP_UPDATED   = GETDATE()                     ");
        // The update filters only on the unique id. The ids come from the select above, run in the
        // same transaction, so they already satisfy the account, session, status and credit type
        // filters.
        _sb.AppendLine("  WHERE   ACP_UNIQUE_ID = @pUniqueId                    ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAdd", SqlDbType.Money);
          _sql_cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt);

          // _left starts at the full amount to give back and goes down by each amount added. The
          // loop ends early once it reaches 0.
          _left = PromoNotRedeemable;
          for (Int32 _idx = 0; _idx < _ids.Count && _left > 0; _idx++)
          {
            // Every promotion but the last gets at most its room, and the last gets everything
            // left. For example, with rooms 10, 0 and 5 and 18 to give back, the first gets 10,
            // the second is skipped and the third gets 8, which is above its room of 5.
            _add = (_idx == _ids.Count - 1) ? _left : Math.Min(_left, _room[_idx]);
            // A zero amount, meaning a promotion with no room before the last, runs no update.
            // That way a skipped row never fails the row-count check.
            if (_add <= 0)
            {
              continue;
            }

            _sql_cmd.Parameters["@pAdd"].Value = _add;
            _sql_cmd.Parameters["@pUniqueId"].Value = _ids[_idx];

            // A count other than 1 means the row was not found by its id. Amounts already added to
            // earlier promotions stay in Trx.
            if (_sql_cmd.ExecuteNonQuery() != 1)
            {
              Log.Error(String.Format("Trx_TITO_UploadPromoNR_OnEndSession: promotion not updated. UniqueId: {0}, PlaySessionId: {1}, TransactionId: {2}", _ids[_idx], PlaySessionId, TransactionId));

              return false;
            }

            // The amount is subtracted only after a successful update, so _left always equals the
            // credit not yet placed on any promotion.
            _left -= _add;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // The exception is logged and swallowed, and the method returns false.
        Log.Exception(_ex);
      }

      return false;
    } // Trx_TITO_UploadPromoNR_OnEndSession

    //------------------------------------------------------------------------------
    // PURPOSE: The end of an account session: the active NR promotions of the session that went to the
    //          machine and came back with no balance are exhausted (the session's links are freed after,
    //          by Trx_UnlinkPromotionsInSession). TransactionId (0 for every caller) is logged only: no column of
    //          ACCOUNT_PROMOTIONS names a transaction.
    //
    public static Boolean Trx_TITO_RemoveDownloadedPromoNR_OnEndSession(Int64 PlaySessionId, Int64 TransactionId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   ACCOUNT_PROMOTIONS                                            ");
        _sb.AppendLine("    SET   ACP_STATUS          = @pStatusExhausted                       ");
        _sb.AppendLine("        , ACP_UPDATED         = GETDATE()                               ");
        _sb.AppendLine("  WHERE   ACP_PLAY_SESSION_ID = @pPlaySessionId                         ");
        _sb.AppendLine("    AND   ACP_STATUS          = @pStatusActive                          ");
        _sb.AppendLine("    AND   ACP_CREDIT_TYPE    IN (@pCreditNR1, @pCreditNR2, @pCreditNR3) ");
        // The test is on the balance stored at this point. It should run after
        // Trx_TITO_UploadPromoNR_OnEndSession, because a promotion that was refilled there no
        // longer qualifies. NULL counts as 0, so a promotion with a NULL balance is exhausted too.
        _sb.AppendLine("    AND   ISNULL(ACP_BALANCE, 0) <= 0                                   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pStatusExhausted", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.EXHAUSTED;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          _sql_cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.ACTIVE;
          _sql_cmd.Parameters.Add("@pCreditNR1", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR1;
          _sql_cmd.Parameters.Add("@pCreditNR2", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR2;
          _sql_cmd.Parameters.Add("@pCreditNR3", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR3;

          // The row count is ignored. A session with no NR promotion at 0 updates nothing and
          // still returns true.
          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Unlike the other methods, this one logs its parameters before the exception, since the
        // command itself carries no per-row detail.
        Log.Error(String.Format("Trx_TITO_RemoveDownloadedPromoNR_OnEndSession: PlaySessionId: {0}, TransactionId: {1}", PlaySessionId, TransactionId));
        Log.Exception(_ex);
      }

      return false;
    } // Trx_TITO_RemoveDownloadedPromoNR_OnEndSession

    //------------------------------------------------------------------------------
    // PURPOSE: The cost of the NR promotions played in a TITO session: the cashable tickets out above the
    //          redeemable cash in (what the promotion turned into cash) adds to the redeemable cost of the
    //          session's last NR promotion played (as Trx_SetRedeemableCostOfPromotionNRE).
    //
    public static Boolean Trx_TITO_UpdatePromoNRCost(Int64 PlaySessionId, Decimal TicketOutCashable, Decimal RedeemableCashIn, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Decimal _cost;

      // The cost is what the cashable tickets out exceed the redeemable cash in by. For example,
      // 150 in tickets out against 100 cash in gives 50; 80 out against 100 in gives -20, so no
      // cost.
      _cost = TicketOutCashable - RedeemableCashIn;
      // A zero or negative cost returns true without any database work, so the cost is never
      // reduced.
      if (_cost <= 0)
      {
        return true;
      }

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   ACCOUNT_PROMOTIONS                                                      ");
        _sb.AppendLine("    SET   ACP_REDEEMABLE_COST = ISNULL(ACP_REDEEMABLE_COST, 0) + @pCost           ");
        _sb.AppendLine("        , ACP_UPDATED         = GETDATE()                                         ");
        // The subquery takes the NR promotion with the highest unique id in the session, with no
        // filter on status. An exhausted promotion can therefore still receive the cost.
        _sb.AppendLine("  WHERE   ACP_UNIQUE_ID = ( SELECT   TOP 1 ACP_UNIQUE_ID                          ");
        _sb.AppendLine("                              FROM   ACCOUNT_PROMOTIONS                           ");
        _sb.AppendLine("                             WHERE   ACP_PLAY_SESSION_ID = @pPlaySessionId        ");
        _sb.AppendLine("                               AND   ACP_CREDIT_TYPE IN (@pCreditNR1, @pCreditNR2, @pCreditNR3) ");
        _sb.AppendLine("                          ORDER BY   ACP_UNIQUE_ID DESC )                         ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // @pCost is already known to be positive here. ISNULL in the SET makes the first cost
          // added to a row start from 0.
          _sql_cmd.Parameters.Add("@pCost", SqlDbType.Money).Value = _cost;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          _sql_cmd.Parameters.Add("@pCreditNR1", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR1;
          _sql_cmd.Parameters.Add("@pCreditNR2", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR2;
          _sql_cmd.Parameters.Add("@pCreditNR3", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR3;

          // A session that played no NR promotion has no cost to carry
          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_TITO_UpdatePromoNRCost

    //------------------------------------------------------------------------------
    // PURPOSE: The TITO meters the machine reports at the end of the session (its totals) are stored on
    //          the session: tickets in and out, the cash in (coins and bills), hopper, dispenser, drop and cancelled.
    //
    public static Boolean Trx_PlaySessionTITOSetMeters(Int64 PlaySessionId,
                                                       Decimal TicketInPromoNr,
                                                       Decimal TicketInPromoRe,
                                                       Decimal TicketInCashable,
                                                       Decimal TicketOutCashable,
                                                       Decimal TicketOutPromoNr,
                                                       Decimal CashInTotal,
                                                       Decimal PaidFromHopper,
                                                       Decimal BillsDispensed,
                                                       Decimal TotalDrop,
                                                       Decimal TotalCancelled,
                                                       Decimal CashInCoins,
                                                       Decimal CashInBills,
                                                       SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   PLAY_SESSIONS                                 ");
        _sb.AppendLine("    SET   PS_RE_TICKET_IN        = @pTicketInCashable   ");
        _sb.AppendLine("        , PS_PROMO_RE_TICKET_IN  = @pTicketInPromoRe    ");
        _sb.AppendLine("        , PS_PROMO_NR_TICKET_IN  = @pTicketInPromoNr    ");
        _sb.AppendLine("        , PS_RE_TICKET_OUT       = @pTicketOutCashable  ");
        _sb.AppendLine("        , PS_PROMO_NR_TICKET_OUT = @pTicketOutPromoNr   ");
        _sb.AppendLine("        , PS_TOTAL_CASH_IN       = @pCashInTotal        ");
        _sb.AppendLine("        , PS_CASH_IN_COINS       = @pCashInCoins        ");
        _sb.AppendLine("        , PS_CASH_IN_BILLS       = @pCashInBills        ");
        _sb.AppendLine("        , PS_PAID_FROM_HOPPER    = @pPaidFromHopper     ");
        _sb.AppendLine("        , PS_BILLS_DISPENSED     = @pBillsDispensed     ");
        _sb.AppendLine("        , PS_TOTAL_DROP          = @pTotalDrop          ");
        _sb.AppendLine("        , PS_TOTAL_CANCELLED     = @pTotalCancelled     ");
        _sb.AppendLine("  WHERE   PS_PLAY_SESSION_ID     = @pPlaySessionId      ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTicketInCashable", SqlDbType.Money).Value = TicketInCashable;
          _sql_cmd.Parameters.Add("@pTicketInPromoRe", SqlDbType.Money).Value = TicketInPromoRe;
          _sql_cmd.Parameters.Add("@pTicketInPromoNr", SqlDbType.Money).Value = TicketInPromoNr;
          _sql_cmd.Parameters.Add("@pTicketOutCashable", SqlDbType.Money).Value = TicketOutCashable;
          _sql_cmd.Parameters.Add("@pTicketOutPromoNr", SqlDbType.Money).Value = TicketOutPromoNr;
          _sql_cmd.Parameters.Add("@pCashInTotal", SqlDbType.Money).Value = CashInTotal;
          _sql_cmd.Parameters.Add("@pCashInCoins", SqlDbType.Money).Value = CashInCoins;
          _sql_cmd.Parameters.Add("@pCashInBills", SqlDbType.Money).Value = CashInBills;
          _sql_cmd.Parameters.Add("@pPaidFromHopper", SqlDbType.Money).Value = PaidFromHopper;
          _sql_cmd.Parameters.Add("@pBillsDispensed", SqlDbType.Money).Value = BillsDispensed;
          _sql_cmd.Parameters.Add("@pTotalDrop", SqlDbType.Money).Value = TotalDrop;
          _sql_cmd.Parameters.Add("@pTotalCancelled", SqlDbType.Money).Value = TotalCancelled;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          // The meters overwrite the stored columns rather than add to them, so each call replaces
          // the earlier totals. Exactly one updated row means the session exists; any other count
          // falls through to the error log and a false return.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        // This is reached only when the update ran but did not hit exactly one row. An exception
        // goes to the catch instead.
        Log.Error(String.Format("Trx_PlaySessionTITOSetMeters: play session not updated. PlaySessionId: {0}", PlaySessionId));
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_PlaySessionTITOSetMeters

    //------------------------------------------------------------------------------
    // PURPOSE: The tax withheld on the session's cash out (its total, as the TITO meters) on the session.
    //
    public static Boolean Trx_PlaySessionSetTaxMeters(Int64 PlaySessionId, Decimal TaxOut, SqlTransaction Trx)
    {
      try
      {
        // PS_TAX_OUT is overwritten, not added to. Calling this twice with the same session keeps
        // only the last TaxOut.
        using (SqlCommand _sql_cmd = new SqlCommand("UPDATE PLAY_SESSIONS SET PS_TAX_OUT = @pTaxOut WHERE PS_PLAY_SESSION_ID = @pPlaySessionId", Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTaxOut", SqlDbType.Money).Value = TaxOut;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          // A count other than 1 means no session has that id. The method then logs and returns
          // false.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        Log.Error(String.Format("Trx_PlaySessionSetTaxMeters: play session not updated. PlaySessionId: {0}", PlaySessionId));
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_PlaySessionSetTaxMeters

    //------------------------------------------------------------------------------
    // PURPOSE: The meters a TITO session stored, back into the end of the session (the release of an
    //          inactive session, which has no machine to report them): its TITO meters, played and won
    //          meters, and the credit found and remaining in the machine.
    //          Redeemable in is the cash in and the cashable tickets in; redeemable out the cashable tickets,
    //          hopper, dispenser and cancelled credits; promotional in and out their tickets.
    //
    public static Boolean Trx_GetPlaySessionTITOSessionMeters(Int64 PlaySessionId, WELVOLIA.Common.MultiPromos.EndSessionInput EndParams, SqlTransaction Trx)
    {
      StringBuilder _sb;
      WELVOLIA.Common.MultiPromos.TITOSessionMeters _tito;
      WELVOLIA.Common.MultiPromos.PlayedWonMeters _meters;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   ISNULL(PS_RE_TICKET_IN, 0)          ");   // 0
        _sb.AppendLine("        , ISNULL(PS_PROMO_RE_TICKET_IN, 0)    ");   // 1
        _sb.AppendLine("        , ISNULL(PS_PROMO_NR_TICKET_IN, 0)    ");   // 2
        _sb.AppendLine("        , ISNULL(PS_RE_TICKET_OUT, 0)         ");   // 3
        _sb.AppendLine("        , ISNULL(PS_PROMO_NR_TICKET_OUT, 0)   ");   // 4
        _sb.AppendLine("        , ISNULL(PS_CASH_IN_COINS, 0)         ");   // 5
        _sb.AppendLine("        , ISNULL(PS_CASH_IN_BILLS, 0)         ");   // 6
        _sb.AppendLine("        , ISNULL(PS_PAID_FROM_HOPPER, 0)      ");   // 7
        _sb.AppendLine("        , ISNULL(PS_BILLS_DISPENSED, 0)       ");   // 8
        _sb.AppendLine("        , ISNULL(PS_TOTAL_DROP, 0)            ");   // 9
        _sb.AppendLine("        , ISNULL(PS_TOTAL_CANCELLED, 0)       ");   // 10
        _sb.AppendLine("        , ISNULL(PS_TAX_OUT, 0)               ");   // 11
        // Columns 12 to 15 are not wrapped in ISNULL. A NULL in any of them makes the conversion
        // below throw, and the catch then returns false.
        _sb.AppendLine("        , PS_PLAYED_COUNT                     ");   // 12
        _sb.AppendLine("        , PS_PLAYED_AMOUNT                    ");   // 13
        _sb.AppendLine("        , PS_WON_COUNT                        ");   // 14
        _sb.AppendLine("        , PS_WON_AMOUNT                       ");   // 15
        _sb.AppendLine("        , ISNULL(PS_REDEEMABLE_PLAYED, 0)     ");   // 16
        _sb.AppendLine("        , ISNULL(PS_HANDPAYS_CC_AMOUNT, 0)    ");   // 17
        _sb.AppendLine("        , ISNULL(PS_HANDPAYS_JKP_AMOUNT, 0)   ");   // 18
        _sb.AppendLine("        , ISNULL(PS_FUN_PLAYS_AMOUNT, 0)      ");   // 19
        _sb.AppendLine("        , ISNULL(PS_RE_FOUND_IN_EGM, 0)       ");   // 20
        _sb.AppendLine("        , ISNULL(PS_NR_FOUND_IN_EGM, 0)       ");   // 21
        _sb.AppendLine("        , ISNULL(PS_RE_REMAINING_IN_EGM, 0)   ");   // 22
        _sb.AppendLine("        , ISNULL(PS_NR_REMAINING_IN_EGM, 0)   ");   // 23
        _sb.AppendLine("   FROM   PLAY_SESSIONS                       ");
        _sb.AppendLine("  WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // A missing session returns false before anything is assigned, so EndParams is left as
            // the caller passed it.
            if (!_reader.Read())
            {
              Log.Error(String.Format("Trx_GetPlaySessionTITOSessionMeters: play session not found. PlaySessionId: {0}", PlaySessionId));

              return false;
            }

            _tito = new WELVOLIA.Common.MultiPromos.TITOSessionMeters();
            _tito.TicketInCashable = _reader.GetDecimal(0);
            _tito.TicketInPromoRe = _reader.GetDecimal(1);
            _tito.TicketInPromoNr = _reader.GetDecimal(2);
            _tito.TicketOutCashable = _reader.GetDecimal(3);
            _tito.TicketOutPromoNr = _reader.GetDecimal(4);
            // Only the coins and bills are read. PS_TOTAL_CASH_IN, which
            // Trx_PlaySessionTITOSetMeters stores, is not selected here.
            _tito.CashIn.CashInCoins = _reader.GetDecimal(5);
            _tito.CashIn.CashInBills = _reader.GetDecimal(6);
            _tito.PaidFromHopper = _reader.GetDecimal(7);
            _tito.BillsDispensed = _reader.GetDecimal(8);
            _tito.TotalDrop = _reader.GetDecimal(9);
            _tito.TotalCancelled = _reader.GetDecimal(10);
            // The tax comes from the column that Trx_PlaySessionSetTaxMeters writes. It goes into
            // the CashOut part of the TITO meters.
            _tito.CashOut.TaxOut = _reader.GetDecimal(11);

            // The redeemable cash in is the CashIn total plus the cashable tickets in. For
            // example, 100 in cash and 20 in tickets give 120.
            _tito.RedeemableCashIn = _tito.CashIn.CashInTotal + _tito.TicketInCashable;
            _tito.PromoReCashIn = _tito.TicketInPromoRe;
            _tito.PromoNrCashIn = _tito.TicketInPromoNr;
            // For example, tickets out of 50, hopper 10, dispensed 0 and cancelled 5 give a
            // redeemable cash out of 65. The total drop is read but not added here.
            _tito.RedeemableCashOut = _tito.TicketOutCashable + _tito.PaidFromHopper + _tito.BillsDispensed + _tito.TotalCancelled;
            _tito.PromoNrCashOut = _tito.TicketOutPromoNr;

            _meters = new WELVOLIA.Common.MultiPromos.PlayedWonMeters();
            // Convert.ToInt64 accepts whatever integer type the count column has. A DBNull value
            // makes it throw.
            _meters.PlayedCount = Convert.ToInt64(_reader[12]);
            _meters.PlayedAmount = _reader.GetDecimal(13);
            _meters.WonCount = Convert.ToInt64(_reader[14]);
            _meters.WonAmount = _reader.GetDecimal(15);
            _meters.PlayedReedemable = _reader.GetDecimal(16);
            _meters.HandpaysCancelledCreditsAmount = _reader.GetDecimal(17);
            _meters.JackpotAmount = _reader.GetDecimal(18);
            _meters.FunCredit = _reader.GetDecimal(19);

            // EndParams is filled in place and only after every value is read. The caller gets the
            // meters through this object, not through the Boolean.
            EndParams.TitoSessionMeters = _tito;
            EndParams.Meters = _meters;
            // The middle argument of both balances is always 0. The first takes the RE column and
            // the third the NR column, for the credit found in the machine and the credit
            // remaining in it.
            EndParams.FoundInEgm = new AccountBalance(_reader.GetDecimal(20), 0, _reader.GetDecimal(21));
            EndParams.RemainingInEgm = new AccountBalance(_reader.GetDecimal(22), 0, _reader.GetDecimal(23));
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_GetPlaySessionTITOSessionMeters

    //------------------------------------------------------------------------------
    // PURPOSE: A session that leaves the open (or abandoned) status is queued for the grouping of its game
    //          play (PLAY_SESSIONS_TO_GROUP), as the finished session is queued for the theoretical win.
    //
    public static Boolean Trx_InsertAgroupGamePlaySession(Int64 PlaySessionId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   PLAY_SESSIONS_TO_GROUP  ");
        _sb.AppendLine("             ( PSG_PLAY_SESSION_ID     ");
        _sb.AppendLine("             , PSG_INSERTED )          ");
        _sb.AppendLine("      VALUES ( @pPlaySessionId         ");
        _sb.AppendLine("             , GETDATE() )             ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          // The insert adds one row per call and checks nothing, so calling it twice for the same
          // session queues it twice unless a table constraint rejects the second row. In that case
          // the exception is caught and the method returns false.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        Log.Error(String.Format("Trx_InsertAgroupGamePlaySession: play session not queued. PlaySessionId: {0}", PlaySessionId));
      }
      catch (Exception _ex)
      {
        // Exceptions are logged and swallowed, as in every method here, leaving the caller to act
        // on the false return.
        Log.Exception(_ex);
      }

      return false;
    } // Trx_InsertAgroupGamePlaySession
  } // MultiPromos
}
