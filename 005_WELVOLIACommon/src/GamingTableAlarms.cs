/*
 * Reads the gaming-table alarm thresholds from the Alarms.GamingTables general parameters and runs
 * the SQL checks they are compared against. The two loss checks sum the net amount of closing
 * short/over and table net-win movements, grouped by cage currency type and ISO code. They convert
 * each group into the national currency before adding it up; one covers a single cashier session,
 * the other the last three sessions of a cashier. HasCustomerChipsPurchases reports how many
 * minutes ago an account's last chips sale of the current day was. The queries run on the caller's
 * transaction, and each query method logs an exception and returns false instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;




namespace WELVOLIA.Common
{
  public static class GamingTableAlarms
  {
    public static Currency GetSessionLossFor()
    {
      return GeneralParam.GetCurrency("Alarms.GamingTables", "SessionLossFor");
    }

    public static Currency GetGamblingTable3DayLost()
    {
      return GeneralParam.GetCurrency("Alarms.GamingTables", "GamingTable3DayLost");
    }
    public static Currency GetBetsOverHandByCustomer()
    {
      // Passes 0 as the fallback, unlike the two getters above, which pass none.
      return GeneralParam.GetCurrency("Alarms.GamingTables", "BetsOver.HandByCustomer", 0);
    }

    public static Currency GetInvestmentsMadeWithCardEqualOrOver()
    {
      return GeneralParam.GetCurrency("Alarms.GamingTables", "InvestmentsWithCreditDebitCard.EqualOrOver");
    }

    public static bool GetCustomerGetsPaidWithoutADrop()
    {
      return GeneralParam.GetBoolean("Alarms.GamingTables", "CustomerGetsPaidWithoutAPurchase");
    }

    public static int GetPaymentDoneByPlayerUnderMinutes()
    {
      return GeneralParam.GetInt32("Alarms.GamingTables", "PaymentDoneByPlayer.UnderMinutes", 0, 0, 180);
    }

    public static Currency GetAmountPurchaseInOneOperation()
    {
      return GeneralParam.GetCurrency("Alarms.GamingTables", "AmountPurchaseInOneOperation");
    }

    public static Currency GetAmountPaidInOneOperation()
    {
      return GeneralParam.GetCurrency("Alarms.GamingTables", "AmountPaidInOneOperation");
    }

    /// <summary>
    /// Returns true with SessionWinLossAmount 0 when the session has no matching movements. It
    /// returns false only when the query or a conversion throws, and the amount then holds whatever
    /// was added before the failure.
    /// </summary>
    public static bool CheckForAlarm_SessionLossFor(CashierSessionInfo CashierSessionInfo, Currency SessionAlarmAmount, out Currency SessionWinLossAmount, SqlTransaction Trx)
    {
      StringBuilder _sb;
      SessionWinLossAmount = 0m;
      String _national_currency;

      // Rows with no ISO code are labelled with this national code in the SELECT and then
      // converted from it into itself.
      _national_currency = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine("   SELECT   CM_CAGE_CURRENCY_TYPE                               ");
        _sb.AppendLine("          , ISNULL(CM_CURRENCY_ISO_CODE, @pRegionalIsoCode)     ");
        _sb.AppendLine("          , SUM(CM_ADD_AMOUNT - CM_SUB_AMOUNT)                  ");
        // If the hinted index does not exist, SQL Server rejects the query, which shows up here as
        // a logged exception and a false result.
        _sb.AppendLine("     FROM   CASHIER_MOVEMENTS  WITH (INDEX (IX_cm_session_id))  ");
        _sb.AppendLine("    WHERE   CM_SESSION_ID = @pCashierSessionId                  ");        
        _sb.AppendLine("      AND   CM_TYPE IN (@pCashClosingShort,                     ");
        _sb.AppendLine("                        @pCashClosingOver,                      ");
        _sb.AppendLine("                        @pGamingTableGameNetwin,                ");
        _sb.AppendLine("                        @pGamingTableGameNetwinClose)           ");
        _sb.AppendLine("      AND   CM_CAGE_CURRENCY_TYPE NOT IN (@pColorChips)         ");
        // Grouping keeps currencies apart so they are only added after conversion. The grouping is
        // on the raw ISO code, so null codes form their own group even though they are reported as
        // the national currency.
        _sb.AppendLine(" GROUP BY   CM_CAGE_CURRENCY_TYPE                               ");
        _sb.AppendLine("          , CM_CURRENCY_ISO_CODE                                ");


        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionInfo.CashierSessionId;
          _sql_cmd.Parameters.Add("@pCashClosingShort", SqlDbType.Int).Value = CASHIER_MOVEMENT.CASH_CLOSING_SHORT;
          _sql_cmd.Parameters.Add("@pCashClosingOver", SqlDbType.Int).Value = CASHIER_MOVEMENT.CASH_CLOSING_OVER;
          _sql_cmd.Parameters.Add("@pGamingTableGameNetwin", SqlDbType.Int).Value = CASHIER_MOVEMENT.GAMING_TABLE_GAME_NETWIN;
          _sql_cmd.Parameters.Add("@pGamingTableGameNetwinClose", SqlDbType.Int).Value = CASHIER_MOVEMENT.GAMING_TABLE_GAME_NETWIN_CLOSE;
          _sql_cmd.Parameters.Add("@pColorChips", SqlDbType.Int).Value = CageCurrencyType.ChipsColor;
          _sql_cmd.Parameters.Add("@pRegionalIsoCode", SqlDbType.NVarChar, 3).Value = _national_currency;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
	        {
  		      // Each group is converted under its own new DB_TRX, not the caller's Trx, while the
  		      // reader on Trx is still open. Example: groups of 100 in the national currency and
  		      // 50 in another currency that GetExchange turns into 1000 give SessionWinLossAmount
  		      // 1100.
  		      while (_sql_reader.Read())
            {
              using (DB_TRX _db_trx = new DB_TRX())
              {
                SessionWinLossAmount += WELVOLIA.CommonA.CurrencyExchange.GetExchange(_sql_reader.GetDecimal(2), _sql_reader.GetString(1), _national_currency, _db_trx.SqlTransaction);
              }
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CheckForAlarm_SessionLossFor

    public static bool HasCustomerChipsPurchases(Int64 AccountId, out int MinutesFromLastChipsSale, SqlTransaction Trx)
    {
      StringBuilder _sb;
      // Starts at int.MaxValue, so no sale found or a failed query reads as the largest possible
      // gap.
      MinutesFromLastChipsSale = int.MaxValue;

      try
      {
        _sb = new StringBuilder();

        // Whole minutes since the latest matching sale; integer division truncates, e.g. 179
        // seconds gives 2. Only sales since dbo.TodayOpening(0) with a redeemable amount above
        // zero count.
        _sb.AppendLine("SELECT   DATEDIFF(SECOND, MAX(ao_datetime), GETDATE()) / 60 AS MINUTES "); 
        _sb.AppendLine("  FROM   ACCOUNT_OPERATIONS                                            ");
        _sb.AppendLine(" WHERE   AO_CODE IN (@pChipsSale, @pChipsSaleWithRecharge)             ");
        _sb.AppendLine("   AND   AO_DATETIME >= dbo.TodayOpening(0)                            ");
        _sb.AppendLine("   AND   AO_ACCOUNT_ID = @pAccountId                                   ");
        _sb.AppendLine("   AND   AO_REDEEMABLE > 0                                             ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pChipsSale", SqlDbType.Int).Value = OperationCode.CHIPS_SALE;
          _sql_cmd.Parameters.Add("@pChipsSaleWithRecharge", SqlDbType.Int).Value = OperationCode.CHIPS_SALE_WITH_RECHARGE;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            // An aggregate without GROUP BY returns one row; with no matching sales its value is
            // NULL, so the method returns false and keeps int.MaxValue.
            if (_sql_reader.Read())
            {
              MinutesFromLastChipsSale = _sql_reader.IsDBNull(0) ? int.MaxValue : _sql_reader.GetInt32(0);

              return !_sql_reader.IsDBNull(0);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // HasCustomerChipsPurchases

    /// <summary>
    /// Same sum as CheckForAlarm_SessionLossFor, but over the movements of the three highest
    /// CM_SESSION_ID values recorded for the cashier. The span is three sessions rather than a
    /// calendar period, and a cashier with fewer sessions gets the sum of those it has.
    /// </summary>
    public static bool CheckForAlarm_GamblingTable3DaysLossFor(CashierSessionInfo CashierSessionInfo, Currency SessionAlarmAmount, out Currency SessionWinLossAmount, SqlTransaction Trx)
    {
      StringBuilder _sb;
      SessionWinLossAmount = 0m;
      String _national_currency;

      _national_currency = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine("   SELECT   CM_CAGE_CURRENCY_TYPE                               ");
        _sb.AppendLine("          , ISNULL(CM_CURRENCY_ISO_CODE, @pRegionalIsoCode)     ");
        _sb.AppendLine("          , SUM(CM_ADD_AMOUNT - CM_SUB_AMOUNT)                  ");
        _sb.AppendLine("     FROM   CASHIER_MOVEMENTS  WITH (INDEX (IX_cm_date_type))   ");
        // DISTINCT with ORDER BY DESC picks the three highest session ids. The outer CM_CASHIER_ID
        // filter keeps only that cashier's movements within those sessions.
        _sb.AppendLine(" WHERE   CM_SESSION_ID IN (SELECT   DISTINCT TOP 3 CM_SESSION_ID                       ");
        _sb.AppendLine("                             FROM   CASHIER_MOVEMENTS  WITH (INDEX (IX_cm_date_type))  ");
        _sb.AppendLine("                            WHERE   CM_CASHIER_ID = @pCashierId                        ");
        _sb.AppendLine("                         ORDER BY   CM_SESSION_ID DESC)                                ");
        _sb.AppendLine("      AND   CM_TYPE IN (@pCashClosingShort,                     ");
        _sb.AppendLine("                        @pCashClosingOver,                      ");
        _sb.AppendLine("                        @pGamingTableGameNetwin,                ");
        _sb.AppendLine("                        @pGamingTableGameNetwinClose)           ");
        _sb.AppendLine("      AND   CM_CASHIER_ID = @pCashierId                         ");        
        _sb.AppendLine("      AND   CM_CAGE_CURRENCY_TYPE NOT IN (@pColorChips)         ");
        _sb.AppendLine(" GROUP BY   CM_CAGE_CURRENCY_TYPE                               ");
        _sb.AppendLine("          , CM_CURRENCY_ISO_CODE                                ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // The cashier id comes from CashierSessionInfo.TerminalId, not from the session id.
          _sql_cmd.Parameters.Add("@pCashierId", SqlDbType.BigInt).Value = CashierSessionInfo.TerminalId;
          _sql_cmd.Parameters.Add("@pCashClosingShort", SqlDbType.Int).Value = CASHIER_MOVEMENT.CASH_CLOSING_SHORT;
          _sql_cmd.Parameters.Add("@pCashClosingOver", SqlDbType.Int).Value = CASHIER_MOVEMENT.CASH_CLOSING_OVER;
          _sql_cmd.Parameters.Add("@pGamingTableGameNetwin", SqlDbType.Int).Value = CASHIER_MOVEMENT.GAMING_TABLE_GAME_NETWIN;
          _sql_cmd.Parameters.Add("@pGamingTableGameNetwinClose", SqlDbType.Int).Value = CASHIER_MOVEMENT.GAMING_TABLE_GAME_NETWIN_CLOSE;
          _sql_cmd.Parameters.Add("@pColorChips", SqlDbType.Int).Value = CageCurrencyType.ChipsColor;
          _sql_cmd.Parameters.Add("@pRegionalIsoCode", SqlDbType.NVarChar, 3).Value = _national_currency;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            // As in the single-session check, each group is converted under its own DB_TRX and
            // added to the total.
            while (_sql_reader.Read())
            {
              using (DB_TRX _db_trx = new DB_TRX())
              {
                SessionWinLossAmount += WELVOLIA.CommonA.CurrencyExchange.GetExchange(_sql_reader.GetDecimal(2), _sql_reader.GetString(1), _national_currency, _db_trx.SqlTransaction);
              }
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CheckForAlarm_GamblingTable3DaysLossFor

    public static decimal GetBetsVariationCustomerPerSession()
    {
      return GeneralParam.GetDecimal("Alarms.GamingTables", "BetsVariation.CustomerPerSession", 0);
    }

    public static Int32 GetPlayerSittingTime()
    {
      return GeneralParam.GetInt32("Alarms.GamingTables", "PlayerSittingTimeMinutes", 0);
    }

  } // class GamingTableAlarms
}
