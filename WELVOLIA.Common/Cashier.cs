/*
 * Gathers the daily Hold vs Win and reception figures for mailing reports and wraps the
 * cashier-session statistics reader in a set of overloads. ReadHoldvsWinData runs a stored
 * procedure and reads only its first row into a report structure, turning each ratio into an "N2"
 * percentage string. ReadHoldvsWinCashierData then fills the cashier part from session statistics,
 * reading fields that ReadHoldvsWinData or the caller has already set. Reception data comes from a
 * second stored procedure, with one visit count per loyalty tier level. Every
 * ReadCashierSessionData overload forwards to one fourteen-argument reader, filling the arguments
 * it lacks with empty strings, false, null, MinValue or MaxValue.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Constants;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    /// <summary>
    /// ReadHoldvsWinData multiplies every ratio by this value of 100 to make a percentage, so
    /// changing it changes every percentage that method writes.
    /// </summary>
    private const Int32 MB_RECORDS_BATCH_SIZE = 100;
    static private String m_floor_dual_currency;
    static private Boolean m_floor_dual_currency_enabled;

    /// <summary>
    /// Reads cashier-session statistics for the interval through the four-argument overload, which
    /// uses the INTERVAL filter. It copies four of those figures into the structure and then
    /// derives the net-win percentage. The percentage uses cashier_bill_in and cashier_daily_netwin
    /// exactly as they stand on entry, because this method sets neither of them. ReadHoldvsWinData
    /// is one method that sets both fields.
    /// </summary>
    public static void ReadHoldvsWinCashierData(DateTime dtFrom, DateTime dtTo, SqlTransaction Trx, ref TYPE_MAILING_HOLDVSWIN_CASHIER HoldvsWinCashierData)
    {
      Currency _total_in;
      decimal _netwin;

      _total_in = 0;
      _netwin = 0;
      TYPE_CASHIER_SESSION_STATS _cashier_session_stats;
      _cashier_session_stats = new TYPE_CASHIER_SESSION_STATS();

      // With only a transaction, two dates and the stats, this call resolves to the overload that
      // maps a DateTo of MinValue to MaxValue, so an unset end date leaves the interval
      // open-ended.
      Cashier.ReadCashierSessionData(Trx, dtFrom, dtTo, ref _cashier_session_stats);

      HoldvsWinCashierData.cashier_tickets_created = _cashier_session_stats.tickets_cashier_printed_cashable;
      HoldvsWinCashierData.cashier_cash_promos = _cashier_session_stats.cash_promos;
      HoldvsWinCashierData.cashier_tickets_paid = _cashier_session_stats.tickets_cashier_paid_cashable;
      // Handpays are counted net of cancellations. For example, 800 paid with 50 canceled gives
      // 750.
      HoldvsWinCashierData.cashier_handpays_paid = _cashier_session_stats.handpay_payment - _cashier_session_stats.handpay_canceled;

      // Example: a bill in of 500, tickets created of 300 and promos of 200 give 1000. A daily net
      // win of 150 then gives 150 / 1000 * 100, which is 15.00%.
      _total_in = HoldvsWinCashierData.cashier_bill_in + HoldvsWinCashierData.cashier_tickets_created + HoldvsWinCashierData.cashier_cash_promos;
      if (_total_in == 0)
      {
        // When the divisor is zero, replace it with 1.
        _total_in = 1;
      }
      // When the total is zero, the divisor of 1 makes the result the net win times 100. A net win
      // of zero then gives "0.00%".
      _netwin = (HoldvsWinCashierData.cashier_daily_netwin / _total_in) * 100;
      // "N2" formats with the current culture's group and decimal separators and two decimals. For
      // example, 1234.5 becomes "1,234.50" under an English culture.
      HoldvsWinCashierData.cashier_netwin_percent = _netwin.ToString("N2") + "%";
    } // ReadHoldvsWinCashierData

    // PURPOSE: Get SlotsMachines Hold vs Win data to each day filtered by date.
    // 
    //  PARAMS:
    //      - INPUT:
    //          - SqlTransaction: Trx  
    //          - DateTime: DtIni    
    // 
    //      - OUTPUT:
    //          - TYPE_MAILING_HOLDVSWIN: HoldvsWinData
    // 
    // RETURNS:
    //          - bool
    //
    public static Boolean ReadHoldvsWinData(DateTime dtIni, SqlTransaction Trx, ref TYPE_MAILING_HOLDVSWIN HoldvsWinData)
    {
      // Each percentage stays 0 unless its divisor is non-zero, so an empty day reports "0.00%"
      // instead of throwing a divide-by-zero.
      Decimal _hold_percent;
      Decimal _netwin_redimible_percent;
      Decimal _netwin_redimible;
      Decimal _total_in;
      Decimal _netwin_percent;
      Currency _cashier_daily_in;
      Decimal _cashier_netwin_percent;

      _total_in = 0;
      _netwin_percent = 0;
      _cashier_daily_in = 0;
      _cashier_netwin_percent = 0;

      try
      {
        // The command runs on the caller's connection and inside its transaction, so it sees that
        // transaction's uncommitted rows. A null Trx throws here, inside the try, so the method
        // returns false.
        using (SqlCommand _sql_command = new SqlCommand("TITO_HoldvsWin", Trx.Connection, Trx))
        {
          // The procedure reads three parameters: the start date, the grouping option 2 and the
          // ordering value 0.
          _sql_command.Parameters.Add("@pIniDate", SqlDbType.DateTime).Value = dtIni;
          _sql_command.Parameters.Add("@pGroupByOption", SqlDbType.Int).Value = 2;
          _sql_command.Parameters.Add("@pOrderGroup0", SqlDbType.Int).Value = 0;
          _sql_command.CommandType = CommandType.StoredProcedure;
          
          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            // Only the first row is used. An empty result returns false and leaves the structure
            // untouched.
            if (!_sql_reader.Read())
            {
              return false;
            }

            _hold_percent = 0;
            _netwin_redimible_percent = 0;
            _netwin_redimible = 0;

            _netwin_percent = 0;
            // The reader columns are read by position, so their indexes must match the procedure's
            // column order. A NULL column makes GetDecimal throw, and the catch turns that into
            // false. Any fields already written by then keep their new values, because the
            // structure is passed by ref.
            HoldvsWinData.egm_cash_total_in = (Currency)_sql_reader.GetDecimal(11); 
            HoldvsWinData.egm_cash_total_out = (Currency)_sql_reader.GetDecimal(12); 
            // Example: a cash total in of 2000 and a cash total out of 1800 give a net win of 200.
            // That becomes 200 / 2000 * 100, which is 10.00%.
            HoldvsWinData.egm_cash_netwin = HoldvsWinData.egm_cash_total_in - HoldvsWinData.egm_cash_total_out; 
            if (HoldvsWinData.egm_cash_total_in != 0) 
            { 
              _netwin_percent = (HoldvsWinData.egm_cash_netwin / HoldvsWinData.egm_cash_total_in) * MB_RECORDS_BATCH_SIZE; 
            } 
            HoldvsWinData.egm_cash_netwin_percent = _netwin_percent.ToString("N2") + "%";

            // The same bill-in value is stored both as the machine figure and as the cashier bill
            // in. ReadHoldvsWinCashierData later reads that cashier bill in as part of its
            // divisor.
            HoldvsWinData.egm_cash_bill_in        = HoldvsWinData.cashier_data.cashier_bill_in = (Currency)_sql_reader.GetDecimal(3);
            HoldvsWinData.egm_cash_ticket_in_redimible    = (Currency)_sql_reader.GetDecimal(4);
            HoldvsWinData.egm_cash_ticket_out_redimible   = (Currency)_sql_reader.GetDecimal(7);
            HoldvsWinData.egm_cash_jackpots       = (Currency)_sql_reader.GetDecimal(9);
            HoldvsWinData.egm_cash_handpays       = (Currency)_sql_reader.GetDecimal(10);
            HoldvsWinData.egm_cash_netwin_redimible = (Currency)_sql_reader.GetDecimal(16);                                           
            // The redeemable net-win percentage divides by column 14, not by egm_cash_total_in
            // from column 11.
            _total_in = _sql_reader.GetDecimal(14);
            if (_total_in != 0) 
            { 
              _netwin_redimible_percent = (HoldvsWinData.egm_cash_netwin_redimible/_total_in) * MB_RECORDS_BATCH_SIZE; 
            } 
            HoldvsWinData.egm_cash_netwin_redimible_percent = _netwin_redimible_percent.ToString("N2") + "%";

            HoldvsWinData.egm_total_coin_in = (Currency)_sql_reader.GetDecimal(0);
            HoldvsWinData.egm_total_total_won = (Currency)_sql_reader.GetDecimal(1);
            HoldvsWinData.egm_total_hold = (Currency)_sql_reader.GetDecimal(2);
            // Hold percent is hold over coin in. For example, a hold of 45 on a coin in of 1000
            // gives 4.50%.
            if (HoldvsWinData.egm_total_coin_in != 0)
            {
              _hold_percent = (HoldvsWinData.egm_total_hold / HoldvsWinData.egm_total_coin_in) * MB_RECORDS_BATCH_SIZE;
            }
            HoldvsWinData.egm_total_hold_percent = _hold_percent.ToString("N2") + "%";
            
            // Tickets created, cash promos, tickets paid and handpays paid come from cashier_data
            // as the caller left them, because this method does not set them. Example: 500 + 300 +
            // 200 - (600 + 150) gives 250.
            HoldvsWinData.cashier_data.cashier_daily_netwin = HoldvsWinData.egm_cash_bill_in + 
                                                              HoldvsWinData.cashier_data.cashier_tickets_created + 
                                                              HoldvsWinData.cashier_data.cashier_cash_promos - 
                                                              (HoldvsWinData.cashier_data.cashier_tickets_paid + 
                                                               HoldvsWinData.cashier_data.cashier_handpays_paid);

            // This divisor is the same inflow sum that ReadHoldvsWinCashierData uses. Here,
            // though, a zero sum leaves the percentage at 0 instead of dividing by 1.
            _cashier_daily_in = HoldvsWinData.cashier_data.cashier_bill_in + 
                                HoldvsWinData.cashier_data.cashier_tickets_created + 
                                HoldvsWinData.cashier_data.cashier_cash_promos;
            if (_cashier_daily_in != 0)
            {
              _cashier_netwin_percent = (HoldvsWinData.cashier_data.cashier_daily_netwin / _cashier_daily_in) * MB_RECORDS_BATCH_SIZE;
            }
            HoldvsWinData.cashier_data.cashier_netwin_percent = _cashier_netwin_percent.ToString("N2") + "%";

            return true;
          } // using SqlDataReader
        } // using SqlCommand
      } // try
      catch (Exception _ex) 
      {
        // Any failure while reading is logged and swallowed, and the method returns false.
        Log.Exception(_ex);
        Log.Warning("Exception throw: Error reading Hold vs Win data:" + _ex.ToString());
      }

      return false;
    } //ReadHoldvsWinData
    #region Reception

    // PURPOSE: Get reception Hold vs Win data.
    // 
    //  PARAMS:
    //      - INPUT:
    //          - SqlTransaction: Trx  
    // 
    //      - OUTPUT:
    //          - TYPE_MAILING_HOLDVSWIN_RECEPTION: ReceptionData
    // 
    // RETURNS:
    //          - bool
    //
    public static Boolean ReadHoldvsWinReceptionData(SqlTransaction Trx, ref TYPE_MAILING_HOLDVSWIN_RECEPTION ReceptionData)
    {
      // _idx is both the tier position and the offset used to find that tier's reader column.
      Int32 _idx;

      _idx = 0;

      // Get initial tier levels.
      var _tier_levels = new Bralavia.LoyaltyProgram.Application.Controllers.LoyaltyProgramLevelsController(Log.GetLogger()).LoyaltyProgramLevelsBusinessLogic
          .GetInitialTierLevelList();


      // The tier list is fetched before the try, so an exception from the loyalty controller
      // reaches the caller instead of returning false.
      try
      {
        // TITO_HoldvsWin_Reception takes no parameters and runs in the caller's transaction.
        using (SqlCommand _sql_command = new SqlCommand("TITO_HoldvsWin_Reception", Trx.Connection, Trx))
        {
          _sql_command.CommandType = CommandType.StoredProcedure;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              return false;
            }

            // Reception counts as enabled only when column 0 holds exactly 1.
            ReceptionData.Enabled = _sql_reader.GetInt32(0) == 1;

            ReceptionData.Visits = _sql_reader.GetInt32(2);
            ReceptionData.VisitsAnonymous = _sql_reader.GetInt32(8);
            ReceptionData.VisitsMale = _sql_reader.GetInt32(9);
            ReceptionData.VisitsFemale = _sql_reader.GetInt32(10);

            // The array always has 32 slots, whatever the number of tier levels. With more than 32
            // levels, FillReceptionDataLevel throws IndexOutOfRangeException, and the catch
            // returns false.
            ReceptionData.VisitsLevel = new Int32[32];
            // Only the number of tier levels matters here: each pass fills the next index from 0
            // upward, and the level object itself is not read.
            foreach (var _tier_level in _tier_levels)
            {
              FillReceptionDataLevel(_sql_reader, _idx, ReceptionData);
              _idx++;
            }

            return true;
          } // using SqlDataReader
        } // using SqlCommand
      } // try
      catch (Exception _ex) 
      {
        Log.Exception(_ex);
        Log.Warning("Exception throw: Error reading reception data:" + _ex.ToString());
      }

      return false;
    } // ReadHoldvsWinReceptionData

    // PURPOSE: Fill VisitsLevels info
    public static void FillReceptionDataLevel(SqlDataReader Reader, Int32 Idx, TYPE_MAILING_HOLDVSWIN_RECEPTION ReceptionData)
    {
      // Since multiple levels are supported, the first Nth columns are for each tier level
      if (Reader.FieldCount >= Idx + 12)
      {
        // The guard above keeps column Idx + 11 within FieldCount. For example, Idx 0 reads column
        // 11 and needs at least 12 columns. When the column is absent, the slot keeps its previous
        // value, which is 0 in a freshly created array.
        if (!Reader.IsDBNull(Idx + 11))
        {
          // The write goes into the VisitsLevel array, which the parameter copy shares with the
          // caller's value. The caller therefore sees the change even though ReceptionData is not
          // passed by ref.
          ReceptionData.VisitsLevel[Idx] = Reader.GetInt32(Idx + 11);  
        }
        else
        {
          ReceptionData.VisitsLevel[Idx] = 0;
        }
      }
    } 
    #endregion

    /// <summary>
    /// Reads the sessions picked by SessionsQuery over the full date range, from MinValue to
    /// MaxValue. It goes through the private nine-argument overload, which passes empty defaults
    /// for the rest.
    /// </summary>
    public static void ReadCashierSessionData(SqlTransaction SQLTransaction,
                                              String SessionsQuery,
                                              ref TYPE_CASHIER_SESSION_STATS CashierSessionData)
    {
      ReadCashierSessionData(SQLTransaction, Legacy.CashierMovementsFilter.SESSIONS_QUERY, 0, SessionsQuery, DateTime.MinValue, DateTime.MaxValue, "", ref CashierSessionData, String.Empty);
    } // ReadCashierSessionData

    public static void ReadCashierSessionData(SqlTransaction SQLTransaction,
                                               String SessionsQuery,
                                               ref TYPE_CASHIER_SESSION_STATS CashierSessionData, 
                                               String FloorDualCurrencyIsoCode)
    {
      // Like the overload above, but the ISO code goes into the floor dual-currency slot of the
      // fourteen-argument reader.
      ReadCashierSessionData(SQLTransaction, Legacy.CashierMovementsFilter.SESSIONS_QUERY, 0, SessionsQuery, DateTime.MinValue, DateTime.MaxValue, "", false, "", null, ref CashierSessionData, FloorDualCurrencyIsoCode, "", "");
    } // ReadCashierSessionData


    public static void ReadCashierSessionData(SqlTransaction SQLTransaction,
                                              Int64 CurrentSessionId,
                                              ref TYPE_CASHIER_SESSION_STATS CashierSessionData)
    {
      // Reads one session by its id with the CURRENT_SESSION filter, over an unbounded date range.
      ReadCashierSessionData(SQLTransaction, Legacy.CashierMovementsFilter.CURRENT_SESSION, CurrentSessionId, "", DateTime.MinValue, DateTime.MaxValue, "", ref CashierSessionData, String.Empty);
    } // ReadCashierSessionData

     
    /// <summary>
    /// Uses the INTERVAL filter and passes a floor dual-currency ISO code and an optional cage
    /// report type. Because FloorDualCurrencyIsoCode has no default, a call with only four
    /// arguments binds to the overload below instead.
    /// </summary>
    public static void ReadCashierSessionData(SqlTransaction SQLTransaction,
                                         DateTime DateFrom,
                                         DateTime DateTo,
                                         ref TYPE_CASHIER_SESSION_STATS CashierSessionData, 
                                         String FloorDualCurrencyIsoCode, 
                                         String reportCageType = "")
    {
      // A DateTo of MinValue stands for an unset end, so it becomes MaxValue and the interval is
      // open-ended. The other interval overloads apply the same rule, while the overload that
      // takes a ReadType passes its dates unchanged.
      if (DateTo == DateTime.MinValue)
      {
        DateTo = DateTime.MaxValue;
      }
      ReadCashierSessionData(SQLTransaction, Legacy.CashierMovementsFilter.INTERVAL, 0, "", DateFrom, DateTo, "", false,"", null, ref CashierSessionData, FloorDualCurrencyIsoCode, String.Empty, reportCageType);
    } 
    
    public static void ReadCashierSessionData(SqlTransaction SQLTransaction,
                                             DateTime DateFrom,
                                             DateTime DateTo,
                                             ref TYPE_CASHIER_SESSION_STATS CashierSessionData)
    {
      if (DateTo == DateTime.MinValue)
      {
        DateTo = DateTime.MaxValue;
      }
      ReadCashierSessionData(SQLTransaction, Legacy.CashierMovementsFilter.INTERVAL, 0, "", DateFrom, DateTo, "", false,"", null, ref CashierSessionData, String.Empty, string.Empty, "");
    } // ReadCashierSessionData

    /// <summary>
    /// Like the plain interval read, but it passes filterVenue in the venue slot of the
    /// fourteen-argument reader.
    /// </summary>
    public static void ReadCashierSessionDataWithFilterVenues(SqlTransaction SQLTransaction,
                                              DateTime DateFrom,
                                              DateTime DateTo,
                                              ref TYPE_CASHIER_SESSION_STATS CashierSessionData,
                                              String filterVenue = "")
    {
      if (DateTo == DateTime.MinValue)
      {
        DateTo = DateTime.MaxValue;
      }
      ReadCashierSessionData(SQLTransaction, Legacy.CashierMovementsFilter.INTERVAL, 0, "", DateFrom, DateTo, "", false, "", null, ref CashierSessionData, string.Empty, filterVenue, string.Empty);
    } // ReadCashierSessionData

    /// <summary>
    /// Passes a site id, the flag for hiding chips and currency concepts, an ISO code and a
    /// currencies table. A call with exactly these eight arguments binds here, not to the next
    /// overload, because C# prefers the candidate that needs no default argument.
    /// </summary>
    public static void ReadCashierSessionData(SqlTransaction SQLTransaction,
                                              DateTime DateFrom,
                                              DateTime DateTo,
                                              String SiteId,
                                              Boolean HideChipsAndCurrenciesConcepts,
                                              String IsoCode,
                                              DataTable CurrenciesTable,
                                              ref TYPE_CASHIER_SESSION_STATS CashierSessionData)
    {
      if (DateTo == DateTime.MinValue)
      {
        DateTo = DateTime.MaxValue;
      }
      ReadCashierSessionData(SQLTransaction, Legacy.CashierMovementsFilter.INTERVAL, 0, "", DateFrom, DateTo, SiteId, HideChipsAndCurrenciesConcepts, IsoCode, CurrenciesTable, ref CashierSessionData, String.Empty, string.Empty, string.Empty);
    } // ReadCashierSessionData


    /// <summary>
    /// Like the overload above, but it also forwards a cage report type.
    /// </summary>
    public static void ReadCashierSessionData(SqlTransaction SQLTransaction,
                                              DateTime DateFrom,
                                              DateTime DateTo,
                                              String SiteId,
                                              Boolean HideChipsAndCurrenciesConcepts,
                                              String IsoCode,
                                              DataTable CurrenciesTable,
                                              ref TYPE_CASHIER_SESSION_STATS CashierSessionData,
                                              String reportCageType = "")
    {
      if (DateTo == DateTime.MinValue)
      {
        DateTo = DateTime.MaxValue;
      }

      ReadCashierSessionData(SQLTransaction, Legacy.CashierMovementsFilter.INTERVAL, 0, "", DateFrom, DateTo, SiteId, HideChipsAndCurrenciesConcepts, IsoCode, CurrenciesTable, ref CashierSessionData, String.Empty, string.Empty, reportCageType);
    } // ReadCashierSessionData

    /// <summary>
    /// Combines a session id, the CURRENT_SESSION filter and a date range. TerminalIsoCode fills
    /// the slot that the nine-argument overload fills from FloorDualCurrencyIsoCode.
    /// </summary>
    public static void ReadCashierSessionData(SqlTransaction SQLTransaction,
                                              Int64 CurrentSessionId,
                                              DateTime DateFrom,
                                              DateTime DateTo,
                                              Boolean HideChipsAndCurrenciesConcepts,
                                              DataTable CurrenciesTable,
                                              String TerminalIsoCode,
                                              ref TYPE_CASHIER_SESSION_STATS CashierSessionData)
    {
      if (DateTo == DateTime.MinValue)
      {
        DateTo = DateTime.MaxValue;
      }
      ReadCashierSessionData(SQLTransaction, Legacy.CashierMovementsFilter.CURRENT_SESSION, CurrentSessionId, "", DateFrom, DateTo, "", HideChipsAndCurrenciesConcepts, "", CurrenciesTable, ref CashierSessionData, TerminalIsoCode, String.Empty, string.Empty);
    } // ReadCashierSessionData


    /// <summary>
    /// The INTERVAL_AND_SESSIONS_QUERY filter applies both the date range and the sessions query,
    /// and the session id is 0.
    /// </summary>
    public static void ReadCashierSessionData(SqlTransaction SQLTransaction,
                                              String SessionsQuery,
                                              DateTime DateFrom,
                                              DateTime DateTo,
                                              ref TYPE_CASHIER_SESSION_STATS CashierSessionData)
    {
      if (DateTo == DateTime.MinValue)
      {
        DateTo = DateTime.MaxValue;
      }
      ReadCashierSessionData(SQLTransaction, Legacy.CashierMovementsFilter.INTERVAL_AND_SESSIONS_QUERY, 0, SessionsQuery, DateFrom, DateTo, "", ref CashierSessionData, String.Empty);
    } // ReadCashierSessionData

    /// <summary>
    /// Like the overload above, but TerminalIsoCode goes into the floor dual-currency slot.
    /// </summary>
    public static void ReadCashierSessionData(SqlTransaction SQLTransaction,
                                              String SessionsQuery,
                                              DateTime DateFrom,
                                              DateTime DateTo,
                                              ref TYPE_CASHIER_SESSION_STATS CashierSessionData, 
                                              String TerminalIsoCode)
    {
      if (DateTo == DateTime.MinValue)
      {
        DateTo = DateTime.MaxValue;
      }
      ReadCashierSessionData(SQLTransaction, Legacy.CashierMovementsFilter.INTERVAL_AND_SESSIONS_QUERY, 0, SessionsQuery, DateFrom, DateTo, "", ref CashierSessionData, TerminalIsoCode);
    } // ReadCashierSessionData

    /// <summary>
    /// Uses INTERVAL_AND_SESSIONS_QUERY with a session id and an empty sessions query.
    /// </summary>
    public static void ReadCashierSessionData(SqlTransaction SQLTransaction,
                                              Int64 CurrentSessionId,
                                              DateTime DateFrom,
                                              DateTime DateTo,
                                              ref TYPE_CASHIER_SESSION_STATS CashierSessionData)
    {
      if (DateTo == DateTime.MinValue)
      {
        DateTo = DateTime.MaxValue;
      }
      ReadCashierSessionData(SQLTransaction, Legacy.CashierMovementsFilter.INTERVAL_AND_SESSIONS_QUERY, CurrentSessionId, "", DateFrom, DateTo, "", false, "", null, ref CashierSessionData, String.Empty, string.Empty, string.Empty);
    } // ReadCashierSessionData

    #region Read Cashier Session Data

    

    /// <summary>
    /// Lets the caller choose the filter type directly, and it forwards the venue filter and cage
    /// report type. The dates go through exactly as given, with no MinValue-to-MaxValue mapping.
    /// </summary>
    public static void ReadCashierSessionData(SqlTransaction SQLTransaction,
                                              Legacy.CashierMovementsFilter ReadType,
                                              String SesionsQuery,
                                              DateTime DateFrom,
                                              DateTime DateTo,
                                              ref TYPE_CASHIER_SESSION_STATS CashierSessionData,
                                              string filterVenues = "",
                                              String reportCageType = "")
    {
      ReadCashierSessionData(SQLTransaction, ReadType, 0, SesionsQuery, DateFrom, DateTo, "", false, "", null, ref CashierSessionData, string.Empty, filterVenues, reportCageType);
    } // ReadCashierSessionData

    /// <summary>
    /// Forwards to the fourteen-argument reader with hiding off, an empty ISO code, no currencies
    /// table and empty venue and cage type, keeping only the floor dual-currency code.
    /// </summary>
    private static void ReadCashierSessionData(SqlTransaction SQLTransaction,
                                               Legacy.CashierMovementsFilter ReadType,
                                               Int64 CurrentSessionId,
                                               String SessionsQuery,
                                               DateTime DateFrom,
                                               DateTime DateTo,
                                               String SiteId,
                                               ref TYPE_CASHIER_SESSION_STATS CashierSessionData,
                                               String FloorDualCurrencyIsoCode)
    {
      ReadCashierSessionData(SQLTransaction, ReadType, CurrentSessionId, SessionsQuery, DateFrom, DateTo, SiteId,false, "", null, ref CashierSessionData, FloorDualCurrencyIsoCode, "", "");
    }

    #endregion // Read Cashier Session Data
  }
}
