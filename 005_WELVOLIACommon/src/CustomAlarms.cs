/*
 * Evaluates configurable terminal alarms (jackpot and cancelled-credit handpays, counterfeit
 * alarms, payout percentage, played and won totals, high rollers) and records them in the
 * database. ConditionalRegister sends each alarm type to its own evaluator. Each evaluator returns
 * true at once when its "Alarms" GeneralParam switch is off. Otherwise it reads its limits and a
 * look-back period, runs a parameterised query inside the caller's SqlTransaction, and picks a
 * resource message and parameters when a limit is crossed. Every evaluator ends in
 * Trx_SetStatusBitmaskAndInsertAlarm, which flips one bit in a terminal status mask and registers
 * an alarm only when that bit goes from off to on, so a condition that persists raises one alarm
 * rather than one per call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds no state of its own: every value comes from GeneralParam or the database, and all SQL
  /// runs on the connection and transaction the caller supplies, so commit or rollback stays with
  /// the caller.
  /// </summary>
  public static class CustomAlarms
  {

    //Enum com los tipos de alarmas
    public enum CustomAlarmsTypes
    {
      /// <summary>
      /// Each type maps in Trx_SetStatusBitmaskAndInsertAlarm to a status bit and an AlarmCode.
      /// HighrollerAnonymous is chosen inside Trx_HighrollerAlarm rather than passed in by callers.
      /// </summary>
      Payout = 1,
      Jackpot = 2,
      CancelledCredits = 3,
      Counterfeit = 4,
      Played = 5,
      Won = 6,
      Highroller = 7,
      HighrollerAnonymous = 8
    }

    /// <summary>
    /// Returns false only when the chosen evaluator returns false. TerminalId feeds every evaluator
    /// except Highroller, which works from the rows in Data instead. A disabled alarm, or a
    /// condition that is not met, still counts as success.
    /// </summary>
    public static Boolean ConditionalRegister(CustomAlarmsTypes Type, Int32 TerminalId, SqlTransaction Trx, System.Data.DataSet Data)
    {
      switch (Type)
      {
        case CustomAlarmsTypes.Payout:
          if (!Trx_PayoutAlarm(TerminalId, Trx)) return false;
          break;
        case CustomAlarmsTypes.Jackpot:
          if (!Trx_JackpotAlarm(TerminalId, Trx)) return false;
          break;
        case CustomAlarmsTypes.CancelledCredits:
          if (!Trx_CanceledCredit(TerminalId, Trx)) return false;
          break;
        case CustomAlarmsTypes.Counterfeit:
          if (!Trx_CounterfeitAlarm(TerminalId, Trx)) return false;
          break;
        case CustomAlarmsTypes.Played:
          if (!Trx_PlayedAlarm(TerminalId, Trx)) return false;
          break;
        case CustomAlarmsTypes.Won:
          if (!Trx_WonAlarm(TerminalId, Trx)) return false;
          break;
        case CustomAlarmsTypes.Highroller:
          // The high-roller check takes its terminals and sessions from the DataSet, so TerminalId
          // plays no part in this branch.
          if (!Trx_HighrollerAlarm(Data, Trx)) return false;
          break;
      }

      // Types without a case in the switch, such as HighrollerAnonymous, fall through to here and
      // return true without doing anything.
      return true;
    }

    /// <summary>
    /// Sums the JACKPOT handpays of one terminal inside the look-back window and tests the count
    /// and amount against the configured limits. When the test passes, it sets the jackpot bit and
    /// inserts an alarm. Returns false when the terminal row is missing, the helper fails or an
    /// exception occurs.
    /// </summary>
    private static Boolean Trx_JackpotAlarm(Int32 TerminalId, SqlTransaction Trx)
    {
      string _sql_query;
      SqlCommand _sql_cmmd;
      int _period_unit;
      int _period;
      int _handpays_count_limit;
      decimal _handpays_amount_limit;
      int _logical_operator;
      int _flags;
      string _provider;
      string _terminal_name;
      decimal _handpays_amount;
      int _handpays_count;
      Boolean _custom_alarm_trigger;
      string _custom_alarm_message;
      string[] _custom_alarm_message_params;


      // Seeds the counters and the flags so the trigger test and the helper start from a known
      // state.
      _handpays_count = 0;
      _handpays_amount = 0;
      _flags = 0;

      _custom_alarm_trigger = false;
      _custom_alarm_message = "";
      // There are four message slots because the combined amount-and-count messages use four. The
      // single-measure messages fill three and leave the last as "".
      _custom_alarm_message_params = new String[] { "", "", "", "" };

      try
      {
        // Check if the CustomAlarm is enabled
        if (!GeneralParam.GetBoolean("Alarms", "Jackpot.Enabled", false))
        {
          // A disabled alarm is reported as success so the caller's transaction is not treated as
          // failed.
          return true;
        }

        // GetPeriodUnitString maps 1 to MINUTE, 3 to DAY and any other value to HOUR, so the
        // DATEADD part is always one of those three.
        _period_unit = GeneralParam.GetInt32("Alarms", "Jackpot.PeriodUnderStudy.Unit", 0, 0, 3);
        _period = GeneralParam.GetInt32("Alarms", "Jackpot.PeriodUnderStudy.Value", 0);
        // Both limits default to 0. With a count limit of 0, the count test "count >= limit"
        // passes for any count, including 0.
        _handpays_count_limit = GeneralParam.GetInt32("Alarms", "Jackpot.Limit.Quantity", 0);
        _handpays_amount_limit = GeneralParam.GetDecimal("Alarms", "Jackpot.Limit.Amount", 0);
        _logical_operator = GeneralParam.GetInt32("Alarms", "Jackpot.Limit.LogicalOperator", 0, 0, 2);

        // The query starts from TERMINALS filtered to the one terminal, so a row comes back
        // whenever the terminal exists. The LEFT JOINs keep that row even when there is no status
        // row or no matching handpay. ISNULL then gives flags 0 and amount 0, and
        // COUNT(HP_TERMINAL_ID) gives 0 because it counts only joined handpays. #UNIT# is replaced
        // textually because DATEADD needs a literal date part and cannot take it as a parameter.
        _sql_query = new StringBuilder()
          .AppendLine("     SELECT   ISNULL(TS_JACKPOT_FLAGS,0) AS JACKPOT_FLAGS ")
          .AppendLine("            , TE_NAME ")
          .AppendLine("            , TE_PROVIDER_ID ")
          .AppendLine("            , ISNULL(SUM(HP_AMOUNT),0) AS JACKPOT_AMOUNT ")
          .AppendLine("            , COUNT(HP_TERMINAL_ID) AS JACKPOT_QUANTITY ")
          .AppendLine("       FROM   TERMINALS ")
          .AppendLine("  LEFT JOIN   TERMINAL_STATUS ON   TE_TERMINAL_ID = TS_TERMINAL_ID ")
          .AppendLine("  LEFT JOIN   HANDPAYS ON HP_TERMINAL_ID = TE_TERMINAL_ID ")
          .AppendLine("        AND   HP_TYPE = @pSiteJackpotType ")
          .AppendLine("        AND   HP_TERMINAL_ID = @pTerminalId ")
          .AppendLine("        AND   HP_DATETIME > DATEADD(#UNIT#, -@pInterval, GETDATE()) ")
          .AppendLine("      WHERE   TE_TERMINAL_ID = @pTerminalId ")
          .AppendLine("   GROUP BY   TS_JACKPOT_FLAGS, TE_NAME, TE_PROVIDER_ID ")
          .Replace("#UNIT#", GetPeriodUnitString(_period_unit))
          .ToString();

        
        // The command is given Trx as well as Trx.Connection. ADO.NET refuses to run a command on
        // a connection that has an open local transaction unless the command is enlisted in it.
        using (_sql_cmmd = new SqlCommand(_sql_query, Trx.Connection, Trx))
        {
          _sql_cmmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          // The handpay type is bound as BigInt, so the join keeps only handpays whose HP_TYPE
          // equals HANDPAY_TYPE.JACKPOT.
          _sql_cmmd.Parameters.Add("@pSiteJackpotType", SqlDbType.BigInt).Value = HANDPAY_TYPE.JACKPOT;
          // The period is bound as a positive number and negated inside DATEADD. For example,
          // period 2 with unit 3 gives HP_DATETIME > DATEADD(DAY, -2, GETDATE()).
          _sql_cmmd.Parameters.Add("@pInterval", SqlDbType.Int).Value = _period;
          using (SqlDataReader _sql_reader = _sql_cmmd.ExecuteReader())
          {
            // No row means the terminal id is not in TERMINALS. This is reported as a failure, not
            // as "no alarm".
            if (!_sql_reader.Read())
            {
              return false; // No data
            }

            // Get data
            _flags = _sql_reader.GetInt32(0);
            // GetString throws on a NULL TE_NAME or TE_PROVIDER_ID. The outer catch logs that
            // exception and returns false.
            _terminal_name = _sql_reader.GetString(1);
            _provider = _sql_reader.GetString(2);
            _handpays_amount = _sql_reader.GetDecimal(3);
            _handpays_count = _sql_reader.GetInt32(4);

            // 0 tests count alone when the amount limit is 0, and amount alone otherwise. 1 needs
            // both tests to pass. 2 passes on the count test, or failing that on the amount test.
            // Example with count limit 3, amount limit 500, 2 jackpots worth 800: 0 triggers on
            // amount, 1 does not trigger, 2 triggers with the amount-only message.
            switch (_logical_operator)
            {
              case 0:
                // An amount limit of 0 turns mode 0 into a count-only test. Any other amount limit
                // makes it amount-only.
                if (_handpays_amount_limit == 0)
                {
                  // The count test passes when count reaches the limit, and also whenever the
                  // limit is exactly 1. With limit 1 it passes even with 0 jackpots; with limit 3
                  // and count 2 it fails.
                  if (_handpays_count >= _handpays_count_limit || _handpays_count_limit == 1)
                  {
                    _custom_alarm_trigger = true;
                    _custom_alarm_message = "STR_CUSTOM_ALARMS_JACKPOT_COUNT";
                    _custom_alarm_message_params[0] = _handpays_count.ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);  
                  }
                }
                else
                {
                  // The amount test is strict: with limit 500, a total of exactly 500 does not
                  // trigger.
                  if (_handpays_amount > _handpays_amount_limit)
                  {
                    _custom_alarm_trigger = true;
                    _custom_alarm_message = "STR_CUSTOM_ALARMS_JACKPOT_AMOUNT";
                    // The amount is cast to Currency so the message shows it in Currency's string
                    // form rather than as a raw decimal.
                    _custom_alarm_message_params[0] = ((Currency)_handpays_amount).ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);
                  }
                }
                break;

              // Mode 1 alarms only when the count test and the strict amount test both pass, and
              // then uses the four-parameter combined message.
              case 1:
                // AMOUNT + QUANTIY 
                if (_handpays_count >= _handpays_count_limit || _handpays_count_limit == 1)
                {
                  if (_handpays_amount > _handpays_amount_limit)
                  {
                    _custom_alarm_trigger = true;
                    _custom_alarm_message = "STR_CUSTOM_ALARMS_JACKPOT_AMOUNT_COUNT";
                    _custom_alarm_message_params[0] = _handpays_count.ToString();
                    _custom_alarm_message_params[1] = ((Currency)_handpays_amount).ToString();
                    _custom_alarm_message_params[2] = _period.ToString();
                    _custom_alarm_message_params[3] = GetPeriodUnitDescription(_period_unit);
                  }
                }     
                break;

              case 2:
                // AMOUNT + QUANTIY  or AMOUNT 
                if (_handpays_count >= _handpays_count_limit || _handpays_count_limit == 1)
                {
                  // In mode 2 a passing count test always triggers. The amount test then only
                  // picks the message: combined when the amount also exceeds its limit, count-only
                  // otherwise.
                  _custom_alarm_trigger = true;
                  if (_handpays_amount > _handpays_amount_limit)
                  {
                    _custom_alarm_message = "STR_CUSTOM_ALARMS_JACKPOT_AMOUNT_COUNT";
                    _custom_alarm_message_params[0] = _handpays_count.ToString();
                    _custom_alarm_message_params[1] = ((Currency)_handpays_amount).ToString();
                    _custom_alarm_message_params[2] = _period.ToString();
                    _custom_alarm_message_params[3] = GetPeriodUnitDescription(_period_unit);
                  }
                  else
                  {
                    _custom_alarm_message = "STR_CUSTOM_ALARMS_JACKPOT_COUNT";
                    _custom_alarm_message_params[0] = _handpays_count.ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);                    
                  }
                }
                else
                {
                  // When the count test fails, mode 2 falls back to the amount test alone.
                  if (_handpays_amount > _handpays_amount_limit)
                  {
                    _custom_alarm_trigger = true;

                    _custom_alarm_message = "STR_CUSTOM_ALARMS_JACKPOT_AMOUNT";
                    _custom_alarm_message_params[0] = ((Currency)_handpays_amount).ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);                    
                  }
                }
                break;              
            }
          }
        }

        // Update TERMINAL_STATUS and insert the alarm
        if (_custom_alarm_trigger && !Trx_SetStatusBitmaskAndInsertAlarm(CustomAlarmsTypes.Jackpot, TerminalId, _flags, true, _provider, _terminal_name, _custom_alarm_message, _custom_alarm_message_params, Trx))
        {
          // Reached only when an alarm was due and the helper failed. The helper is always given
          // NewFlagStatus true from here, so this path can set the jackpot bit but never clears
          // it.
          return false;
        }
      }
      catch (Exception _ex)
      {
        // Any exception, including SQL errors and NULL reads, is logged and becomes false. The
        // caller then decides what to do with the transaction.
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Follows the same steps and the same three limit modes as Trx_JackpotAlarm, but for
    /// CANCELLED_CREDITS handpays with the CanceledCredit.* parameters. It reads the same
    /// TS_JACKPOT_FLAGS column, and the helper uses bit 2 there, where jackpot uses bit 1.
    /// </summary>
    private static Boolean Trx_CanceledCredit(Int32 TerminalId, SqlTransaction Trx)
    {
      string _sql_query;
      SqlCommand _sql_cmmd;
      int _period_unit;
      int _period;
      int _handpays_count_limit;
      decimal _handpays_amount_limit;
      int _logical_operator;
      int _flags;
      string _provider;
      string _terminal_name;
      decimal _handpays_amount;
      int _handpays_count;
      Boolean _custom_alarm_trigger;
      string _custom_alarm_message;
      string[] _custom_alarm_message_params;


      _handpays_count = 0;
      _handpays_amount = 0;
      _flags = 0;

      _custom_alarm_trigger = false;
      _custom_alarm_message = "";
      _custom_alarm_message_params = new String[] { "", "", "", "" };

      try
      {
        // Check if the CustomAlarm is enabled
        if (!GeneralParam.GetBoolean("Alarms", "CanceledCredit.Enabled", false))
        {
          // When the switch is off the method returns true and leaves the status mask untouched.
          return true;
        }

        // This alarm has its own CanceledCredit period and limits, so its window can differ from
        // the jackpot window.
        _period_unit = GeneralParam.GetInt32("Alarms", "CanceledCredit.PeriodUnderStudy.Unit", 0, 0, 3);
        _period = GeneralParam.GetInt32("Alarms", "CanceledCredit.PeriodUnderStudy.Value", 0);
        _handpays_count_limit = GeneralParam.GetInt32("Alarms", "CanceledCredit.Limit.Quantity", 0);
        _handpays_amount_limit = GeneralParam.GetDecimal("Alarms", "CanceledCredit.Limit.Amount", 0);
        _logical_operator = GeneralParam.GetInt32("Alarms", "CanceledCredit.Limit.LogicalOperator", 0, 0, 2);

        // The query matches the jackpot one apart from the handpay type parameter, so the count
        // and amount cover only cancelled-credit handpays for this terminal within the window.
        _sql_query = new StringBuilder()
          .AppendLine("     SELECT   ISNULL(TS_JACKPOT_FLAGS,0) AS JACKPOT_FLAGS ")
          .AppendLine("            , TE_NAME ")
          .AppendLine("            , TE_PROVIDER_ID ")
          .AppendLine("            , ISNULL(SUM(HP_AMOUNT),0) AS CANCELED_CREDIT_AMOUNT ")
          .AppendLine("            , COUNT(HP_TERMINAL_ID) AS CANCELED_CREDIT_QUANTITY ")
          .AppendLine("       FROM   TERMINALS ")
          .AppendLine("  LEFT JOIN   TERMINAL_STATUS ON   TE_TERMINAL_ID = TS_TERMINAL_ID ")
          .AppendLine("  LEFT JOIN   HANDPAYS ON HP_TERMINAL_ID = TE_TERMINAL_ID ")
          .AppendLine("        AND   HP_TYPE = @pSiteCanceledCreditType ")
          .AppendLine("        AND   HP_TERMINAL_ID = @pTerminalId ")
          .AppendLine("        AND   HP_DATETIME > DATEADD(#UNIT#, -@pInterval, GETDATE()) ")
          .AppendLine("      WHERE   TE_TERMINAL_ID = @pTerminalId ")
          .AppendLine("   GROUP BY   TS_JACKPOT_FLAGS, TE_NAME, TE_PROVIDER_ID ")
          .Replace("#UNIT#", GetPeriodUnitString(_period_unit))
          .ToString();

        
        using (_sql_cmmd = new SqlCommand(_sql_query, Trx.Connection, Trx))
        {
          _sql_cmmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          // This is the only value that separates this total from the jackpot total drawn from the
          // same HANDPAYS table.
          _sql_cmmd.Parameters.Add("@pSiteCanceledCreditType", SqlDbType.BigInt).Value = HANDPAY_TYPE.CANCELLED_CREDITS;
          _sql_cmmd.Parameters.Add("@pInterval", SqlDbType.Int).Value = _period;
          using (SqlDataReader _sql_reader = _sql_cmmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              // A terminal id missing from TERMINALS is reported as failure, as in the jackpot
              // check.
              return false; // No data
            }

            // Get data
            _flags = _sql_reader.GetInt32(0);
            _terminal_name = _sql_reader.GetString(1);
            _provider = _sql_reader.GetString(2);
            _handpays_amount = _sql_reader.GetDecimal(3);
            _handpays_count = _sql_reader.GetInt32(4);

            switch (_logical_operator)
            {
              // Mode 0: a zero amount limit means test the count, otherwise test the amount alone
              // with a strict ">".
              case 0:
                if (_handpays_amount_limit == 0)
                {
                  // The count test also passes whenever the limit is exactly 1, even with no
                  // cancelled credits in the window.
                  if (_handpays_count >= _handpays_count_limit || _handpays_count_limit == 1)
                  {
                    _custom_alarm_trigger = true;

                    _custom_alarm_message = "STR_CUSTOM_ALARMS_CANCELED_CREDIT_COUNT";
                    _custom_alarm_message_params[0] = _handpays_count.ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);                                       
                  }
                }
                else
                {
                  if (_handpays_amount > _handpays_amount_limit)
                  {
                    _custom_alarm_trigger = true;

                    _custom_alarm_message = "STR_CUSTOM_ALARMS_CANCELED_CREDIT_AMOUNT";
                    _custom_alarm_message_params[0] = ((Currency)_handpays_amount).ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);                    
                  }
                }
                break;

              case 1:
                // AMOUNT + QUANTIY 
                if (_handpays_count >= _handpays_count_limit || _handpays_count_limit == 1)
                {
                  // Mode 1 needs the count test and the strict amount test together.
                  if (_handpays_amount > _handpays_amount_limit)
                  {
                    _custom_alarm_trigger = true;
                    _custom_alarm_message = "STR_CUSTOM_ALARMS_CANCELED_CREDIT_AMOUNT_COUNT";
                    _custom_alarm_message_params[0] = _handpays_count.ToString();
                    _custom_alarm_message_params[1] = ((Currency)_handpays_amount).ToString();
                    _custom_alarm_message_params[2] = _period.ToString();
                    _custom_alarm_message_params[3] = GetPeriodUnitDescription(_period_unit);
                  }
                }
                break;

              case 2:
                // AMOUNT + QUANTIY  or AMOUNT 
                if (_handpays_count >= _handpays_count_limit || _handpays_count_limit == 1)
                {
                  // Mode 2 triggers whenever the count test passes, and uses the combined message
                  // only if the amount also exceeds its limit.
                  _custom_alarm_trigger = true;
                  if (_handpays_amount > _handpays_amount_limit)
                  {
                    _custom_alarm_message = "STR_CUSTOM_ALARMS_CANCELED_CREDIT_AMOUNT_COUNT";
                    _custom_alarm_message_params[0] = _handpays_count.ToString();
                    _custom_alarm_message_params[1] = ((Currency)_handpays_amount).ToString();
                    _custom_alarm_message_params[2] = _period.ToString();
                    _custom_alarm_message_params[3] = GetPeriodUnitDescription(_period_unit);
                  }
                  else
                  {
                    _custom_alarm_message = "STR_CUSTOM_ALARMS_CANCELED_CREDIT_COUNT";
                    _custom_alarm_message_params[0] = _handpays_count.ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);
                  }
                }
                else
                {
                  // When the count test fails, mode 2 can still trigger on the amount alone.
                  if (_handpays_amount > _handpays_amount_limit)
                  {
                    _custom_alarm_trigger = true;

                    _custom_alarm_message = "STR_CUSTOM_ALARMS_CANCELED_CREDIT_AMOUNT";
                    _custom_alarm_message_params[0] = ((Currency)_handpays_amount).ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);                     
                  }
                }
                break;
            }
          }
        }

        // Update TERMINAL_STATUS and insert the alarm
        if (_custom_alarm_trigger && !Trx_SetStatusBitmaskAndInsertAlarm(CustomAlarmsTypes.CancelledCredits, TerminalId, _flags, true, _provider, _terminal_name, _custom_alarm_message, _custom_alarm_message_params, Trx))
        {
          // The helper was asked to set bit 2 of the jackpot mask and failed, so the failure is
          // passed up.
          return false;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Counts existing TerminalSASMachine alarms with the coin-jam counterfeit code and Error
    /// severity for this terminal inside the window. When that count reaches the limit, it sets bit
    /// 4 of the terminal's bill flags and inserts a custom alarm. There is no amount limit and no
    /// logical operator here.
    /// </summary>
    private static Boolean Trx_CounterfeitAlarm(Int32 TerminalId, SqlTransaction Trx)
    {
      int _period_unit;
      int _period;
      int _counterfeit_count_limit;
      int _flags;
      string _provider;
      string _terminal_name;
      int _counterfeit_count;
      string _custom_alarm_message;
      string[] _custom_alarm_message_params;

      _custom_alarm_message = "";
      // There are three slots because the counterfeit message takes count, period and unit.
      _custom_alarm_message_params = new String[] { "", "", "" };

      try
      {
        // Check if the CustomAlarm is enabled
        if (!GeneralParam.GetBoolean("Alarms", "Counterfeit.Enabled", false))
        {
          return true;
        }

        _period_unit = GeneralParam.GetInt32("Alarms", "Counterfeit.PeriodUnderStudy.Unit", 0, 0, 3);
        _period = GeneralParam.GetInt32("Alarms", "Counterfeit.PeriodUnderStudy.Value", 0);
        // The limit defaults to 0, and "count >= 0" always holds. With the default, an enabled
        // alarm therefore triggers on every call, even when no counterfeit alarm exists in the
        // window.
        _counterfeit_count_limit = GeneralParam.GetInt32("Alarms", "Counterfeit.Limit.Quantity", 0);

        // The derived table A1 groups matching ALARMS rows by source id, so it holds at most one
        // row for this terminal. The LEFT JOIN with ISNULL turns "no such alarms" into 0, and
        // TS_BILL_FLAGS supplies the mask this alarm toggles.
        String _sql_query = new StringBuilder()
          .AppendLine("     SELECT   ISNULL(TS_BILL_FLAGS,0) AS BILL_FLAGS ")
          .AppendLine("            , TE_NAME ")
          .AppendLine("            , TE_PROVIDER_ID ")
          .AppendLine("            , ISNULL(A1.COUNTERFEIT_EXCEEDED,0) AS COUNTERFEIT_EXCEEDED ")
          .AppendLine("       FROM   TERMINALS ")
          .AppendLine("  LEFT JOIN   TERMINAL_STATUS ON   TE_TERMINAL_ID = TS_TERMINAL_ID ")
          .AppendLine("  LEFT JOIN ( ")
          .AppendLine("            SELECT   AL_SOURCE_ID AS TERMINAL_ID ")
          .AppendLine("                   , COUNT(1)     AS COUNTERFEIT_EXCEEDED ")
          .AppendLine("              FROM   ALARMS ")
          .AppendLine("             WHERE   AL_ALARM_CODE  = @pAlarmCode ")
          .AppendLine("               AND   AL_SEVERITY    = @pAlarmSeverity ")
          .AppendLine("               AND   AL_SOURCE_CODE = @pAlarmSourceCode ")
          .AppendLine("               AND   AL_SOURCE_ID   = @pTerminalId ")
          .AppendLine("               AND   AL_DATETIME    > DATEADD(#UNIT#, -@pInterval, GETDATE()) ")
          .AppendLine("          GROUP BY   AL_SOURCE_ID ")
          .AppendLine("          ) AS A1 ON A1.TERMINAL_ID = TE_TERMINAL_ID ")
          .AppendLine("      WHERE   TE_TERMINAL_ID = @pTerminalId ")
          .Replace("#UNIT#", GetPeriodUnitString(_period_unit))
          .ToString();

        using (SqlCommand _sql_cmmd = new SqlCommand(_sql_query, Trx.Connection, Trx))
        {
          _sql_cmmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          // These three values pick out the counterfeit alarms themselves. The alarm this method
          // registers uses a different code and Info severity, so its own alarms never count
          // toward the total.
          _sql_cmmd.Parameters.Add("@pAlarmCode", SqlDbType.Int).Value = (int)AlarmCode.TerminalSASMachine_CoinFault_CoinJammed_Counterfeit;
          _sql_cmmd.Parameters.Add("@pAlarmSeverity", SqlDbType.Int).Value = (int)AlarmSeverity.Error;
          _sql_cmmd.Parameters.Add("@pAlarmSourceCode", SqlDbType.Int).Value = (int)AlarmSourceCode.TerminalSASMachine;
          _sql_cmmd.Parameters.Add("@pInterval", SqlDbType.Int).Value = _period;

          using (SqlDataReader _sql_reader = _sql_cmmd.ExecuteReader())
          {
            // As in the other checks, no row means the terminal is not in TERMINALS, and the
            // result is false.
            if (!_sql_reader.Read())
            {
              return false; // No data
            }

            // Get data
            _flags = _sql_reader.GetInt32(0);
            _terminal_name = _sql_reader.GetString(1);
            _provider = _sql_reader.GetString(2);
            // COUNT yields int, so GetInt32 matches the column type. ISNULL guarantees the value
            // is never NULL.
            _counterfeit_count = _sql_reader.GetInt32(3);
          }
        }

        // ">=" is inclusive: with limit 3, exactly 3 counterfeit alarms trigger.
        if (_counterfeit_count >= _counterfeit_count_limit)
        {
          _custom_alarm_message = "STR_CUSTOM_ALARMS_COUNTERFEIT";
          _custom_alarm_message_params[0] = _counterfeit_count.ToString();
          _custom_alarm_message_params[1] = _period.ToString();
          _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);

          // Update TERMINAL_STATUS and insert alarm
          if (!Trx_SetStatusBitmaskAndInsertAlarm(CustomAlarmsTypes.Counterfeit, TerminalId, _flags, true, _provider, _terminal_name, _custom_alarm_message, _custom_alarm_message_params, Trx))
          {
            // Only a failing helper makes this check fail. When the count stays below the limit,
            // nothing is written and the method returns true.
            return false;
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Computes won/played as a percentage from hourly SAS meter history within the window and
    /// compares it with the terminal's theoretical payout plus or minus the configured tolerances.
    /// Unlike the other checks, it passes the trigger result as NewFlagStatus, so the helper can
    /// clear the payout bit as well as set it.
    /// </summary>
    private static Boolean Trx_PayoutAlarm(Int32 TerminalId, SqlTransaction Trx)
    {

      int _period_unit;
      int _period;

      string _terminal_provider;
      string _terminal_name;
      decimal _theoretical_payout;
      decimal _played_amount;
      decimal _won_amount;
      decimal _percentage;

      int _flags;

      bool _custom_alarm_trigger;
      string _custom_alarm_message;
      string[] _custom_alarm_message_params;

      _custom_alarm_message = "";
      // Three slots for percentage, period and unit text.
      _custom_alarm_message_params = new String[] { "", "", "" };

      try
      {
        // Check if the CustomAlarm is enabled
        if (!GeneralParam.GetBoolean("Alarms", "Payout.Enabled", false))
        {
          return true;
        }

        // Only the period is read here. The upper and lower tolerances are read inside the loop
        // below, once per row.
        _period_unit = GeneralParam.GetInt32("Alarms", "Payout.PeriodUnderStudy.Unit", 0, 0, 3);
        _period = GeneralParam.GetInt32("Alarms", "Payout.PeriodUnderStudy.Value", 0);


        // The query has no WHERE clause, so it returns one row per terminal grouped by
        // TE_TERMINAL_ID, and the loop below evaluates each of them. The A3 derived table sums
        // meter code 0 into PLAYED and code 1 into WON, dividing each sum by 100 and casting it to
        // DECIMAL(18,2). A terminal with no meter rows gets 0 for both. TE_THEORETICAL_PAYOUT
        // falls back to the TerminalDefaultPayout parameter when it is NULL.
        String _sql_query = new StringBuilder()
          .AppendLine("     SELECT   ISNULL(TS_PLAYED_WON_FLAGS,0) AS PLAYED_WON_FLAGS ")
          .AppendLine("            , TE_NAME ")
          .AppendLine("            , TE_PROVIDER_ID ")
          .AppendLine("            , SUM(ISNULL(TE_THEORETICAL_PAYOUT, @pGPPayOut)) AS THEORETICAL_PAYOUT")
          .AppendLine("            , SUM(ISNULL(A3.PLAYED,0)) AS CURRENT_PAYOUT_PLAYED ")
          .AppendLine("            , SUM(ISNULL(A3.WON,0)) AS CURRENT_PAYOUT_WON")
          .AppendLine("            , TE_TERMINAL_ID ")
          .AppendLine("       FROM   TERMINALS ")
          .AppendLine("  LEFT JOIN   TERMINAL_STATUS ON   TE_TERMINAL_ID = TS_TERMINAL_ID ")
          .AppendLine("  LEFT JOIN ( ")
          .AppendLine("            SELECT   TSMH_TERMINAL_ID     AS TERMINAL_ID ")
          .AppendLine("                   , CAST(SUM(CASE WHEN TSMH_METER_CODE = 0 THEN TSMH_METER_INCREMENT ELSE 0 END)/100 AS DECIMAL(18,2)) AS PLAYED ")
          .AppendLine("                   , CAST(SUM(CASE WHEN TSMH_METER_CODE = 1 THEN TSMH_METER_INCREMENT ELSE 0 END)/100 AS DECIMAL(18,2)) AS WON ")
          .AppendLine("              FROM   TERMINAL_SAS_METERS_HISTORY ")
          .AppendLine("             WHERE   TSMH_METER_CODE IN (0,1) ")// 0 - PlayedMetter - 1 - WonMetter
          .AppendLine("               AND   TSMH_TYPE = @pTsmhType ")
          .AppendLine("               AND   TSMH_DATETIME > DATEADD(#UNIT#, -@pInterval, GETDATE()) ")
          .AppendLine("          GROUP BY   TSMH_TERMINAL_ID ")
          .AppendLine("          ) AS A3 ON A3.TERMINAL_ID = TE_TERMINAL_ID ")
          .AppendLine("   GROUP BY TS_PLAYED_WON_FLAGS, TE_NAME, TE_PROVIDER_ID, TE_TERMINAL_ID ")
          .Replace("#UNIT#", GetPeriodUnitString(_period_unit))
          .ToString();
        
        // The rows are read into a DataTable rather than with a reader, because each row leads to
        // further commands on the same connection. A reader left open would block those commands.
        DataTable _data_table;
        using (SqlCommand _sql_cmmd = new SqlCommand(_sql_query, Trx.Connection, Trx))
        {
          _sql_cmmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmmd.Parameters.Add("@pGPPayOut", SqlDbType.Decimal).Value = GeneralParam.GetDecimal("PlayerTracking", "TerminalDefaultPayout");
          // Only HOURLY meter history rows count toward played and won.
          _sql_cmmd.Parameters.Add("@pTsmhType", SqlDbType.Int).Value = TerminalSasMeters.SasMeterHistoryType.HOURLY;
          _sql_cmmd.Parameters.Add("@pInterval", SqlDbType.Int).Value = _period;

          using (SqlDataAdapter _adap = new SqlDataAdapter(_sql_cmmd))
          {
            _data_table = new DataTable();

            _adap.Fill(_data_table);
          }
        }

        // With no rows the loop is skipped and the method returns true.
        if (_data_table.Rows.Count > 0)
        {
          foreach (DataRow _row in _data_table.Rows)
          {
            // The direct casts need the column types to match: the ISNULL'd flags as int, the name
            // and provider as non-NULL strings, and the sums as decimal. A DBNull value makes the
            // cast throw, and the catch turns that into false.
            _flags = (int)_row[0];
            _terminal_name = (string)_row[1];
            _terminal_provider = (string)_row[2];
            _theoretical_payout = (decimal)_row[3];
            _played_amount = (decimal)_row[4];
            _won_amount = (decimal)_row[5];

            //To avoid a division by 0
            _percentage = 0;
            // TerminalId is replaced with each row's own terminal id, so the status update and the
            // alarm go to the terminal being evaluated.
            TerminalId = (Int32)_row[6];

            // Played amount 0 leaves the percentage at 0 instead of dividing by zero.
            if (_played_amount > 0)
            {
              // Example: won 950.00 and played 1000.00 give 95.00. The value is rounded to two
              // decimals before it is compared and shown.
              _percentage = Math.Round((_won_amount /_played_amount) * 100, 2);
            }

            // A percentage of 0 never triggers. Because the trigger is passed as the new flag
            // status, a terminal with no play also has its payout bit cleared.
            if (_percentage == 0)
            {
              _custom_alarm_trigger = false;
            }
            else
            {
              // The alarm fires outside the band [theoretical - lower, theoretical + upper].
              // Example: theoretical 92, upper 2, lower 3 gives a band of 89 to 94, so 95.00
              // triggers and 90.00 does not. Both tolerances default to 0, which makes any
              // non-zero mismatch trigger.
              _custom_alarm_trigger = (_percentage > _theoretical_payout + GeneralParam.GetDecimal("Alarms", "Payout.Limit.Upper", 0)
                || _percentage < _theoretical_payout - GeneralParam.GetDecimal("Alarms", "Payout.Limit.Lower", 0));
            }

            // The message and its parameters are filled even when there is no trigger. The helper
            // registers an alarm only when the flag goes from off to on.
            _custom_alarm_message = "STR_CUSTOM_ALARMS_PAYOUT";
            _custom_alarm_message_params[0] = _percentage.ToString();
            _custom_alarm_message_params[1] = _period.ToString();
            _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);
            // Update TERMINAL_STATUS and insert or delete the alarm
            if (!Trx_SetStatusBitmaskAndInsertAlarm(CustomAlarmsTypes.Payout, TerminalId, _flags, _custom_alarm_trigger, _terminal_provider, _terminal_name, _custom_alarm_message, _custom_alarm_message_params, Trx))
            {
              // The first helper failure stops the loop and returns false, and the remaining rows
              // are not evaluated.
              return false;
            }
          }
        }  
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
      return true;
    }

    /// <summary>
    /// Sums played amount and played count from PLAY_SESSIONS that finished inside the window for
    /// one terminal. It applies the same three limit modes as the handpay checks, and when they
    /// pass it sets bit 1 of TS_PLAYED_WON_FLAGS.
    /// </summary>
    private static Boolean Trx_PlayedAlarm(Int32 TerminalId, SqlTransaction Trx)
    {
      string _sql_query;
      SqlCommand _sql_cmmd;
      int _period_unit;
      int _period;
      int _played_count_limit;
      decimal _played_amount_limit;
      int _logical_operator;
      int _flags;
      string _provider;
      string _terminal_name;
      decimal _played_amount;
      int _played_count;
      Boolean _custom_alarm_trigger;
      string _custom_alarm_message;
      string[] _custom_alarm_message_params;


      _played_count = 0;
      _played_amount = 0;
      _flags = 0;

      _custom_alarm_trigger = false;
      _custom_alarm_message = "";
      _custom_alarm_message_params = new String[] { "", "", "", "" };

      try
      {
        // Check if the CustomAlarm is enabled
        if (!GeneralParam.GetBoolean("Alarms", "Played.Enabled", false))
        {
          return true;
        }

        // The window comes from the shared PlayedWon parameters, so this check and the won check
        // always look at the same period. The limits are specific to Played.
        _period_unit = GeneralParam.GetInt32("Alarms", "PlayedWon.PeriodUnderStudy.Unit", 0, 0, 3);
        _period = GeneralParam.GetInt32("Alarms", "PlayedWon.PeriodUnderStudy.Value", 0);
        _played_count_limit = GeneralParam.GetInt32("Alarms", "Played.Limit.Quantity", 0);
        _played_amount_limit = GeneralParam.GetDecimal("Alarms", "Played.Limit.Amount", 0);
        _logical_operator = GeneralParam.GetInt32("Alarms", "Played.Limit.LogicalOperator", 0, 0, 2);

        // The LEFT JOIN on PLAY_SESSIONS keeps the terminal row with zero totals when no session
        // finished in the window. The flags come from the same column that the payout and
        // high-roller checks use.
        _sql_query = new StringBuilder()
          .AppendLine("     SELECT   ISNULL(TS_PLAYED_WON_FLAGS,0) AS PLAYED_WON_FLAGS ")
          .AppendLine("            , TE_NAME ")
          .AppendLine("            , TE_PROVIDER_ID ")
          .AppendLine("            , ISNULL(SUM(PS_PLAYED_AMOUNT),0) AS PLAYED_AMOUNT ")
          .AppendLine("            , ISNULL(SUM(PS_PLAYED_COUNT),0) AS PLAYED_COUNT ")
          .AppendLine("       FROM   TERMINALS ")
          .AppendLine("  LEFT JOIN   TERMINAL_STATUS ON   TE_TERMINAL_ID = TS_TERMINAL_ID ")
          .AppendLine("  LEFT JOIN   PLAY_SESSIONS ON PS_TERMINAL_ID = TE_TERMINAL_ID ")
          .AppendLine("        AND   PS_TERMINAL_ID = @pTerminalId ")
          .AppendLine("        AND   PS_FINISHED > DATEADD(#UNIT#, -@pInterval, GETDATE()) ")
          .AppendLine("      WHERE   TE_TERMINAL_ID = @pTerminalId ")
          .AppendLine("   GROUP BY   TS_PLAYED_WON_FLAGS, TE_NAME, TE_PROVIDER_ID ")
          .Replace("#UNIT#", GetPeriodUnitString(_period_unit))
          .ToString();

        
        using (_sql_cmmd = new SqlCommand(_sql_query, Trx.Connection, Trx))
        {
          _sql_cmmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmmd.Parameters.Add("@pInterval", SqlDbType.Int).Value = _period;

          using (SqlDataReader _sql_reader = _sql_cmmd.ExecuteReader())
          {
            // A missing terminal row is treated as failure.
            if (!_sql_reader.Read())
            {
              return false; // No data
            }

            // Get data
            _flags = _sql_reader.GetInt32(0);
            _terminal_name = _sql_reader.GetString(1);
            _provider = _sql_reader.GetString(2);
            _played_amount = _sql_reader.GetDecimal(3);
            _played_count = _sql_reader.GetInt32(4);

            // Mode 0 tests count or amount depending on whether the amount limit is 0. Mode 1
            // needs both. Mode 2 needs the count, or failing that the amount.
            switch (_logical_operator)
            {
              case 0:
                if (_played_amount_limit == 0)
                {
                  // Count passes at or above the limit, or whenever the limit is exactly 1. With a
                  // limit of 0 it passes for any count.
                  if (_played_count >= _played_count_limit || _played_count_limit == 1)
                  {
                    _custom_alarm_trigger = true;

                    _custom_alarm_message = "STR_CUSTOM_ALARMS_PLAYED_COUNT";
                    _custom_alarm_message_params[0] = _played_count.ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);                    
                  }
                }
                else
                {
                  if (_played_amount > _played_amount_limit)
                  {
                    _custom_alarm_trigger = true;

                    _custom_alarm_message = "STR_CUSTOM_ALARMS_PLAYED_AMOUNT";
                    _custom_alarm_message_params[0] = ((Currency)_played_amount).ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);                    
                  }
                }
                break;

              case 1:
                // AMOUNT + QUANTIY 
                if (_played_count >= _played_count_limit || _played_count_limit == 1)
                {
                  // Mode 1 alarms only when the count test passes and the played amount strictly
                  // exceeds its limit.
                  if (_played_amount > _played_amount_limit)
                  {
                    _custom_alarm_trigger = true;
                    _custom_alarm_message = "STR_CUSTOM_ALARMS_PLAYED_AMOUNT_COUNT";
                    _custom_alarm_message_params[0] = _played_count.ToString();
                    _custom_alarm_message_params[1] = ((Currency)_played_amount).ToString();
                    _custom_alarm_message_params[2] = _period.ToString();
                    _custom_alarm_message_params[3] = GetPeriodUnitDescription(_period_unit);
                  }
                }
                break;

              case 2:
                // AMOUNT + QUANTIY  or AMOUNT 
                if (_played_count >= _played_count_limit || _played_count_limit == 1)
                {
                  // Once the count passes, mode 2 always triggers. The amount then decides between
                  // the combined message and the count-only message.
                  _custom_alarm_trigger = true;
                  if (_played_amount > _played_amount_limit)
                  {
                    _custom_alarm_message = "STR_CUSTOM_ALARMS_PLAYED_AMOUNT_COUNT";
                    _custom_alarm_message_params[0] = _played_count.ToString();
                    _custom_alarm_message_params[1] = ((Currency)_played_amount).ToString();
                    _custom_alarm_message_params[2] = _period.ToString();
                    _custom_alarm_message_params[3] = GetPeriodUnitDescription(_period_unit);
                  }
                  else
                  {
                    _custom_alarm_message = "STR_CUSTOM_ALARMS_PLAYED_COUNT";
                    _custom_alarm_message_params[0] = _played_count.ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);
                  }
                }
                else
                {
                  // Amount-only fallback for mode 2: with limit 1000, 1000.01 played triggers and
                  // exactly 1000 does not.
                  if (_played_amount > _played_amount_limit)
                  {
                    _custom_alarm_trigger = true;

                    _custom_alarm_message = "STR_CUSTOM_ALARMS_PLAYED_AMOUNT";
                    _custom_alarm_message_params[0] = ((Currency)_played_amount).ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);                    
                  }
                }
                break;
            }
          }
        }

        // Update TERMINAL_STATUS and insert the alarm
        if (_custom_alarm_trigger && !Trx_SetStatusBitmaskAndInsertAlarm(CustomAlarmsTypes.Played, TerminalId, _flags, true, _provider, _terminal_name, _custom_alarm_message, _custom_alarm_message_params, Trx))
        {
          // This check never clears bit 1: the helper is called only when the alarm triggered, and
          // always with true.
          return false;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Mirrors Trx_PlayedAlarm over PS_WON_AMOUNT and PS_WON_COUNT with the Won.* limits. It shares
    /// the PlayedWon window and sets bit 2 of TS_PLAYED_WON_FLAGS when the limits are crossed.
    /// </summary>
    private static Boolean Trx_WonAlarm(Int32 TerminalId, SqlTransaction Trx)
    {
      string _sql_query;
      SqlCommand _sql_cmmd;
      int _period_unit;
      int _period;
      int _won_count_limit;
      decimal _won_amount_limit;
      int _logical_operator;
      int _flags;
      string _provider;
      string _terminal_name;
      decimal _won_amount;
      int _won_count;
      Boolean _custom_alarm_trigger;
      string _custom_alarm_message;
      string[] _custom_alarm_message_params;


      _won_count = 0;
      _won_amount = 0;
      _flags = 0;

      _custom_alarm_trigger = false;
      _custom_alarm_message = "";
      _custom_alarm_message_params = new String[] { "", "", "", "" };

      try
      {
        // Check if the CustomAlarm is enabled
        if (!GeneralParam.GetBoolean("Alarms", "Won.Enabled", false))
        {
          return true;
        }

        // Same window as the played check, so played and won totals always cover the same
        // sessions.
        _period_unit = GeneralParam.GetInt32("Alarms", "PlayedWon.PeriodUnderStudy.Unit", 0, 0, 3);
        _period = GeneralParam.GetInt32("Alarms", "PlayedWon.PeriodUnderStudy.Value", 0);
        _won_count_limit = GeneralParam.GetInt32("Alarms", "Won.Limit.Quantity", 0);
        _won_amount_limit = GeneralParam.GetDecimal("Alarms", "Won.Limit.Amount", 0);
        _logical_operator = GeneralParam.GetInt32("Alarms", "Won.Limit.LogicalOperator", 0, 0, 2);

        // The totals cover sessions whose PS_FINISHED falls after the window start. A session that
        // has not finished (NULL PS_FINISHED) fails the comparison and is left out of the sums.
        _sql_query = new StringBuilder()
          .AppendLine("     SELECT   ISNULL(TS_PLAYED_WON_FLAGS,0) AS PLAYED_WON_FLAGS ")
          .AppendLine("            , TE_NAME ")
          .AppendLine("            , TE_PROVIDER_ID ")
          .AppendLine("            , ISNULL(SUM(PS_WON_AMOUNT),0) AS WON_AMOUNT ")
          .AppendLine("            , ISNULL(SUM(PS_WON_COUNT),0) AS WON_COUNT ")
          .AppendLine("       FROM   TERMINALS ")
          .AppendLine("  LEFT JOIN   TERMINAL_STATUS ON   TE_TERMINAL_ID = TS_TERMINAL_ID ")
          .AppendLine("  LEFT JOIN   PLAY_SESSIONS ON PS_TERMINAL_ID = TE_TERMINAL_ID ")
          .AppendLine("        AND   PS_TERMINAL_ID = @pTerminalId ")
          .AppendLine("        AND   PS_FINISHED > DATEADD(#UNIT#, -@pInterval, GETDATE()) ")
          .AppendLine("      WHERE   TE_TERMINAL_ID = @pTerminalId ")
          .AppendLine("   GROUP BY   TS_PLAYED_WON_FLAGS, TE_NAME, TE_PROVIDER_ID ")
          .Replace("#UNIT#", GetPeriodUnitString(_period_unit))
          .ToString();


        using (_sql_cmmd = new SqlCommand(_sql_query, Trx.Connection, Trx))
        {
          _sql_cmmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmmd.Parameters.Add("@pInterval", SqlDbType.Int).Value = _period;

          using (SqlDataReader _sql_reader = _sql_cmmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              return false; // No data
            }

            // Get data
            _flags = _sql_reader.GetInt32(0);
            _terminal_name = _sql_reader.GetString(1);
            _provider = _sql_reader.GetString(2);
            _won_amount = _sql_reader.GetDecimal(3);
            _won_count = _sql_reader.GetInt32(4);

            // Same three limit modes as the played check, applied to won count and won amount.
            switch (_logical_operator)
            {
              case 0:
                if (_won_amount_limit == 0)
                {
                  if (_won_count >= _won_count_limit || _won_count_limit == 1)
                  {
                    _custom_alarm_trigger = true;

                    _custom_alarm_message = "STR_CUSTOM_ALARMS_WON_COUNT";
                    _custom_alarm_message_params[0] = _won_count.ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);                    
                  }
                }
                else
                {
                  if (_won_amount > _won_amount_limit)
                  {
                    _custom_alarm_trigger = true;

                    _custom_alarm_message = "STR_CUSTOM_ALARMS_WON_AMOUNT";
                    _custom_alarm_message_params[0] = ((Currency)_won_amount).ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);                   
                  }
                }
                break;

              case 1:
                // AMOUNT + QUANTIY 
                if (_won_count >= _won_count_limit || _won_count_limit == 1)
                {
                  if (_won_amount > _won_amount_limit)
                  {
                    _custom_alarm_trigger = true;
                    _custom_alarm_message = "STR_CUSTOM_ALARMS_WON_AMOUNT_COUNT";
                    _custom_alarm_message_params[0] = _won_count.ToString();
                    _custom_alarm_message_params[1] = ((Currency)_won_amount).ToString();
                    _custom_alarm_message_params[2] = _period.ToString();
                    _custom_alarm_message_params[3] = GetPeriodUnitDescription(_period_unit);
                  }
                }
                break;

              case 2:
                // AMOUNT + QUANTIY  or AMOUNT 
                if (_won_count >= _won_count_limit || _won_count_limit == 1)
                {
                  // In mode 2 a passing count test alone sets the trigger. The amount test only
                  // chooses which message text is used.
                  _custom_alarm_trigger = true;
                  if (_won_amount > _won_amount_limit)
                  {
                    _custom_alarm_message = "STR_CUSTOM_ALARMS_WON_AMOUNT_COUNT";
                    _custom_alarm_message_params[0] = _won_count.ToString();
                    _custom_alarm_message_params[1] = ((Currency)_won_amount).ToString();
                    _custom_alarm_message_params[2] = _period.ToString();
                    _custom_alarm_message_params[3] = GetPeriodUnitDescription(_period_unit);
                  }
                  else
                  {
                    _custom_alarm_message = "STR_CUSTOM_ALARMS_WON_COUNT";
                    _custom_alarm_message_params[0] = _won_count.ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);                    
                  }
                }
                else
                {
                  // In mode 2 a failed count test can still trigger when the won amount strictly
                  // exceeds its limit.
                  if (_won_amount > _won_amount_limit)
                  {
                    _custom_alarm_trigger = true;

                    _custom_alarm_message = "STR_CUSTOM_ALARMS_WON_AMOUNT";
                    _custom_alarm_message_params[0] = ((Currency)_won_amount).ToString();
                    _custom_alarm_message_params[1] = _period.ToString();
                    _custom_alarm_message_params[2] = GetPeriodUnitDescription(_period_unit);                    
                  }
                }
                break;
            }
          }
        }

        // Update TERMINAL_STATUS and insert the alarm
        if (_custom_alarm_trigger && !Trx_SetStatusBitmaskAndInsertAlarm(CustomAlarmsTypes.Won, TerminalId, _flags, true, _provider, _terminal_name, _custom_alarm_message, _custom_alarm_message_params, Trx))
        {
          // The failure is passed up and nothing else runs after it in this method.
          return false;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Get Coin In for Highroller (summarized version : Betaverage and sum)
    /// </summary>
    private static DataTable GetAmountForHighroller(List<string> Play_Session_id, String Filter, SqlTransaction Trx)
    {
      // Turns the session ids into a numeric IN list and sums and averages PLAYS.PL_PLAYED_AMOUNT
      // per session since the cut-off. It then keeps only the rows that match Filter, a DataTable
      // expression built by Trx_HighrollerAlarm. Returns null when no id is numeric or when any
      // step throws.
      DataTable _data_table_temp;
      DataTable _data_table;
      Int32 _highroller_study_period;
      String _play_session_in;

      try
      {
        List<String> _numeric_ids = new List<String>();
        foreach (String _id in Play_Session_id)
        {
          Int64 _value;
          // Only ids that parse as Int64 reach the SQL text, and they are written back from the
          // parsed value. Anything else is dropped quietly, so the IN list holds nothing but
          // digits and minus signs.
          if (Int64.TryParse(_id, out _value))
          {
            _numeric_ids.Add(_value.ToString());
          }
        }

        _play_session_in = String.Join(",", _numeric_ids.ToArray());

        // An empty list would make "IN ()" invalid SQL, so the method returns null, which the
        // caller treats as "no sessions to alarm on".
        if (_play_session_in == String.Empty)
        {
          return null;
        }

        StringBuilder _sb = new StringBuilder();
        // This value is applied with AddMinutes below, so it is always counted in minutes whatever
        // unit the HighRoller parameters name.
        _highroller_study_period = GeneralParam.GetInt32("Alarms", "HighRoller.PeriodUnderStudy.Value", 0);
        _sb.AppendLine("SELECT      PL_PLAY_SESSION_ID                       ");
        _sb.AppendLine("          , SUM(PL_PLAYED_AMOUNT) AS PS_PLAYED_AMOUNT");
        _sb.AppendLine("          , AVG(PL_PLAYED_AMOUNT) AS PS_AVERAGE_BET  ");
        _sb.AppendLine("      FROM  PLAYS                                    ");
        // AppendFormat adds no newline, but the trailing spaces in this fragment and the leading
        // spaces in the next keep the WHERE and AND clauses apart.
        _sb.AppendFormat("   WHERE  PL_PLAY_SESSION_ID IN ({0})              ", _play_session_in);
        _sb.AppendLine("       AND  PL_DATETIME > @pDateStudied              ");
        _sb.AppendLine("  GROUP BY  PL_PLAY_SESSION_ID                       ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // The cut-off is computed in .NET from WGDB.Now and bound as a DateTime parameter, not
          // taken from the database clock.
          _cmd.Parameters.Add("@pDateStudied", SqlDbType.DateTime).Value =  WGDB.Now.AddMinutes(-_highroller_study_period);
          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _data_table_temp = new DataTable();
            _da.Fill(_data_table_temp);

            // Filtrer data
            DataRow[] _dr_temp = _data_table_temp.Select(Filter);

            // Clone copies only the schema. ImportRow then copies each filtered row in, because a
            // row that already belongs to one DataTable cannot be added to another. With an empty
            // Filter, Select returns every row.
            _data_table = _data_table_temp.Clone();
            foreach (DataRow _newrow in _dr_temp)
            {
              _data_table.ImportRow(_newrow);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        // Any failure is logged and yields null, which the caller treats the same as no data.
        _data_table = null;
      }

      return _data_table;

    }

    /// <summary>
    /// Takes the caller's player sessions in Tables[0] and keeps those that pass the configured
    /// bet-average and coin-in limits, first on the given row and again on PLAYS totals fetched by
    /// GetAmountForHighroller. For each qualifying player it sets the high-roller bit on that row's
    /// terminal and inserts an alarm. Anonymous players get a separate type and bit, and are
    /// skipped unless ProcessAnonymous is on.
    /// </summary>
    private static Boolean Trx_HighrollerAlarm(DataSet _ds_customers_playing, SqlTransaction Trx)
    {

      Int32 _period_unit;
      Int32 _period;

      Int32 _playedwon_flag;
      Int32 _te_terminal_id;
      String _te_name;
      String _te_provider_id;
      String _pv_name;

      decimal _bet_average_limit;
      decimal _coin_in_limit;

      decimal _bet_average;
      decimal _coin_in;

      String _c_custumername;
      String _card_number;
      Boolean _process_anonymous;
      String _custom_alarm_message;
      String[] _custom_alarm_message_params;

      _custom_alarm_message = "";
      // There are six slots: bet average, card number suffix, period, unit text, coin in and
      // anonymous suffix. All six are rewritten for every player, so nothing carries over from one
      // player to the next.
      _custom_alarm_message_params = new String[] { "", "", "", "", "", "" };

      try
      {
        // Check if the CustomAlarm is enabled
        if (!GeneralParam.GetBoolean("Alarms", "HighRoller.Enabled", false))
        {
          return true;
        }

        _period_unit = GeneralParam.GetInt32("Alarms", "HighRoller.PeriodUnderStudy.Unit", 0, 0, 3);
        _period = GeneralParam.GetInt32("Alarms", "HighRoller.PeriodUnderStudy.Value", 0);
        _bet_average_limit = GeneralParam.GetDecimal("Alarms", "HighRoller.Limit.BetAverage", 0);
        _coin_in_limit = GeneralParam.GetDecimal("Alarms", "HighRoller.Limit.CoinIn", 0);
        // By default anonymous players (AC_USER_TYPE 0) are left out. The check for this happens
        // per row inside the loop.
        _process_anonymous = GeneralParam.GetBoolean("Alarms", "HighRoller.ProcessAnonymous", false);

        // With neither limit positive, a unit of 0, or a non-positive period, the check returns
        // false rather than true, so an incomplete configuration is reported as failure even
        // though the alarm is enabled.
        if ((_bet_average_limit <= 0 && _coin_in_limit <= 0) || _period_unit == 0 || _period <= 0)
        {
          return false;
        }

        // Both limits give the general message, coin-in alone gives the coin-in text, and
        // bet-average alone gives the bet-average text. The case with neither was already excluded
        // above.
        _custom_alarm_message = _coin_in_limit > 0 ?
                                  _bet_average_limit > 0 ? "STR_CUSTOM_ALARMS_HIGHROLLER" : "STR_CUSTOM_ALARMS_HIGHROLLER_COIN_IN"
                                  : "STR_CUSTOM_ALARMS_HIGHROLLER_BET_AVERAGE";

        DateTime _date_studied;
        // The period is applied in minutes here too, whatever unit is configured.
        _date_studied = WGDB.Now.AddMinutes(-_period);

        String _filter;
        // Example: bet limit 50 and coin-in limit 1000 give "PS_AVERAGE_BET > 50 AND
        // PS_PLAYED_AMOUNT > 1000". With only one limit set, the filter has one term and no AND.
        // The numbers go through Format.LocalNumberToDBNumber before they are placed in the
        // expression.
        _filter = _bet_average_limit > 0 ? "PS_AVERAGE_BET > " + Format.LocalNumberToDBNumber(_bet_average_limit.ToString()) : "";
        _filter = _coin_in_limit > 0 ? _filter + (_bet_average_limit > 0 ? " AND " : "") + "PS_PLAYED_AMOUNT > " + Format.LocalNumberToDBNumber(_coin_in_limit.ToString()) : _filter;

        String _custumers_filter = String.Empty;

        if (_ds_customers_playing != null && _ds_customers_playing.Tables[0].Rows.Count > 0)
        {
          // The date column is chosen from the first row alone: PS_FINISHED if that row has it,
          // PS_STARTED otherwise. The cut-off is written as a quoted yyyy-MM-dd HH:mm:ss literal
          // that the DataTable expression compares. The bet and coin-in terms are included too, so
          // Tables[0] must carry PS_AVERAGE_BET and PS_PLAYED_AMOUNT columns or Select throws.
          _custumers_filter = _filter + (!_ds_customers_playing.Tables[0].Rows[0].IsNull("PS_FINISHED") ? " AND  PS_FINISHED >= '" : " AND  PS_STARTED >= '") + _date_studied.ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }

        // An empty filter string makes Select return every row of the table.
        DataRow[] _rows = _ds_customers_playing.Tables[0].Select(_custumers_filter);

        var _play_session_ids = new List<String>();

        foreach (DataRow _row in _rows)
        {
          // Ids go in as strings. GetAmountForHighroller parses them and drops any that are not
          // numeric.
          _play_session_ids.Add(_row["PS_PLAY_SESSION_ID"].ToString()); 
        }

        // The same bet and coin-in filter is applied again to the PLAYS totals, so a player must
        // pass on the caller's row and on the totals from PLAYS.
        DataTable _play_sessions = GetAmountForHighroller(_play_session_ids, _filter, Trx);

        // When no session survives the second filter, no alarm is raised and the method returns
        // true.
        if (_play_sessions != null && _play_sessions.Rows.Count > 0)
        {
          Int32 _user_type;

          foreach (DataRow _r_player_playing in _rows)
          {
            // With ProcessAnonymous off, rows whose AC_USER_TYPE is 0 (anonymous) are skipped.
            _user_type = (Int32)_r_player_playing["AC_USER_TYPE"];
            if ((!_process_anonymous) && _user_type == 0)
            {
              continue;
            }

            // Matches the player's session against the PLAYS totals. Players whose session was
            // dropped by the second filter are skipped here.
            DataRow[] _rows_center_session = _play_sessions.Select("PL_PLAY_SESSION_ID = " + _r_player_playing["PS_PLAY_SESSION_ID"].ToString());

            if (_rows_center_session.Length == 0)
            {
              continue;
            }
            
            // Like the played, won and payout checks, this reads the terminal's
            // TS_PLAYED_WON_FLAGS mask; the high-roller bits are 16 and 32 within it.
            _playedwon_flag = (int)_r_player_playing["PLAYED_WON_FLAGS"];
            _te_terminal_id = (Int32)_r_player_playing["TE_TERMINAL_ID"];
            _te_name = _r_player_playing["TE_NAME"].ToString();
            _te_provider_id = _r_player_playing["TE_PROV_ID"].ToString();
            // PV_NAME is optional: the column may be missing or NULL. In either case, or when it
            // is empty, the TE_PROV_ID text is used as the provider in the alarm source.
            _pv_name = String.Empty;
            if (_r_player_playing.Table.Columns.Contains("PV_NAME") && !_r_player_playing.IsNull("PV_NAME"))
            {
              _pv_name = _r_player_playing["PV_NAME"].ToString();
            }
            
            if (String.IsNullOrEmpty(_pv_name)) 
            {
              _pv_name = _te_provider_id;
            }

            // The figures shown in the alarm come from the PLAYS totals, not from the caller's
            // row.
            _bet_average = (decimal)_rows_center_session[0]["PS_AVERAGE_BET"];
            _coin_in = (decimal)_rows_center_session[0]["PS_PLAYED_AMOUNT"];
            // Track data is read only when Misc.IsCashlessMode or Misc.IsMico2Mode is true.
            // Otherwise the name stays empty and no card number is shown.
            _c_custumername = (Misc.IsCashlessMode() || Misc.IsMico2Mode()) ? _r_player_playing["AC_TRACK_DATA"].ToString() : String.Empty;
            _card_number = String.Empty;
            if (!String.IsNullOrEmpty(_c_custumername))
            {
              // Converts the track data into the external card-number form used in the alarm text.
              CardNumber.TrackDataToExternal(out _card_number, _c_custumername, 0);
            }

            // A disabled limit puts a blank in its slot. The bet slot gets a single space, which
            // also keeps parameter 0 non-empty, so the helper always formats the message with
            // parameters.
            _custom_alarm_message_params[0] = _bet_average_limit > 0 ? ((Currency)_bet_average).ToString() : " ";
            _custom_alarm_message_params[1] = String.IsNullOrEmpty(_card_number) ? "" : ", " + _card_number;
            _custom_alarm_message_params[2] = _period.ToString();
            // The unit text is always the one for unit 1, in line with the minute-based window
            // used above.
            _custom_alarm_message_params[3] = GetPeriodUnitDescription(1);
            _custom_alarm_message_params[4] = _coin_in_limit > 0 ? ((Currency)_coin_in).ToString() : "";
            // Non-anonymous players get an empty suffix, so the anonymous text appears only for
            // AC_USER_TYPE 0.
            _custom_alarm_message_params[5] = _user_type == 0 ? " " + Resource.String("STR_CUSTOM_ALARMS_HIGHROLLER_ANONYMOUS") : "";

            // Anonymous players use HighrollerAnonymous (bit 32) and others use Highroller (bit
            // 16), so each kind alarms once per terminal independently. The terminal comes from
            // the row, not from a parameter.
            if (!Trx_SetStatusBitmaskAndInsertAlarm((_user_type == 0) ? CustomAlarmsTypes.HighrollerAnonymous : CustomAlarmsTypes.Highroller,
                                                     _te_terminal_id, _playedwon_flag, true, _pv_name, _te_name, _custom_alarm_message, 
                                                     _custom_alarm_message_params, Trx))
            {
              return false;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns the DATEADD date part that replaces #UNIT# in the queries. For example, 1 gives
    /// MINUTE and 3 gives DAY. Any other value, including 0, falls into the HOUR branch.
    /// </summary>
    private static String GetPeriodUnitString(int PeriodUnit)
    {
      switch (PeriodUnit)
      {
        case 1: return "MINUTE";
        // Case 2 shares the default branch, so HOUR covers both an explicit 2 and any unlisted
        // value.
        case 2: 
        default: return "HOUR";
        case 3: return "DAY";
      }
    }

    /// <summary>
    /// Returns the localized unit text for the alarm messages. It follows the same mapping as
    /// GetPeriodUnitString, so the text matches the unit the query actually used.
    /// </summary>
    private static String GetPeriodUnitDescription(int PeriodUnit)
    {
      switch (PeriodUnit)
      {
        case 1: return Resource.String("STR_CUSTOM_ALARMS_MINUTE");
        case 2:
        default: return Resource.String("STR_CUSTOM_ALARMS_HOUR");
        case 3: return Resource.String("STR_CUSTOM_ALARMS_DAY");
      }
    }

    /// <summary>
    /// Activates or deactivates the bitmask flag related with the alarm type,
    /// updates the status and inserts the alarm.
    /// </summary>
    private static Boolean Trx_SetStatusBitmaskAndInsertAlarm(
                                                              CustomAlarmsTypes AlarmType, 
                                                              Int32 TerminalId, 
                                                              Int32 Flags, 
                                                              Boolean NewFlagStatus,
                                                              String ProviderId,
                                                              String TerminalName,
                                                              String AlarmMessage,
                                                              String[] AlarmMessageParam,
                                                              SqlTransaction Trx
                                                              )
    {
      // Maps the alarm type to a bit and an alarm code, then compares the bit's current state with
      // the requested one. An alarm is inserted only on an off-to-on change. The status row is
      // written only when the bit was off and the resulting mask is non-zero, or when it was on
      // and the resulting mask is zero. Clearing one bit while others stay set therefore writes
      // nothing.
      String _alarm_source;
      String _alarm_description;
      int    _bitmask_type;
      bool   _current_flag_status;
      int    _new_flags;
      long   _alarm_id;
      AlarmCode _alarm_code;

      DateTime _dummy_datetime;
      // This default DateTime fills Alarm.Register's date slot for the reported time, which is
      // unused because the alarm is registered as not reported.
      _dummy_datetime = new DateTime();

      // Stays 0 when no alarm is inserted, and that 0 is what DB_SetValue receives on a clearing
      // update.
      _alarm_id = 0;

      // The bit values repeat across types because each type reads its mask from its own column.
      // Jackpot 1 and cancelled credits 2 live in TS_JACKPOT_FLAGS, counterfeit 4 in
      // TS_BILL_FLAGS, and played 1, won 2, payout 4 and the high-roller bits 16 and 32 in
      // TS_PLAYED_WON_FLAGS.
      switch (AlarmType)
      {
        case CustomAlarmsTypes.Payout:
          _bitmask_type = 4;
          _alarm_code = AlarmCode.CustomAlarm_Payout;
          break;

        case CustomAlarmsTypes.Jackpot:
          _bitmask_type = 1;
          _alarm_code = AlarmCode.CustomAlarm_Jackpot;
          break;

        case CustomAlarmsTypes.CancelledCredits:
          _bitmask_type = 2;
          _alarm_code = AlarmCode.CustomAlarm_Canceled_Credit;
          break;

        case CustomAlarmsTypes.Counterfeit:
          _bitmask_type = 4;
          _alarm_code = AlarmCode.CustomAlarm_Counterfeit;
          break;

        case CustomAlarmsTypes.Played:
          _bitmask_type = 1;
          _alarm_code = AlarmCode.CustomAlarm_Played;
          break;

        case CustomAlarmsTypes.Won:
          _bitmask_type = 2;
          _alarm_code = AlarmCode.CustomAlarm_Won;
          break;
        case CustomAlarmsTypes.Highroller:
          _bitmask_type = 16;
          _alarm_code = AlarmCode.CustomAlarm_HighRoller;
          break;
        case CustomAlarmsTypes.HighrollerAnonymous:
          _bitmask_type = 32;
          _alarm_code = AlarmCode.CustomAlarm_HighRoller_Anonymous;
          break;

        default:
          // An unmapped type writes nothing and makes the caller return false.
          return false;
      }

      // Both the current-state test and the new mask are computed before the try, from the Flags
      // value the caller read in the same transaction.
      _current_flag_status = TerminalStatusFlags.IsFlagActived(Flags, _bitmask_type);

      _new_flags = TerminalStatusFlags.UpdateBitmask(Flags, _bitmask_type, NewFlagStatus);

      try
      {
        // No alarm is inserted while the bit is already set. A condition that stays true raises
        // one alarm until something clears the bit.
        if (!_current_flag_status && NewFlagStatus)
        {
          _alarm_source = Misc.ConcatProviderAndTerminal(ProviderId, TerminalName);

          // An empty first parameter means the message is used without placeholders. Otherwise the
          // parameters are passed to Resource.String for formatting.
          _alarm_description = String.IsNullOrEmpty(AlarmMessageParam[0]) ? Resource.String(AlarmMessage) : Resource.String(AlarmMessage, AlarmMessageParam);
          // The alarm is registered under the TerminalSASMachine source with Info severity and the
          // current WGDB time, in the same transaction. A false result stops the method before the
          // status row is touched.
          if (!Alarm.Register(
                  AlarmSourceCode.TerminalSASMachine,
                  TerminalId,
                  _alarm_source,
                  (UInt32)_alarm_code,
                  _alarm_description,
                  AlarmSeverity.Info,
                  WGDB.Now,
                  false,  // NO reported
                  _dummy_datetime,
                  out _alarm_id,
                  Trx))
          { return false; }
        }

        // Update status when the flag is set or cleared
        if ((_current_flag_status && _new_flags == 0) || (!_current_flag_status && _new_flags != 0))
        {
          // DB_SetValue gets the alarm type along with the new mask and the alarm id, which is 0
          // when no alarm was inserted on this call.
          if (!TerminalStatusFlags.DB_SetValue(AlarmType, TerminalId, _new_flags, _alarm_id, Trx))
          {
            return false;
          }
        }

        // Also returned when nothing needed to change, for example when the bit was already set
        // and stays set.
        return true;
      }
      catch (Exception _ex)
      {
        // The failing message key is logged before the exception so the entry shows which alarm
        // text was being built.
        Log.Message("Trx_SetStatusBitmaskAndInsertAlarm - Error generating Alarm '" + Resource.String(AlarmMessage) + "'");
        Log.Exception(_ex);

        return false;
      }
    }
  }
   
}
