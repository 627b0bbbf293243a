// Promotion (part): the account's play and recharges a promotion is measured against, over the window a
// PeriodOfStudyDateFilter gives (Promotion builds it): from LowerLimit (today's opening less the
// configured hours) or, with the period of study on, inside the study period(s) (and from LowerLimit too unless the
// period is accumulated), in the day schedule(s) when they are set (a schedule whose start equals its end is the
// whole day).
// AccountRemainingData: finished play sessions (PLAY_SESSIONS) per terminal or per session, in the column order the
// callers read by position: 0 TERMINAL_ID, 1 SPENT_REMAINING, 2 PLAYED_AMOUNT, 3 POINTS_AMOUNT, 4 DELTA_SPENT_USED (0,
// set by UpdateSpentUsedInPromotion), 5 PLAY_SESSION_ID (0 per terminal), 6 PROVIDER_ID, 7 GT_PLAYED_AMOUNT (the played
// of sessions held at gaming tables, GT_PLAY_SESSIONS). PLAYED_AMOUNT is the played of the other sessions.
// GetLastUnpromotionedRecharges: the query of the recharges not yet promoted (after the last promoted operation and
// the last cash out), in the window, without the operation being promoted now; the total and the smallest recharge.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Promotion
  {
    // How AccountRemainingData groups the play sessions
    public enum AccountRemainingDataGroup
    {
      PerTerminal = 0,
      PerSession = 1,
    } // AccountRemainingDataGroup

    public static DataTable AccountRemainingData(Int64 AccountId, PeriodOfStudyDateFilter Dates, AccountRemainingDataGroup Group, SqlTransaction SqlTrx, Int64 PromotionId = 0)
    {
      StringBuilder _sb;
      DataTable _table;
      String _key;

      _key = (Group == AccountRemainingDataGroup.PerSession) ? "PS_PLAY_SESSION_ID" : "0";

      _sb = new StringBuilder();
      _sb.AppendLine("  SELECT   CAST(PS_TERMINAL_ID AS NVARCHAR(20))                                 AS TERMINAL_ID ");
      _sb.AppendLine("         , CAST(SUM(ISNULL(PS_SPENT_REMAINING, 0)) AS MONEY)                    AS SPENT_REMAINING ");
      _sb.AppendLine("         , CAST(SUM(CASE WHEN GTPS.GTPS_PLAY_SESSION_ID IS NULL ");
      _sb.AppendLine("                         THEN ISNULL(PS_PLAYED_AMOUNT, 0) ELSE 0 END) AS MONEY) AS PLAYED_AMOUNT ");
      _sb.AppendLine("         , CAST(SUM(ISNULL(PS_AWARDED_POINTS, 0)) AS MONEY)                     AS POINTS_AMOUNT ");
      _sb.AppendLine("         , CAST(0 AS MONEY)                                                     AS DELTA_SPENT_USED ");
      _sb.AppendLine("         , CAST(" + _key + " AS BIGINT)                                         AS PLAY_SESSION_ID ");
      _sb.AppendLine("         , CAST(MAX(TE_PROVIDER_ID) AS NVARCHAR(50))                            AS PROVIDER_ID ");
      _sb.AppendLine("         , CAST(SUM(CASE WHEN GTPS.GTPS_PLAY_SESSION_ID IS NULL ");
      _sb.AppendLine("                         THEN 0 ELSE ISNULL(PS_PLAYED_AMOUNT, 0) END) AS MONEY) AS GT_PLAYED_AMOUNT ");
      _sb.AppendLine("    FROM   PLAY_SESSIONS ");
      _sb.AppendLine("           LEFT JOIN TERMINALS ON TE_TERMINAL_ID = PS_TERMINAL_ID ");
      _sb.AppendLine("           LEFT JOIN (SELECT DISTINCT GTPS_PLAY_SESSION_ID FROM GT_PLAY_SESSIONS) GTPS ");
      _sb.AppendLine("                  ON GTPS.GTPS_PLAY_SESSION_ID = PS_PLAY_SESSION_ID ");
      _sb.AppendLine("   WHERE   PS_ACCOUNT_ID = @pAccountId ");
      _sb.AppendLine("     AND   PS_STATUS    <> 0 ");
      _sb.AppendLine("     AND   " + WindowWhere("PS_FINISHED", Dates));

      if (Group == AccountRemainingDataGroup.PerSession)
      {
        // Only sessions with spent left can give spent used
        _sb.AppendLine("     AND   PS_SPENT_REMAINING > 0 ");
        _sb.AppendLine("GROUP BY   PS_TERMINAL_ID, PS_PLAY_SESSION_ID, PS_FINISHED ");
        _sb.AppendLine("ORDER BY   PS_FINISHED, PS_PLAY_SESSION_ID ");
      }
      else
      {
        _sb.AppendLine("GROUP BY   PS_TERMINAL_ID ");
        _sb.AppendLine("ORDER BY   PS_TERMINAL_ID ");
      }

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          AddWindowParameters(_cmd, Dates);

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _table = new DataTable("ACCOUNT_REMAINING_DATA");
            _da.Fill(_table);
          }
        }

        LogPromotionMessage(String.Format("AccountRemainingData: account {0} promotion {1} {2}: {3} rows", AccountId, PromotionId, Group, _table.Rows.Count));

        return _table;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    } // AccountRemainingData

    public static DataTable GetLastUnpromotionedRecharges(long accountId,
                                                          PeriodOfStudyDateFilter Dates,
                                                          Int64 promotionId,
                                                          SqlTransaction SqlTrx,
                                                          ref Currency TotalRechargesAmount,
                                                          ref Currency MinRechargeAmount,
                                                          long currentOperationId = 0)
    {
      StringBuilder _sb;
      DataTable _table;
      Object _min;

      TotalRechargesAmount = 0;
      MinRechargeAmount = 0;

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT  AO_OPERATION_ID, AO_DATETIME, ISNULL(AO_AMOUNT, 0) AS AO_AMOUNT ");
      _sb.AppendLine("       , ISNULL(AO_SPENT_REMAINING, 0) AS AO_SPENT_REMAINING, CAST(0 AS MONEY) AS DELTA_SPENT_USED ");
      _sb.AppendLine("   FROM  ACCOUNT_OPERATIONS ");
      _sb.AppendLine("  WHERE  AO_ACCOUNT_ID = @pAccountID ");
      // Only the recharges after the last operation already promoted (by this promotion when one is given) and after the
      // last cash out or credit transfer out count
      _sb.AppendLine("    AND  AO_OPERATION_ID >= ( SELECT  MAX(OPERATION_ID) ");
      _sb.AppendLine("                                FROM ( SELECT  ISNULL (MAX(ACP_OPERATION_ID), 0) AS OPERATION_ID ");
      _sb.AppendLine("                                         FROM  ACCOUNT_PROMOTIONS ");
      _sb.AppendLine("                                        WHERE  ACP_ACCOUNT_ID = @pAccountID ");
      _sb.AppendLine("                                          AND  ACP_PROMO_TYPE = 0 ");
      _sb.AppendLine("                                          AND  NOT ACP_CASH_IN IS NULL ");
      _sb.AppendLine("                                          AND  (@pPromotionId = 0 OR ACP_PROMO_ID = @pPromotionId) ");
      _sb.AppendLine("                                          AND  " + WindowWhere("ACP_CREATED", Dates));
      _sb.AppendLine("                                        UNION  ");
      _sb.AppendLine("                                       SELECT  ISNULL (MAX(AO_OPERATION_ID), 0) AS OPERATION_ID ");
      _sb.AppendLine("                                         FROM  ACCOUNT_OPERATIONS ");
      _sb.AppendLine("                                        WHERE  AO_ACCOUNT_ID = @pAccountID ");
      _sb.AppendLine("                                          AND  AO_CODE IN ( @pOperationcodeCashOut, @pOperationcodeTransferCreditOut ) ");
      _sb.AppendLine("                                          AND  " + WindowWhere("AO_DATETIME", Dates));
      _sb.AppendLine("                                     ) AS MAX_OPERATION_ID ");
      _sb.AppendLine("                             ) ");
      _sb.AppendLine("    AND  AO_CODE IN ( @pOperationCodeCashIn, @pOperationCodeMBCashIn, @pOperationcodeNACashIn ) ");
      _sb.AppendLine("    AND  AO_OPERATION_ID <> @pCurrentOperationId ");
      _sb.AppendLine("    AND  " + WindowWhere("AO_DATETIME", Dates));
      _sb.AppendLine(" ORDER BY AO_OPERATION_ID ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountId;
          _cmd.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = promotionId;
          _cmd.Parameters.Add("@pCurrentOperationId", SqlDbType.BigInt).Value = currentOperationId;
          _cmd.Parameters.Add("@pOperationcodeCashOut", SqlDbType.Int).Value = (Int32)OperationCode.CASH_OUT;
          _cmd.Parameters.Add("@pOperationcodeTransferCreditOut", SqlDbType.Int).Value = (Int32)OperationCode.TRANSFER_CREDIT_OUT;
          _cmd.Parameters.Add("@pOperationCodeCashIn", SqlDbType.Int).Value = (Int32)OperationCode.CASH_IN;
          _cmd.Parameters.Add("@pOperationCodeMBCashIn", SqlDbType.Int).Value = (Int32)OperationCode.MB_CASH_IN;
          _cmd.Parameters.Add("@pOperationcodeNACashIn", SqlDbType.Int).Value = (Int32)OperationCode.NA_CASH_IN;
          AddWindowParameters(_cmd, Dates);

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _table = new DataTable("UNPROMOTIONED_RECHARGES");
            _da.Fill(_table);
          }
        }

        if (_table.Rows.Count > 0)
        {
          TotalRechargesAmount = (Currency)(Decimal)_table.Compute("SUM(AO_AMOUNT)", "");
          _min = _table.Compute("MIN(AO_AMOUNT)", "");
          MinRechargeAmount = (_min == null || _min == DBNull.Value) ? 0 : (Currency)(Decimal)_min;
        }

        return _table;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    } // GetLastUnpromotionedRecharges

    // The SQL condition that keeps a date column inside the window of Dates (its values come from AddWindowParameters)
    public static String WindowWhere(String DateColumn, PeriodOfStudyDateFilter Dates)
    {
      StringBuilder _sb;

      if (Dates == null || !Dates.PeriodOfStudyEnabled)
      {
        return "(" + DateColumn + " >= @pLowerLimit)";
      }

      _sb = new StringBuilder();
      _sb.Append("((" + DateColumn + " >= @pStudyFrom1 AND " + DateColumn + " < @pStudyTo1)");

      if (Dates.StudyPeriod2Enabled)
      {
        _sb.Append(" OR (" + DateColumn + " >= @pStudyFrom2 AND " + DateColumn + " < @pStudyTo2)");
      }

      _sb.Append(")");

      if (!Dates.StudyPeriodAccumulated)
      {
        _sb.Append(" AND " + DateColumn + " >= @pLowerLimit");
      }

      if (HasSchedule(Dates.ScheduleFrom1, Dates.ScheduleTo1))
      {
        _sb.Append(" AND ((CAST(" + DateColumn + " AS TIME) >= @pScheduleFrom1 AND CAST(" + DateColumn + " AS TIME) < @pScheduleTo1)");

        if (HasSchedule(Dates.ScheduleFrom2, Dates.ScheduleTo2))
        {
          _sb.Append(" OR (CAST(" + DateColumn + " AS TIME) >= @pScheduleFrom2 AND CAST(" + DateColumn + " AS TIME) < @pScheduleTo2)");
        }

        _sb.Append(")");
      }

      return "(" + _sb.ToString() + ")";
    } // WindowWhere

    private static void AddWindowParameters(SqlCommand Cmd, PeriodOfStudyDateFilter Dates)
    {
      DateTime _lower_limit;

      _lower_limit = (Dates != null && Dates.LowerLimit > WGDB.MinDate) ? Dates.LowerLimit : WGDB.MinDate;
      Cmd.Parameters.Add("@pLowerLimit", SqlDbType.DateTime).Value = _lower_limit;

      if (Dates == null || !Dates.PeriodOfStudyEnabled)
      {
        return;
      }

      Cmd.Parameters.Add("@pStudyFrom1", SqlDbType.DateTime).Value = Dates.StudyFrom1;
      Cmd.Parameters.Add("@pStudyTo1", SqlDbType.DateTime).Value = Dates.StudyTo1;

      if (Dates.StudyPeriod2Enabled)
      {
        Cmd.Parameters.Add("@pStudyFrom2", SqlDbType.DateTime).Value = Dates.StudyFrom2;
        Cmd.Parameters.Add("@pStudyTo2", SqlDbType.DateTime).Value = Dates.StudyTo2;
      }

      if (HasSchedule(Dates.ScheduleFrom1, Dates.ScheduleTo1))
      {
        Cmd.Parameters.Add("@pScheduleFrom1", SqlDbType.Time).Value = Dates.ScheduleFrom1.TimeOfDay;
        Cmd.Parameters.Add("@pScheduleTo1", SqlDbType.Time).Value = Dates.ScheduleTo1.TimeOfDay;

        if (HasSchedule(Dates.ScheduleFrom2, Dates.ScheduleTo2))
        {
          Cmd.Parameters.Add("@pScheduleFrom2", SqlDbType.Time).Value = Dates.ScheduleFrom2.TimeOfDay;
          Cmd.Parameters.Add("@pScheduleTo2", SqlDbType.Time).Value = Dates.ScheduleTo2.TimeOfDay;
        }
      }
    } // AddWindowParameters

    // A day schedule is set when its start and end differ (equal ones, as the unset defaults, are the whole day)
    private static Boolean HasSchedule(DateTime From, DateTime To)
    {
      return From.TimeOfDay != To.TimeOfDay;
    } // HasSchedule

  } // Promotion
}
