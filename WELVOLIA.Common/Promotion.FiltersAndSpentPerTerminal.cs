/*
 * Promotion eligibility and reward helpers that run inside a caller's SqlTransaction. They cover a
 * cash-in frequency check over past gaming days, sums of remaining spent, played, coin-in and
 * points limited to a promotion's terminal lists, and the reward formula itself. Per-terminal or
 * per-session data comes from AccountRemainingData, called by AccountRemainingDataPerTerminal or
 * UpdateSpentUsedInPromotion with a PeriodOfStudyDateFilter whose lower limit is today's opening
 * minus a configured number of hours. Consuming spent spreads an amount over the rows of such a
 * table, then writes the deltas to PLAY_SESSIONS or ACCOUNT_OPERATIONS, each update applying only
 * while enough remaining spent exists. Birthday and created-account filters are packed into one
 * int as four bytes and unpacked by matching Decode methods.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.CommonA;
using WELVOLIA.CommonA.DataDesign;
using System.Data.SqlTypes;
using WELVOLIA.CommonA.TITA_Service;
using System.Data.SqlClient;
using WELVOLIA.Common.ExpendituresOrDeposits;
using Microsoft.SqlServer.Server;
using WELVOLIA.Common.Models.WWP;
using System.Resources;
using Bralavia.Logger;
using Bralavia.Promotions.Application.Controllers.Interfaces;
using WELVOLIA.Common.Filters.Interfaces;
using Bralavia.Promotions.Application.BusinessLayer.Dtos;
using Bralavia.Enums.Legacy.Account;
using Bralavia.Enums.Legacy.Accounts;
using Bralavia.Enums.Legacy.Games;
using Bralavia.Enums.Legacy.Promotions;
using Bralavia.Constants.Account;
using Bralavia.Constants.Legacy.Account;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Draws;
using Bralavia.Constants.Legacy.Promotions;
using CreditLineOperations = Bralavia.Constants.Account.ReasonText;
using OperationCode = WELVOLIA.Common.OperationCode;
using TransferENUM = Bralavia.Enums.Transfer;
using Bralavia.Accounts.Application.Controllers.Interfaces;
using WELVOLIA.CommonA;
using Bralavia.Promotions.Application.Reports.Promotions;

namespace WELVOLIA.Common
{
  public partial class Promotion
  {
    /// <summary>
    /// Checks whether the account made enough qualifying cash-ins on enough distinct gaming days
    /// within the last LastDays days before today's opening. Returns true when the filter is off
    /// and false on any database error, after logging it.
    /// </summary>
    static bool IsFrequencyAllowed(Int64 AccountId, PROMOTION_FREQUENCY_FILTER FrequencyFilter, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      // LastDays of zero means no frequency filter, so the account passes without a query.
      if (FrequencyFilter.LastDays == 0)
      {
        return true;
      }

      try
      {
        _sb = new StringBuilder();
        // The outer query counts the gaming days whose summed cash-in reaches MinCashIn and yields
        // 1 when that count reaches MinDays, else 0.
        _sb.AppendLine("SELECT CASE WHEN (COUNT(*) >= @pMinDays) THEN 1 ELSE 0 END ");
        _sb.AppendLine("FROM ( ");
        _sb.AppendLine("  SELECT   SUM(AO_AMOUNT) DAYLY_CASHIN, ");
        // Each operation goes to a gaming day that starts at the opening time: the opening time
        // moved back to the operation's calendar date, or one day earlier if the operation came
        // before that hour. With opening at 08:00 on day D, a cash-in at 06:00 on D-2 falls in the
        // D-3 bucket and one at 10:00 on D-2 in the D-2 bucket.
        _sb.AppendLine("   CASE WHEN (	AO_DATETIME < DATEADD(day, (DATEDIFF (day, AO_DATETIME,  @pTodayOpening) * -1),  @pTodayOpening))");
        _sb.AppendLine("   THEN");
        _sb.AppendLine("      DATEADD(day, -1, (DATEADD(day, (DATEDIFF (day, AO_DATETIME,  @pTodayOpening) * -1),  @pTodayOpening)))");
        _sb.AppendLine("   ELSE");
        _sb.AppendLine("      DATEADD(day, (DATEDIFF (day, AO_DATETIME,  @pTodayOpening) * -1),  @pTodayOpening)");
        _sb.AppendLine("   END AS NDAYS");
        _sb.AppendLine("   FROM   ACCOUNT_OPERATIONS with(index(IX_ao_code_date_account)) ");
        _sb.AppendLine("   WHERE  AO_ACCOUNT_ID =  @pAccountId ");
        // Only the six cash-in and promotion operation codes bound below count toward a day's
        // total.
        _sb.AppendLine("     AND  AO_CODE IN ( @pOpCashIn, @pOpCashInPromo, @pMBCashIn, @pMBCashInPromo, @pNACashIn, @pNACashInPromo ) ");
        // The window runs from LastDays days before today's opening up to, but not including,
        // today's opening, so cash-ins made today never count.
        _sb.AppendLine("     AND  AO_DATETIME  >= DATEADD (DAY, -@pLastDays, @pTodayOpening) ");
        _sb.AppendLine("     AND  AO_DATETIME  <  @pTodayOpening ");
        _sb.AppendLine("  GROUP BY ");
        // The GROUP BY repeats the bucket expression because SQL Server cannot group by the NDAYS
        // alias defined in the same SELECT.
        _sb.AppendLine("     CASE WHEN (AO_DATETIME < DATEADD(day, (DATEDIFF (day, AO_DATETIME,  @pTodayOpening) * -1),  @pTodayOpening))");
        _sb.AppendLine("     THEN");
        _sb.AppendLine("         DATEADD(day, -1, (DATEADD(day, (DATEDIFF (day, AO_DATETIME,  @pTodayOpening) * -1),  @pTodayOpening)))");
        _sb.AppendLine("     ELSE");
        _sb.AppendLine("         DATEADD(day, (DATEDIFF (day, AO_DATETIME,  @pTodayOpening) * -1),  @pTodayOpening)");
        _sb.AppendLine("     END");
        _sb.AppendLine(") as X ");
        _sb.AppendLine("WHERE DAYLY_CASHIN >= @pMinDailyCashIn ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pMinDays", SqlDbType.Int).Value = FrequencyFilter.MinDays;
          _cmd.Parameters.Add("@pLastDays", SqlDbType.Int).Value = FrequencyFilter.LastDays;
          _cmd.Parameters.Add("@pMinDailyCashIn", SqlDbType.Money).Value = FrequencyFilter.MinCashIn.SqlMoney;
          _cmd.Parameters.Add("@pTodayOpening", SqlDbType.DateTime).Value = Misc.TodayOpening();

          _cmd.Parameters.Add("@pOpCashIn", SqlDbType.Int).Value = OperationCode.CASH_IN;
          _cmd.Parameters.Add("@pOpCashInPromo", SqlDbType.Int).Value = OperationCode.PROMOTION;
          _cmd.Parameters.Add("@pMBCashIn", SqlDbType.Int).Value = OperationCode.MB_CASH_IN;
          _cmd.Parameters.Add("@pMBCashInPromo", SqlDbType.Int).Value = OperationCode.MB_CASH_IN_PROMO;
          _cmd.Parameters.Add("@pNACashIn", SqlDbType.Int).Value = OperationCode.NA_CASH_IN;
          _cmd.Parameters.Add("@pNACashInPromo", SqlDbType.Int).Value = OperationCode.NA_PROMOTION;

          Int32 _ret;
          _ret = 0;
          Object _obj = _cmd.ExecuteScalar();
          if (_obj != null && _obj != DBNull.Value)
          {
            // The CASE expression yields an int, so the scalar unboxes to Int32; a null result
            // leaves _ret at 0 and the method returns false.
            _ret = (Int32)_obj;
          }

          return (_ret == 1);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Totals remaining spent, played, coin-in and points for a promotion from a per-terminal
    /// table. For each of the promotion's three terminal lists set to All, the matching column is
    /// summed over the whole table. For the others, each terminal's links to this promotion in
    /// TERMINAL_GROUPS decide which of its columns are added. Rows are read by position: 0 terminal
    /// id, 1 spent remaining, 2 played, 3 points, 7 GT played.
    /// </summary>
    public static void CaculateDataByTerminal(DataTable remainingSpentPerTerminal, TYPE_PROMOTION_DATA PromoData, Int64 promotionId, out Currency spent, out Currency played, out Currency coinin
                                              , out Currency points, SqlTransaction SqlTrx)
    {
      spent = 0;
      played = 0;
      coinin = 0;
      points = 0;
      TerminalList _terminal_list;
      TerminalList _terminal_list_coinin;
      TerminalList _terminal_list_points;

      _terminal_list = PromoData.terminal_list;
      _terminal_list_coinin = PromoData.terminal_list_coinin;
      _terminal_list_points = PromoData.terminal_list_points;

      // An All spent list sums both spent and played over the whole table here, and the
      // per-terminal pass below then skips its PROMOTION and PROMOTION_EXCLUSIVE links.
      if (_terminal_list.ListType == TerminalList.TerminalListType.All)
      {
        Object _spent = remainingSpentPerTerminal.Compute("SUM(SPENT_REMAINING)", "");
        if (_spent != null && _spent != DBNull.Value)
        {
          spent = (Decimal)_spent;
        }

        Object _played = remainingSpentPerTerminal.Compute("SUM(PLAYED_AMOUNT)", "");
        if (_played != null && _played != DBNull.Value)
        {
          played = (Decimal)_played;
        }
      }

      String _computed_CoinIn_Str;

      _computed_CoinIn_Str = "";
      // For loyalty credit types, coin-in can include table-game play: All sums both played
      // columns, OnlyEGMs only PLAYED_AMOUNT and OnlyGTs only GT_PLAYED_AMOUNT. Other credit types
      // use PLAYED_AMOUNT for all three list types.
      if (_terminal_list_coinin.ListType == TerminalList.TerminalListType.All
        || _terminal_list_coinin.ListType == TerminalList.TerminalListType.OnlyEGMs
        || _terminal_list_coinin.ListType == TerminalList.TerminalListType.OnlyGTs)
      {
        //WIG-1064
        if (PromoData.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.AC_LOYALTY_POINTS
          || PromoData.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.AC_LOYALTY_TO_REDEEM)
        {
          if (_terminal_list_coinin.ListType == TerminalList.TerminalListType.All)
          {
            // GTs and EGMs are separated
            _computed_CoinIn_Str = "SUM(PLAYED_AMOUNT) + SUM(GT_PLAYED_AMOUNT)";
          }
          else if (_terminal_list_coinin.ListType == TerminalList.TerminalListType.OnlyEGMs)
          {
            _computed_CoinIn_Str = "SUM(PLAYED_AMOUNT)";
          }
          else if (_terminal_list_coinin.ListType == TerminalList.TerminalListType.OnlyGTs)
          {
            _computed_CoinIn_Str = "SUM(GT_PLAYED_AMOUNT)";
          }
        }
        else
        {
          _computed_CoinIn_Str = "SUM(PLAYED_AMOUNT)";
        }

        // Compute returns DBNull when the table has no rows, which leaves the output at zero.
        Object _coinin = remainingSpentPerTerminal.Compute(_computed_CoinIn_Str, "");
        if (_coinin != null && _coinin != DBNull.Value)
        {
          coinin = (Decimal)_coinin;
        }
      }

      if (_terminal_list_points.ListType == TerminalList.TerminalListType.All)
      {
        Object _points = remainingSpentPerTerminal.Compute("SUM(POINTS_AMOUNT)", "");
        if (_points != null && _points != DBNull.Value)
        {
          points = (Decimal)_points;
        }
      }


      StringBuilder _sb_terminal_group;

      // The query text is built once and reused for every terminal; it returns the promotion
      // element types that tie that terminal to this promotion.
      _sb_terminal_group = new StringBuilder();
      _sb_terminal_group.AppendLine("  SELECT   TG_ELEMENT_TYPE                                                                 ");
      _sb_terminal_group.AppendLine("    FROM   TERMINAL_GROUPS                                                                 ");
      _sb_terminal_group.AppendLine("   WHERE   TG_TERMINAL_ID = @TerminalId                                                    ");
      _sb_terminal_group.AppendLine("     AND   TG_ELEMENT_ID = @PromotionId                                                    ");
      _sb_terminal_group.AppendLine("     AND   TG_ELEMENT_TYPE IN (@ElementType1, @ElementType2, @ElementType3, @ElementType4) ");

      try
      {
        // One database round trip is made per row of the table.
        foreach (DataRow _row in remainingSpentPerTerminal.Rows)
        {
          String _terminal_id;
          _terminal_id = (String)_row[0];

          DataTable _dt_terminals;
          using (SqlCommand _cmd = new SqlCommand(_sb_terminal_group.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _cmd.Parameters.Add("@TerminalId", SqlDbType.Int).Value = _terminal_id;
            _cmd.Parameters.Add("@PromotionId", SqlDbType.BigInt).Value = promotionId;
            _cmd.Parameters.Add("@ElementType1", SqlDbType.Int).Value = EXPLOIT_ELEMENT_TYPE.PROMOTION;
            _cmd.Parameters.Add("@ElementType2", SqlDbType.Int).Value = EXPLOIT_ELEMENT_TYPE.PROMOTION_EXCLUSIVE;
            _cmd.Parameters.Add("@ElementType3", SqlDbType.Int).Value = EXPLOIT_ELEMENT_TYPE.PROMOTION_COININ;
            _cmd.Parameters.Add("@ElementType4", SqlDbType.Int).Value = EXPLOIT_ELEMENT_TYPE.PROMOTION_POINTS;

            SqlDataReader _rd = _cmd.ExecuteReader();

            _dt_terminals = new DataTable();
            _dt_terminals.Load(_rd);
          }

          // A terminal with no link rows adds nothing to any total.
          if (_dt_terminals.Rows.Count != 0)
          {
            foreach (DataRow _dr in _dt_terminals.Rows)
            {

              // A terminal can have several link types, and each adds its own column, but only to
              // totals whose list is not All.
              switch ((EXPLOIT_ELEMENT_TYPE)_dr[0])
              {
                case EXPLOIT_ELEMENT_TYPE.PROMOTION:
                  if (_terminal_list.ListType != TerminalList.TerminalListType.All)
                  {
                    spent += (Decimal)_row[1];
                  }
                  break;

                case EXPLOIT_ELEMENT_TYPE.PROMOTION_COININ:
                  if (_terminal_list_coinin.ListType != TerminalList.TerminalListType.All)
                  {
                    //WIG-1064
                    if (PromoData.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.AC_LOYALTY_POINTS
            || PromoData.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.AC_LOYALTY_TO_REDEEM)
                    {
                      // For loyalty credit types, the terminal's coin-in also includes its GT
                      // played amount from column 7.
                      coinin += (Decimal)_row[2] + (Decimal)_row[7];
                    }
                    else
                    {
                      coinin += (Decimal)_row[2];
                    }

                  }
                  break;

                case EXPLOIT_ELEMENT_TYPE.PROMOTION_POINTS:
                  if (_terminal_list_points.ListType != TerminalList.TerminalListType.All)
                  {
                    points += (Decimal)_row[3];
                  }
                  break;

                case EXPLOIT_ELEMENT_TYPE.PROMOTION_EXCLUSIVE:
                  if (_terminal_list.ListType != TerminalList.TerminalListType.All)
                  {
                    // An exclusive-promotion link adds the terminal's played amount (column 2) to
                    // played, not to spent.
                    played += (Decimal)_row[2];
                  }
                  break;

                default:
                  break;
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // Errors are logged and passed on to the caller.
        Log.Exception(_ex);
        throw;
      }
    }

    /// <summary>
    /// Per-session variant: each total comes from GetTerminalsSum with the list that governs it.
    /// Played uses the same list as spent, and coin-in reads PLAYED_AMOUNT only.
    /// </summary>
    public static void CalculateDataByTerminal(DataTable remainingSpentPerPlayedSession, TYPE_PROMOTION_DATA PromoData, out Currency spent, out Currency played, out Currency coinin, out Currency points)
    {
      spent = 0;
      played = 0;
      coinin = 0;
      points = 0;

      spent = GetTerminalsSum(PromoData.terminal_list, remainingSpentPerPlayedSession, "SPENT_REMAINING");
      played = GetTerminalsSum(PromoData.terminal_list, remainingSpentPerPlayedSession, "PLAYED_AMOUNT");
      coinin = GetTerminalsSum(PromoData.terminal_list_coinin, remainingSpentPerPlayedSession, "PLAYED_AMOUNT");
      points = GetTerminalsSum(PromoData.terminal_list_points, remainingSpentPerPlayedSession, "POINTS_AMOUNT");
    }

    /// <summary>
    /// Sums one column of the session table over the terminals a list selects. All sums every row;
    /// Listed keeps rows whose TERMINAL_ID is among the list's terminal-group elements; any other
    /// list type keeps the rows not among them. With elements 12 and 15 the filter is TERMINAL_ID
    /// IN (12,15). Returns zero when no row matches.
    /// </summary>
    private static Currency GetTerminalsSum(TerminalList terminalList, DataTable RemainingSpentPerPlayedSession, string columnToCompute)
    {
      Currency _value = 0;
      if (terminalList.ListType == TerminalList.TerminalListType.All)
      {
        Object _spent = RemainingSpentPerPlayedSession.Compute(string.Format("SUM({0})", columnToCompute), "");
        if (_spent != null && _spent != DBNull.Value)
        {
          _value = (Decimal)_spent;
        }
      }
      else
      {
        // Ids are joined unquoted, so the filter compares TERMINAL_ID against the list's Id values
        // as numbers.
        DataTable _list_elements = terminalList.GetElementsList(GROUP_ELEMENT_TYPE.TERMINAL_GROUP);
        string[] _terminals = new string[_list_elements.Rows.Count];
        for (int i = 0; i < _list_elements.Rows.Count; i++)
        {
          _terminals[i] = _list_elements.Rows[i]["Id"].ToString();
        }

        DataView _dataView = new DataView(RemainingSpentPerPlayedSession);
        if (terminalList.ListType == TerminalList.TerminalListType.Listed)
        {
          _dataView.RowFilter = string.Format("TERMINAL_ID IN ({0})", string.Join(",",_terminals));
        }
        else
        {
          _dataView.RowFilter = string.Format("TERMINAL_ID NOT IN ({0})", string.Join(",", _terminals));
        }

        // ToTable copies only the rows that pass the RowFilter, so the SUM covers just the
        // selected terminals.
        Object _spent = _dataView.ToTable().Compute(string.Format("SUM({0})", columnToCompute), "");
        if (_spent != null && _spent != DBNull.Value)
        {
          _value = (Decimal)_spent;
        }
      }

      return _value;
    }

    /// <summary>
    /// Works out a promotion reward from cash-in and tokens. Returns false, with MinCashIn raised
    /// to the promotion minimum, when the cash-in is below it. Otherwise it adds the fixed reward,
    /// the per-step cash-in reward and the token reward, caps the sum and returns true. Example:
    /// min_cash_in_reward 10 with quantity 2, plus cash_in_reward 5 per cash_in 100 with CashIn
    /// 350, and no tokens, give 20 + 15 = 35, cut to 25 if cash_in_max_reward is 25.
    /// </summary>
    static Boolean CalculateReward(ref Currency CashIn
                                 , ref Currency MinCashIn
                                 , ref Int32 NumTokens
                                 , ref TYPE_PROMOTION_DATA PromotionData
                                 , out Currency Reward
                                 , out Currency WonLock
                                 , Int32 quantity_for_min_cash_in
                                 , DataTable unpromotionedRecharges)
    {
      Int32 _loops;
      Currency _reward = 0;

      Reward = 0;
      WonLock = 0;

      // NOTE: MinCashIn should be returned and messagebox shown by cashier if less than PromotionData.min_cash_in
      if ((Decimal)MinCashIn < (Decimal)PromotionData.min_cash_in)
      {
        // Writing the required minimum back through the ref parameter lets the caller report how
        // much cash-in is needed.
        MinCashIn = PromotionData.min_cash_in;

        return false;
      }

      // -------------------------------------------
      // Promotion: Minimum Cash In + x Reward Points
      // -------------------------------------------
      if ((Decimal)PromotionData.min_cash_in_reward > 0 && (Decimal)MinCashIn >= (Decimal)PromotionData.min_cash_in)
      {
        if (unpromotionedRecharges != null)
        {
          quantity_for_min_cash_in = 1; // only first individual recharge will grant min_cash_in_reward
        }
        _reward = _reward + (Decimal)(PromotionData.min_cash_in_reward * quantity_for_min_cash_in);
      }

      // -------------------------------------------
      // Promotion: Minimum Cash In +|- x% of Amount
      // -------------------------------------------
      if ((Decimal)PromotionData.cash_in_reward > 0 && (Decimal)PromotionData.cash_in > 0 && (Decimal)CashIn >= (Decimal)PromotionData.cash_in && (Decimal)MinCashIn >= (Decimal)PromotionData.min_cash_in)
      {
        // The reward is granted per whole multiple of cash_in, with the cast dropping the
        // remainder: CashIn 350 with cash_in 100 gives 3 steps.
        _loops = (Int32)((Decimal)CashIn / (Decimal)PromotionData.cash_in);
        _reward = _reward + (Decimal)PromotionData.cash_in_reward * _loops;
      }

      // -------------------------------------------
      // Promotion: Tokens Fixed Amount 
      // -------------------------------------------
      if ((Decimal)PromotionData.token_reward > 0 && PromotionData.num_tokens > 0 && NumTokens >= PromotionData.num_tokens && (Decimal)MinCashIn >= (Decimal)PromotionData.min_cash_in)
      {
        // Integer division: 7 tokens with num_tokens 3 give 2 rewards.
        _loops = (Int32)NumTokens / PromotionData.num_tokens;
        _reward = _reward + (Decimal)PromotionData.token_reward * _loops;
      }

      // -------------------------------------------
      // Additional promotion limit
      // -------------------------------------------
      if (PromotionData.credit_type != ACCOUNT_PROMO_CREDIT_TYPE.AC_LOYALTY_TO_REDEEM
        && (Decimal)PromotionData.cash_in_max_reward > 0)
      {
        // The cap applies only when cash_in_max_reward is positive, and never to the
        // AC_LOYALTY_TO_REDEEM credit type.
        _reward = Math.Min(_reward, PromotionData.cash_in_max_reward);
      }

      Reward = _reward;
      WonLock = 0;

      if (PromotionData.won_lock_enabled)
      {
        if (PromotionData.won_lock < 0)
        {
          WonLock = -0.0001m;
        }

        // The won-lock amount comes from the promotion's won-lock configuration applied to the
        // final, capped reward.
        WonLock = PromotionData.won_lock_config.CalculateWonlock(_reward);
      }

      return true;
    }  // CalculateReward

    /// <summary>
    ///  Retrieve the reward from a DataTable of promotion related to a account.
    /// </summary>
    /// <param name="DtPromo">DataTable with data promotion related to a account.</param>
    /// <returns>Reward that had the account.</returns>
    public static Decimal RetrieveRewardFromDataTablePromo(DataTable DtPromo)
    {
      try
      {
        // A reward is returned only for exactly one row whose credit type is AC_TO_REDEEM and
        // whose balance is not null. Zero or several rows, another credit type or a null value
        // give 0.
        if (DtPromo != null
            && DtPromo.Rows.Count == 1
            && DtPromo.Rows[0]["ACP_CREDIT_TYPE"] != DBNull.Value
            && (ACCOUNT_PROMO_CREDIT_TYPE)DtPromo.Rows[0]["ACP_CREDIT_TYPE"] == ACCOUNT_PROMO_CREDIT_TYPE.AC_TO_REDEEM
            && DtPromo.Rows[0]["ACP_BALANCE"] != DBNull.Value)
        {
          return (Decimal)DtPromo.Rows[0]["ACP_BALANCE"];
        }

        return 0;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // -1 is reached only when reading the row throws, such as on an unexpected column type, so
      // callers can tell an error from a zero reward.
      return -1;

    }  // RetrieveRewardFromDataTablePromo

    /// <summary>
    /// Reads the balance of the account's oldest entry (lowest ACP_UNIQUE_ID) for PromoId in the
    /// status this promotion type uses. Returns false with Reward 0 when no entry is found, the
    /// balance is null or the query fails; exceptions are swallowed without logging.
    /// </summary>
    static Boolean RetrieveReward(Int64 PromoId, Int64 AccountId, PROMOTION_TYPE PromoType, out Currency Reward, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      Reward = 0;

      try
      {

        _sb = new StringBuilder();
        _sb.AppendLine("  SELECT  TOP 1 ACP_BALANCE           ");
        _sb.AppendLine("    FROM  ACCOUNT_PROMOTIONS          ");
        _sb.AppendLine("   WHERE  ACP_PROMO_ID   = @pPromoId  ");
        _sb.AppendLine("     AND  ACP_STATUS     = @pStatus   ");
        _sb.AppendLine("     AND  ACP_ACCOUNT_ID = @pAccountId ");

        if (PromoType == PROMOTION_TYPE.MANUAL_AWARD_NR)
        {
          // For MANUAL_AWARD_NR the entry must be inside its date window. A null ACP_PROMO_DATE
          // counts as already started, but a null ACP_EXPIRATION makes the second condition false,
          // so entries without an expiration are excluded.
          _sb.AppendLine("     AND  GETDATE() >= ISNULL(ACP_PROMO_DATE,GETDATE()) ");
          _sb.AppendLine("     AND  GETDATE() < ISNULL(ACP_EXPIRATION,GETDATE()) ");
        }

        _sb.AppendLine("ORDER BY  ACP_UNIQUE_ID ASC ");


        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = PromoId;

          // REDEEM promotions look for PENDING entries; every other type looks for ACTIVE ones.
          if (PromoType == PROMOTION_TYPE.REDEEM)
          {
            _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PENDING;
          }
          else
          {
            _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACTIVE;
          }

          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          Object _obj = _cmd.ExecuteScalar();
          if (_obj == null)
          {
            return false;
          }

          if (_obj == DBNull.Value)
          {
            return false;
          }

          Reward = (Decimal)_obj;
        }

        return true;
      }
      catch
      {
        ;
      }

      return false;
    }  // RetrieveReward

    /// <summary>
    /// Unpacks a value built by EncodeBirthdayFilter. A one-character value (0 to 9) is taken whole
    /// as birthdayFilter, with no age filter and both ages 0. Otherwise the BitConverter bytes are
    /// read back as byte 0 age filter, byte 1 ageFrom, byte 2 ageTo and byte 3 birthday filter,
    /// matching the encoder's layout.
    /// </summary>
    public static void DecodeBirthdayFilter(int sqlBirthdayFilter, out PROMOTION_BIRTHDAY_FILTER ageFilter,
                                            out PROMOTION_BIRTHDAY_FILTER birthdayFilter, out int ageFrom, out int ageTo)
    {
      ageTo = 0;
      ageFrom = 0;
      ageFilter = PROMOTION_BIRTHDAY_FILTER.PROMOTION_BIRTHDAY_FILTER_NOT_SET;
      birthdayFilter = (PROMOTION_BIRTHDAY_FILTER)sqlBirthdayFilter;

      if (sqlBirthdayFilter.ToString().Length > 1)
      {
        int aux;
        byte[] SqlBirthdayFilterBytes = BitConverter.GetBytes(sqlBirthdayFilter);

        // Length - Length is index 0. The byte-to-string-to-int round trip always parses, so each
        // output is the byte value, 0 to 255.
        int.TryParse(SqlBirthdayFilterBytes[SqlBirthdayFilterBytes.Length - SqlBirthdayFilterBytes.Length].ToString(), out aux);
        ageFilter = (PROMOTION_BIRTHDAY_FILTER)aux;

        int.TryParse(SqlBirthdayFilterBytes[SqlBirthdayFilterBytes.Length - 1].ToString(), out aux);
        birthdayFilter = (PROMOTION_BIRTHDAY_FILTER)aux;

        int.TryParse(SqlBirthdayFilterBytes[SqlBirthdayFilterBytes.Length - 3].ToString(), out ageFrom);
        int.TryParse(SqlBirthdayFilterBytes[SqlBirthdayFilterBytes.Length - 2].ToString(), out ageTo);
      }
    }

    /// <summary>
    /// Packs the two filters and the age range into one int, one byte each, in BitConverter order.
    /// In an unchecked context each argument is cut to a byte, so only 0 to 255 survives intact;
    /// 300 would be stored as 44. On a little-endian machine, byAge 2, ageFrom 18, ageTo 30 and
    /// birthdayFilter 1 give bytes 2, 18, 30, 1 and the int 18747906.
    /// </summary>
    public static int EncodeBirthdayFilter(PROMOTION_BIRTHDAY_FILTER birthdayFilter,
                                           PROMOTION_BIRTHDAY_FILTER birthdayFilterByAge,
                                           int ageFrom, int ageTo)
    {
      byte[] _combined_bytes = new byte[4];

      _combined_bytes[0] = (byte)birthdayFilterByAge;
      _combined_bytes[1] = (byte)ageFrom;
      _combined_bytes[2] = (byte)ageTo;
      _combined_bytes[3] = (byte)birthdayFilter;

      return BitConverter.ToInt32(_combined_bytes, 0);
    }

    /// <summary>
    /// Unpacks a value built by EncodeCreatedAccountFilter. A value 0 to 9 is the filter alone,
    /// with the other outputs 0. Otherwise byte 0 is the filter, byte 1 the working days, byte 2
    /// the first anniversary year and byte 3 the last.
    /// </summary>
    public static void DecodeCreatedAccountFilter(int sqlCreatedAccountFilter, out PROMOTION_CREATED_ACCOUNT_FILTER createdAccountFilter,
                                                    out int workingDaysIncluded, out int anniversaryYearFrom, out int anniversaryYearTo)
    {
      workingDaysIncluded = 0;
      anniversaryYearFrom = 0;
      anniversaryYearTo = 0;

      createdAccountFilter = (PROMOTION_CREATED_ACCOUNT_FILTER)sqlCreatedAccountFilter;
      if (sqlCreatedAccountFilter.ToString().Length > 1)
      {
        int aux;
        byte[] SqlCreatedAccountFilterBytes = BitConverter.GetBytes(sqlCreatedAccountFilter);

        int.TryParse(SqlCreatedAccountFilterBytes[SqlCreatedAccountFilterBytes.Length - SqlCreatedAccountFilterBytes.Length].ToString(), out aux);
        createdAccountFilter = (PROMOTION_CREATED_ACCOUNT_FILTER)aux;

        int.TryParse(SqlCreatedAccountFilterBytes[SqlCreatedAccountFilterBytes.Length - 3].ToString(), out workingDaysIncluded);
        int.TryParse(SqlCreatedAccountFilterBytes[SqlCreatedAccountFilterBytes.Length - 2].ToString(), out anniversaryYearFrom);
        int.TryParse(SqlCreatedAccountFilterBytes[SqlCreatedAccountFilterBytes.Length - 1].ToString(), out anniversaryYearTo);
      }
    }
    /// <summary>
    /// Packs the filter and three small numbers into one int, one byte each in BitConverter order,
    /// so each must lie in 0 to 255; the decoder reads the same byte positions back. A filter below
    /// 10 with the other arguments 0 encodes to that same value, which the decoder then takes
    /// whole.
    /// </summary>
    public static int EncodeCreatedAccountFilter(PROMOTION_CREATED_ACCOUNT_FILTER createdAccountFilter,
                                           int workingDaysIncluded,
                                           int anniversaryYearFrom, int anniversaryYearTo)
    {
      byte[] _combined_bytes = new byte[4];

      _combined_bytes[0] = (byte)createdAccountFilter;
      _combined_bytes[1] = (byte)workingDaysIncluded;
      _combined_bytes[2] = (byte)anniversaryYearFrom;
      _combined_bytes[3] = (byte)anniversaryYearTo;

      return BitConverter.ToInt32(_combined_bytes, 0);
    }

    /// <summary>
    /// Builds the date filter for an account's remaining data and returns that data grouped per
    /// terminal. The lower limit is today's opening moved back by the Cashier
    /// HoursBeforeTodayOpening setting, or 0 hours when it is missing or not an integer; with
    /// opening at 08:00 and 24 hours it is the previous day at 08:00. Study periods and schedules
    /// are loaded only when the general setting is on and a promotion id is given.
    /// </summary>
    public static DataTable AccountRemainingDataPerTerminal(Int64 accountId, SqlTransaction SqlTrx, Int64 promotionId = 0)
    {
      Boolean _period_of_study_enabled;
      Int32 _hours_before;
      DateTime _lower_limit;

      //In addition of enabled, need for find also if Promotion has enabled field.
      _period_of_study_enabled = GeneralParam.GetBoolean("Promotions", "PeriodOfStudy.Enabled", false);
      Boolean _period2_enabled = false;
      Boolean _period_accumulated_enabled = false;
      DateTime _studyfrom1 = new DateTime();
      DateTime _studyto1 = new DateTime();
      DateTime _studyfrom2 = new DateTime();
      DateTime _studyto2 = new DateTime();

      DateTime _schedulefrom1 = new DateTime();
      DateTime _schedulefrom2 = new DateTime();
      DateTime _scheduleto1 = new DateTime();
      DateTime _scheduleto2 = new DateTime();


      if (!Int32.TryParse(Misc.ReadGeneralParams("Cashier", "Promotions.HoursBeforeTodayOpening", SqlTrx), out _hours_before))
      {
        _hours_before = 0;
      }

      _lower_limit = Misc.TodayOpening().AddHours(_hours_before * -1);

      // A promotion without period data turns the study period off for this call; a failed lookup
      // throws with the lookup's message instead.
      if (_period_of_study_enabled && promotionId > 0)
      {
        var result = _promotionsController.PromotionsBusinessLogic.GetPeriods(promotionId, SqlTrx);

        if (result.Success)
        {
          _period_of_study_enabled = result.DataOut != null;
          if (_period_of_study_enabled)
          {
              _studyfrom1 = result.DataOut.StudyPeriod1From;
              _studyto1 = result.DataOut.StudyPeriod1To;
              _studyfrom2 = result.DataOut.StudyPeriod2From;
              _studyto2 = result.DataOut.StudyPeriod2To;
              _period2_enabled = result.DataOut.StudyPeriod2Enabled;
              _schedulefrom1 = result.DataOut.Schedule1TimeFrom;
              _scheduleto1 = result.DataOut.Schedule1TimeTo;
              _schedulefrom2 = result.DataOut.Schedule2TimeFrom;
              _scheduleto2 = result.DataOut.Schedule2TimeTo;
              _period_accumulated_enabled = result.DataOut.StudyPeriodAccumulated;
          }
        }
        else 
        {
          throw new InvalidOperationException(result.Message);
        }
      }

      // Period and schedule fields that were not loaded keep DateTime's default value; every
      // weekday is allowed.
      PeriodOfStudyDateFilter _dates = new PeriodOfStudyDateFilter()
      {
        PeriodOfStudyEnabled = _period_of_study_enabled,
        StudyPeriod2Enabled = _period2_enabled,
        StudyPeriodAccumulated = _period_accumulated_enabled,
        LowerLimit = _lower_limit,
        StudyFrom1 = _studyfrom1,
        StudyFrom2 = _studyfrom2,
        StudyTo1 = _studyto1,
        StudyTo2 = _studyto2,
        ScheduleFrom1 = _schedulefrom1,
        ScheduleFrom2 = _schedulefrom2,
        ScheduleTo1 = _scheduleto1,
        ScheduleTo2 = _scheduleto2,
        WeekDays = (int)GetAllWeekDays()
      };

      return AccountRemainingData(accountId, _dates, AccountRemainingDataGroup.PerTerminal, SqlTrx, promotionId);
    }

    /// <summary>
    /// Bit mask with all seven day flags set, used where no weekday restriction applies.
    /// </summary>
    public static ScheduleDay.SCHEDULE_DAY_MASK GetAllWeekDays()
    {
      return ScheduleDay.SCHEDULE_DAY_MASK.MONDAY
           | ScheduleDay.SCHEDULE_DAY_MASK.TUESDAY
           | ScheduleDay.SCHEDULE_DAY_MASK.WEDNESDAY
            | ScheduleDay.SCHEDULE_DAY_MASK.THURSDAY
            | ScheduleDay.SCHEDULE_DAY_MASK.FRIDAY
            | ScheduleDay.SCHEDULE_DAY_MASK.SATURDAY
            | ScheduleDay.SCHEDULE_DAY_MASK.SUNDAY;
    }

    /// <summary>
    /// Writes the DELTA_SPENT_USED of each modified row of the per-session table into
    /// PLAY_SESSIONS.PS_SPENT_USED. Returns true when nothing was modified, when the promotion is
    /// GoM without decreasing redeemable spent, or when every modified row was updated. Returns
    /// false otherwise or on error.
    /// </summary>
    public static Boolean AccountUpdateSpentUsed(Int64 accountId, DataTable deltaSpentUsed, TYPE_PROMOTION_DATA PromoData, SqlTransaction SqlTrx)
    {
      Int32 _num_modified_rows;

      // Only rows in the Modified state count; these are the same rows the data adapter sends
      // below, so the final comparison is like for like.
      _num_modified_rows = deltaSpentUsed.Select("", "", DataViewRowState.ModifiedCurrent).Length;

      // No rows updated, return 
      if (_num_modified_rows == 0)
      {
        return true;
      }

      // It is not necessary spent used update for GoM promotions.
      if (PromoData.IsPromotionGoM && !PromoData.DecreaseSpentRedeemableGom)
      {
        return true;
      }

      try
      {
        SqlDataAdapter _da;
        StringBuilder _sb;

        _da = new SqlDataAdapter();

        // Update Play Sessions
        _sb = new StringBuilder();
        _sb.AppendLine("  UPDATE   PLAY_SESSIONS                                    ");
        _sb.AppendLine("     SET   PS_SPENT_USED = PS_SPENT_USED + @pDeltaSpentUsed ");
        _sb.AppendLine("   WHERE   PS_ACCOUNT_ID = @pAccountId                      ");
        _sb.AppendLine("     AND   PS_PLAY_SESSION_ID = @pSessionId                 ");
        // The guard makes the update change zero rows for a session whose remaining spent is below
        // the delta, and the adapter reports that row as a concurrency error.
        _sb.AppendLine("     AND   PS_SPENT_REMAINING >= @pDeltaSpentUsed           ");

        _da.UpdateCommand = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx);
        // Batched updates need UpdatedRowSource to be None or OutputParameters; nothing is read
        // back into the table.
        _da.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;

        _da.UpdateCommand.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
        // Session id and delta are bound from each row's PLAY_SESSION_ID and DELTA_SPENT_USED
        // columns as the adapter sends it.
        _da.UpdateCommand.Parameters.Add("@pSessionId", SqlDbType.BigInt, 8, "PLAY_SESSION_ID");
        _da.UpdateCommand.Parameters.Add("@pDeltaSpentUsed", SqlDbType.Money, 8, "DELTA_SPENT_USED");

        _da.DeleteCommand = null;
        _da.SelectCommand = null;
        _da.InsertCommand = null;

        _da.UpdateBatchSize = 500;
        // With ContinueUpdateOnError, a failing or unmatched row gets a row error and the
        // remaining rows still run; Update then returns the count of rows actually changed.
        _da.ContinueUpdateOnError = true;

        Int32 _num_updated_rows;
        _num_updated_rows = _da.Update(deltaSpentUsed);

        // Any gap between modified and updated rows returns false. Rows already updated stay
        // changed within the caller's transaction.
        if (_num_modified_rows == _num_updated_rows)
        {
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return false;
    }
    /// <summary>
    /// Adds each row's DELTA_SPENT_USED to the matching ACCOUNT_OPERATIONS.AO_SPENT_USED, one
    /// statement per row, for every row of the table. A row whose delta exceeds AO_SPENT_REMAINING,
    /// or is null, changes nothing because the guard is not true. Affected counts are not checked,
    /// so the result is true unless a statement throws.
    /// </summary>
    public static Boolean AccountUpdateRechargesSpentUsed(Int64 accountId, DataTable deltaSpentUsed, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb;

        // Update Account Operations
        _sb = new StringBuilder();
        _sb.AppendLine("  UPDATE   ACCOUNT_OPERATIONS                               ");
        _sb.AppendLine("     SET   AO_SPENT_USED = AO_SPENT_USED + @pDeltaSpentUsed ");
        _sb.AppendLine("   WHERE   AO_ACCOUNT_ID = @pAccountId                      ");
        _sb.AppendLine("     AND   AO_OPERATION_ID = @pOperationId                  ");
        _sb.AppendLine("     AND   AO_SPENT_REMAINING >= @pDeltaSpentUsed           ");

        foreach (DataRow _row in deltaSpentUsed.Rows)
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
            _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = _row["AO_OPERATION_ID"];
            _cmd.Parameters.Add("@pDeltaSpentUsed", SqlDbType.Money).Value = _row["DELTA_SPENT_USED"];

            _cmd.ExecuteNonQuery();
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    }

    /// <summary>
    /// Loads the account's remaining data per play session from the lower limit, with no study
    /// period and all weekdays. It then passes that table, with the same arguments, to the overload
    /// that takes the remaining data.
    /// </summary>
    public static Boolean UpdateSpentUsedInPromotion(Currency spentUsed, Int64 accountId, TYPE_PROMOTION_DATA promoData, SqlTransaction SqlTrx, out String strMessage)
    {
      Int32 _hours_before;
      DateTime _lower_limit;

      if (!Int32.TryParse(Misc.ReadGeneralParams("Cashier", "Promotions.HoursBeforeTodayOpening", SqlTrx), out _hours_before))
      {
        _hours_before = 0;
      }

      _lower_limit = Misc.TodayOpening().AddHours(_hours_before * -1);

      PeriodOfStudyDateFilter _dates = new PeriodOfStudyDateFilter()
      {
        PeriodOfStudyEnabled = false,
        StudyPeriod2Enabled = false,
        StudyPeriodAccumulated = false,
        LowerLimit = _lower_limit,
        WeekDays = (int)GetAllWeekDays()
      };

      DataTable _remaining_data;
      _remaining_data = AccountRemainingData(accountId, _dates, AccountRemainingDataGroup.PerSession, SqlTrx);

      return UpdateSpentUsedInPromotion(spentUsed, accountId, promoData, _remaining_data, SqlTrx, out strMessage);
    }
    /// <summary>
    /// Spreads spentUsed over the recharges in table order, taking from each row up to its
    /// AO_SPENT_REMAINING, then writes the deltas. Example: 150 over rows with 100 and 80 remaining
    /// gives deltas 100 and 50 and stops. Rows with 100 and 30 leave 20 pending, so false is
    /// returned with a message and nothing is written.
    /// </summary>
    public static Boolean UpdateRechargesSpentUsedInPromotion(Currency spentUsed, Int64 accountId, DataTable remainingData, SqlTransaction SqlTrx, out String strMessage)
    {
      strMessage = "";
      Currency _pending_spent_used;

      _pending_spent_used = spentUsed;


      //   - Calculate deltas and update their 
      foreach (DataRow _row in remainingData.Rows)
      {
        Currency _delta_spent_used;

        _delta_spent_used = Math.Min((Decimal)_row["AO_SPENT_REMAINING"], (Decimal)_pending_spent_used);
        // The delta is written into the caller's table and stays there even when the method later
        // returns false.
        _row["DELTA_SPENT_USED"] = (Decimal)_delta_spent_used;
        _pending_spent_used -= _delta_spent_used;
        // Rows after the one that settles the amount keep their existing DELTA_SPENT_USED, and
        // AccountUpdateRechargesSpentUsed is still given every row.
        if (_pending_spent_used <= 0)
        {
          break;
        }
      }

      // Check Spent used
      if (_pending_spent_used > 0)
      {
        strMessage = "The Recharges spent is not enough.";

        return false;
      }

      if (!AccountUpdateRechargesSpentUsed(accountId, remainingData, SqlTrx))
      {
        strMessage = "Update Account Operations fails.";

        return false;
      }

      return true;
    }
  }
}
