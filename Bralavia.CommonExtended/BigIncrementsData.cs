using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Data.SqlClient;
using System.Data;
using Bralavia.Logger;
using Bralavia.Database;
using WELVOLIA.Common;

namespace Bralavia.CommonExtended
{
  /// <summary>
  /// Caches big-increment meter deltas per terminal. Terminals map to a delta group (TMD_ID), and
  /// each group maps to one Deltas row. General-parameter values fill in for null columns, and also
  /// stand in when no group data is loaded.
  /// </summary>
  public static class BigIncrementsData
  {
    /// <summary>
    /// Readers in GetDeltasFromDictionary block on this until the first load finishes. Nothing here
    /// resets it, so once set it stays set.
    /// </summary>
    private static ManualResetEvent m_ev_data_available = new ManualResetEvent(false);
    /// <summary>
    /// Guards swapping the references of both dictionaries. The dictionaries are built off-lock and
    /// replaced whole, never edited in place.
    /// </summary>
    private static ReaderWriterLock m_rw_lock = new ReaderWriterLock();
    /// <summary>
    /// Keyed by TMD_ID. It stays null until the first successful load.
    /// </summary>
    private static Dictionary<Int64, Deltas> m_terminal_meter_delta;
    /// <summary>
    /// Maps a terminal id to its TMD_ID.
    /// </summary>
    private static Dictionary<Int32, Int64> m_terminal_group_relation;
    /// <summary>
    /// While false, LoadBigIncrementsData is a no-op and the getters return m_gp_deltas. That is a
    /// default (all-zero) struct if nothing has ever been loaded.
    /// </summary>
    private static Boolean m_load_data = false;
    /// <summary>
    /// Values from the "SasMeter.BigIncrement" general parameters. They are used for null columns
    /// and when no group rows are loaded.
    /// </summary>
    private static Deltas m_gp_deltas;

    /// <summary>
    /// Control the loading of the BigIncrementsData
    /// </summary>
    public static Boolean LoadData
    {
      get
      {
        return m_load_data;
      }
      set
      {
        m_load_data = value;
      }
    }

    /// <summary>
    /// One value per meter. Every field needs a matching column in the SELECT, a line in
    /// FillDeltaStruct and a general parameter.
    /// </summary>
    private struct Deltas
    {
      public Int64 QuantityGamesPlayed, CentsPlayed, QuantityGamesWon, CentsWon, 
                   CentsJackpot, QuantityFTToEgm, CentsFTToEgm, QuantityFTFromEgm,
                   CentsFTFromEgm, CentsHandPays, CentsTicketIn, CentsTicketOut,
                   QuantityTicketIn, QuantityTicketOut, QuantityBillIn, QuantityBillOut,
                   CentsBillIn, CentsCoinAcceptor, CentsCoinOut, CentsBillOut;
    }

    /// <summary>
    /// Loads the meter deltas from database
    /// </summary>
    /// <returns>Returns True on success, False on fails</returns>
    public static Boolean LoadBigIncrementsData()
    {
      // Reports success without touching the caches or the event.
      if (!LoadData) { return true; }

      Boolean _result;

      // Must run before the table is parsed, because FillDeltaStruct falls back to m_gp_deltas for
      // null columns.
      LoadDefaultGPDeltas();

      using (DB_TRX _trx = new DB_TRX())
      {
        // The && short-circuits. If the delta load fails, the terminal-group relation is not
        // reloaded and keeps its previous contents.
        _result = LoadTerminalMeterDeltas(_trx.SqlTransaction) && LoadGroupTerminalRelation(_trx.SqlTransaction);
      }

      // This is set even when loading failed, so readers waiting on it are released and fall back
      // to whatever dictionaries exist. The two dictionaries are swapped in separate lock
      // sections, so a reader in between can pair the new deltas with the previous relation.
      m_ev_data_available.Set();

      return _result;
    }

    /// <summary>
    /// Returns the quantity of games played for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 QuantityGamesPlayed(Int32 TerminalID)
    {
      // Every getter below follows this pattern. It returns the general-parameter value while no
      // group rows are loaded, and zero when the terminal's group has no row.
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.QuantityGamesPlayed;
    }

    /// <summary>
    /// Returns the cents played for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 CentsPlayed(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.CentsPlayed;
    }

    /// <summary>
    /// Returns the quantity of games won for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 QuantityGamesWon(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.QuantityGamesWon;
    }

    /// <summary>
    /// Returns the cents won for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 CentsWon(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.CentsWon;
    }

    /// <summary>
    /// Returns the cents jackpot for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 CentsJackpot(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.CentsJackpot;
    }

    /// <summary>
    /// Returns the quantity of FTs to egm for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 QuantityFTToEgm(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.QuantityFTToEgm;
    }
    
    /// <summary>
    /// Returns the cents FTs to egm for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 CentsFTToEgm(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.CentsFTToEgm;
    }

    /// <summary>
    /// Returns the quantity of Fts from egm for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 QuantityFTFromEgm(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.QuantityFTFromEgm;
    }

    /// <summary>
    /// Returns the cents Fts from egm for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 CentsFTFromEgm(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.CentsFTFromEgm;
    }

    /// <summary>
    /// Returns the cents of Hand pays for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 CentsHandPays(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.CentsHandPays;
    }
    
    /// <summary>
    /// Returns the cents of tickets in for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 CentsTicketIn(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.CentsTicketIn;
    }

    /// <summary>
    /// Returns the cents of tickets out for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 CentsTicketOut(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.CentsTicketOut;
    }

    /// <summary>
    /// Returns the quantity of tickets in for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 QuantityTicketIn(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.QuantityTicketIn;
    }

    /// <summary>
    /// Returns the quantity of tickets out for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 QuantityTicketOut(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.QuantityTicketOut;
    }

    /// <summary>
    /// Returns the quantity of bills in for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 QuantityBillIn(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.QuantityBillIn;
    }

    /// <summary>
    /// Returns the quantity of bills out for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 QuantityBillOut(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.QuantityBillOut;
    }

    /// <summary>
    /// Returns the cents of bills in for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 CentsBillIn(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.CentsBillIn;
    }

    /// <summary>
    /// Returns the cents of coin acceptors for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 CentsCoinAcceptor(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.CentsCoinAcceptor;
    }
    
    /// <summary>
    /// Returns the cents of Coin Out for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 CentsCoinOut(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.CentsCoinOut;
    }

    /// <summary>
    /// Returns the cents of Bill Out for the given terminal
    /// </summary>
    /// <param name="TerminalID"></param>
    /// <returns></returns>
    public static Int64 CentsBillOut(Int32 TerminalID)
    {
      Deltas _deltas = GetMeterDeltaValue(TerminalID);

      return _deltas.CentsBillOut;
    }

    //------------------------------Private Funcions----------------------------------

    /// <summary>
    /// Calls the loaders of the meters deltas
    /// </summary>
    /// <param name="Trx">SQL transaction</param>
    /// <returns>Returns True on success, False on fails</returns>
    private static Boolean LoadTerminalMeterDeltas(SqlTransaction Trx)
    {
      String _query = GetTerminalMeterDeltaQuery();
      DataTable _dt_delta_table;

      // The cache is replaced only if both the query and the parsing succeed. Otherwise the
      // previous dictionary stays in use.
      if (FillDataTable(out _dt_delta_table, _query, Trx))
      {
        if (FillTerminalMeterDeltaDataDictionary(_dt_delta_table))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Loads the meter deltas into a data dictionary
    /// </summary>
    /// <param name="DtDeltaData">Datatable with data</param>
    /// <returns>Returns True on success, False on fails</returns>
    private static Boolean FillTerminalMeterDeltaDataDictionary(DataTable DtDeltaData)
    {
      Deltas _delta_struct;
      Dictionary<Int64, Deltas> _term_delta_dic;
      Boolean _error = false;

      // Built outside the lock so readers keep using the old dictionary until the single reference
      // swap.
      _term_delta_dic = new Dictionary<Int64, Deltas>();
      try
      {
        foreach (DataRow _row in DtDeltaData.Rows)
        {
          _delta_struct = FillDeltaStruct(_row);
          // Add throws on a duplicate TMD_ID, and the cast throws unless TMD_ID is a bigint.
          // Either one aborts the whole load.
          _term_delta_dic.Add((Int64)_row["TMD_ID"], _delta_struct);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _error = true;
      }

      if (_error) { return false; }

      // A timeout of -1 waits indefinitely.
      m_rw_lock.AcquireWriterLock(-1);
      try
      {
        m_terminal_meter_delta = _term_delta_dic;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _error = true;
      }
      finally
      {
        m_rw_lock.ReleaseWriterLock();
      }

      return !_error;
    }

    /// <summary>
    /// Loads the delta values in a deltastruct
    /// </summary>
    /// <param name="Row">Datarow</param>
    /// <returns>Returns the struct filled</returns>
    private static Deltas FillDeltaStruct(DataRow Row)
    {
      Deltas _delta_struct = new Deltas();
      // Any failure is logged and rethrown, so the caller discards the whole table rather than
      // keeping a partial struct.
      try
      {
        _delta_struct.CentsCoinAcceptor = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_CENTS_COIN_ACCEPTOR", m_gp_deltas.CentsCoinAcceptor);
        _delta_struct.CentsBillIn = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_CENTS_BILL_IN", m_gp_deltas.CentsBillIn);
        _delta_struct.CentsFTFromEgm = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_CENTS_FT_FROM_EGM", m_gp_deltas.CentsFTFromEgm);
        _delta_struct.CentsFTToEgm = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_CENTS_FT_TO_EGM", m_gp_deltas.CentsFTToEgm);
        _delta_struct.CentsHandPays = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_CENTS_HANDPAYS", m_gp_deltas.CentsHandPays);
        _delta_struct.CentsJackpot = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_CENTS_JACKPOT", m_gp_deltas.CentsJackpot);
        _delta_struct.CentsPlayed = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_CENTS_PLAYED", m_gp_deltas.CentsPlayed);
        _delta_struct.CentsTicketIn = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_CENTS_TICKET_IN", m_gp_deltas.CentsTicketIn);
        _delta_struct.CentsTicketOut = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_CENTS_TICKET_OUT", m_gp_deltas.CentsTicketOut);
        _delta_struct.CentsWon = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_CENTS_WON", m_gp_deltas.CentsWon);
        _delta_struct.QuantityBillIn = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_QUANTITY_BILL_IN", m_gp_deltas.QuantityBillIn);
        _delta_struct.QuantityBillOut = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_QUANTITY_BILL_OUT", m_gp_deltas.QuantityBillOut);
        _delta_struct.QuantityFTFromEgm = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_QUANTITY_FT_FROM_EGM", m_gp_deltas.QuantityFTFromEgm);
        _delta_struct.QuantityFTToEgm = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_QUANTITY_FT_TO_EGM", m_gp_deltas.QuantityFTToEgm);
        _delta_struct.QuantityGamesPlayed = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_QUANTITY_GAMES_PLAYED", m_gp_deltas.QuantityGamesPlayed);
        _delta_struct.QuantityGamesWon = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_QUANTITY_GAMES_WON", m_gp_deltas.QuantityGamesWon);
        _delta_struct.QuantityTicketIn = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_QUANTITY_TICKET_IN", m_gp_deltas.QuantityTicketIn);
        _delta_struct.QuantityTicketOut = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_QUANTITY_TICKET_OUT", m_gp_deltas.QuantityTicketOut);
        _delta_struct.CentsBillOut = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_CENTS_BILL_OUT", m_gp_deltas.CentsBillOut);
        _delta_struct.CentsCoinOut = FillDeltaStructGetValue(Row, "TMD_SAS_METER_BIG_INC_CENTS_COIN_OUT", m_gp_deltas.CentsCoinOut);
        
      }
      catch (Exception _ex)
      {
        Log.Message("Error on FillDeltaStruc");
        Log.Exception(_ex);
        throw _ex;
      }

      return _delta_struct;
    }

    /// <summary>
    /// Returns the value from the row for the specified field or the default value if it is null
    /// </summary>
    /// <param name="Row">Datarow</param>
    /// <param name="Name">Field name</param>
    /// <param name="DefaultValue">Default value</param>
    /// <returns>Returns the value of the field in datarow</returns>
    private static Int64 FillDeltaStructGetValue(DataRow Row, String Name, Int64 DefaultValue)
    {
      try
      {
        // A null column takes the default. For example, a null TMD_SAS_METER_BIG_INC_CENTS_PLAYED
        // with Cents.Played set to 500 gives 500. The unboxing cast needs a bigint column; an int
        // column throws InvalidCastException.
        return !(Row[Name] is DBNull) ? (Int64)Row[Name] : DefaultValue;
      }
      catch
      {
        // Replaces the original error with one naming the TMD_ID and the column. The original is
        // not kept as an inner exception.
        throw new Exception("Error on FillDeltaStructGetValue [" + Row["TMD_ID"] + "][" + Name + "]");
      }
    }

    /// <summary>
    /// Loads the delta group relation from Database
    /// </summary>
    /// <param name="Trx">SQL transaction</param>
    /// <returns>Returns True on success, False on fails</returns>
    private static Boolean LoadGroupTerminalRelation(SqlTransaction Trx)
    {
      String _query = GetTerminalMeterDeltaGroupQuery();
      DataTable _dt_terminal_group;

      if (FillDataTable(out _dt_terminal_group, _query, Trx))
      {
        if (FillTerminalGroupRelationDictionary(_dt_terminal_group))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Loads the terminal group meter delta relation to a dictionary
    /// </summary>
    /// <param name="DtTerminalGroup">Datatable with data</param>
    /// <returns>Returns true on success, False on failed</returns>
    private static Boolean FillTerminalGroupRelationDictionary(DataTable DtTerminalGroup)
    {
      Dictionary<Int32, Int64> _terminal_group_dic;
      Boolean _error = false;

      _terminal_group_dic = new Dictionary<Int32, Int64>();
      try
      {
        foreach (DataRow _row in DtTerminalGroup.Rows)
        {
          // One row per terminal; a duplicate TE_TERMINAL_ID throws. A null TE_METER_DELTA_ID
          // fails the Int64 cast. Both abort the whole relation load.
          _terminal_group_dic.Add((Int32)_row["TE_TERMINAL_ID"], (Int64)_row["TE_METER_DELTA_ID"]);
        }

        // The lock is taken inside the try, so the finally has to check IsWriterLockHeld. If a row
        // fails, the lock was never acquired.
        m_rw_lock.AcquireWriterLock(-1);
        m_terminal_group_relation = _terminal_group_dic;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _error = true;
      }
      finally
      {
        if (m_rw_lock.IsWriterLockHeld)
        {
          m_rw_lock.ReleaseWriterLock();
        }
      }

      return !_error;
    }

    /// <summary>
    /// Returns the query to get the meter delta group of a terminal
    /// </summary>
    /// <returns>Returns a string with the query</returns>
    private static String GetTerminalMeterDeltaGroupQuery()
    {
      StringBuilder _sb = new StringBuilder();

      // No filter: every terminal is loaded, including those with a null delta group.
      _sb.AppendLine(" SELECT   TE_TERMINAL_ID                              ");
      _sb.AppendLine("        , TE_METER_DELTA_ID                           ");
      _sb.AppendLine("   FROM   TERMINALS                                   ");

      return _sb.ToString();
    }

    /// <summary>
    /// Returns the query to get the meter delta group
    /// </summary>
    /// <returns>Returns a string with the query</returns>
    private static String GetTerminalMeterDeltaQuery()
    {
      StringBuilder _sb = new StringBuilder();

      // Every column read by FillDeltaStruct must be selected here. A missing column makes
      // Row[Name] throw, and the load fails.
      _sb.AppendLine(" SELECT   TMD_ID                                      ");
      _sb.AppendLine("        , TMD_DESCRIPTION                             ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_CENTS_COIN_ACCEPTOR   ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_CENTS_BILL_IN         ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_CENTS_FT_FROM_EGM     ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_CENTS_FT_TO_EGM       ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_CENTS_HANDPAYS        ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_CENTS_JACKPOT         ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_CENTS_PLAYED          ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_CENTS_TICKET_IN       ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_CENTS_TICKET_OUT      ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_CENTS_WON             ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_QUANTITY_BILL_IN      ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_QUANTITY_FT_FROM_EGM  ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_QUANTITY_FT_TO_EGM    ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_QUANTITY_GAMES_PLAYED ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_QUANTITY_GAMES_WON    ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_QUANTITY_TICKET_IN    ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_QUANTITY_TICKET_OUT   ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_CENTS_COIN_OUT        ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_CENTS_BILL_OUT        ");
      _sb.AppendLine("        , TMD_SAS_METER_BIG_INC_QUANTITY_BILL_OUT     ");

      _sb.AppendLine("   FROM   TERMINAL_METER_DELTA                        ");

      return _sb.ToString();
    }
    
    /// <summary>
    /// Fills the given data with the result of doing a query
    /// </summary>
    /// <param name="Data">Datatable to be filled</param>
    /// <param name="Query">Query to be executed</param>
    /// <param name="Trx">SQL transaction</param>
    /// <returns>Returns True on success, False is fails</returns>
    private static Boolean FillDataTable(out DataTable Data, String Query, SqlTransaction Trx)
    {
      // Always assigned because of the out parameter. On failure the caller gets an empty table
      // and false.
      Data = new DataTable();
      try
      {
        // The command must be bound to the transaction. SqlClient rejects commands on a connection
        // with a pending transaction otherwise.
        using (SqlCommand _sql_cmd = new SqlCommand(Query, Trx.Connection, Trx))
        {
          using (SqlDataReader _sql_read = _sql_cmd.ExecuteReader())
          {
            Data.Load(_sql_read);
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Message("Error on FillDataTable reading data with query: " + Query);
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    ///  Returns a deltastruct from the TerminalID.
    ///  If no meter deltas are loaded returns the gp delta values.
    ///  If the terminal has no delta then returns the empty delta.
    /// </summary>
    /// <param name="TerminalId">Id of the terminal</param>
    /// <returns>Return a deltastruct with the meter deltas for the specified terminal</returns>
    private static Deltas GetMeterDeltaValue(Int32 TerminalId)
    {
      // Starts from the general-parameter values. These are replaced only when group rows have
      // been loaded.
      Deltas _deltas = m_gp_deltas;

      // An empty TERMINAL_METER_DELTA table means every terminal gets the general-parameter
      // values.
      if (m_terminal_meter_delta != null && m_terminal_meter_delta.Count > 0)
      {
        _deltas = GetDeltasFromDictionary(TerminalId);
      }

      return _deltas;
    }

    /// <summary>
    /// Gets the delta values from the terminal id using the meter group id
    /// </summary>
    /// <param name="TerminalId">TerminalId</param>
    /// <returns>Return the meter deltas in a deltastruct</returns>
    private static Deltas GetDeltasFromDictionary(Int32 TerminalId)
    {
      Deltas _deltas = m_gp_deltas;

      try
      {
        // On the first load the delta dictionary is published before the relation. Waiting here
        // keeps readers from using the relation before that first load ends.
        m_ev_data_available.WaitOne();
        // Acquired inside the try while the finally releases it unconditionally. Keep the acquire
        // as the only call that can fail before it.
        m_rw_lock.AcquireReaderLock(-1);

        Int64 _meter_group = GetMeterGroupId(TerminalId);

        // On a miss, TryGetValue overwrites _deltas with default(Deltas). An unknown group
        // therefore yields zeros, not the general-parameter values.
        m_terminal_meter_delta.TryGetValue(_meter_group, out _deltas);
      }
      catch (Exception _ex)
      {
        Log.Message("Error on GetMeterDeltaValue with TerminalId = " + TerminalId);
        Log.Exception(_ex);
      }
      finally
      {
        m_rw_lock.ReleaseReaderLock();
      }

      return _deltas;
    }

    /// <summary>
    /// Returns the group id of the terminal.
    /// </summary>
    /// <param name="TerminalId">TerminalId</param>
    /// <returns>Returns the id of the group of the terminal</returns>
    private static Int64 GetMeterGroupId(Int32 TerminalId)
    {
      Int64 _result;

      try
      {
        // A terminal missing from the relation gets 0 from TryGetValue. A null relation throws and
        // is also mapped to 0. Either way, group 0 is then looked up as a TMD_ID.
        m_terminal_group_relation.TryGetValue(TerminalId, out _result);
      }
      catch (Exception _ex)
      {
        Log.Message("Error on GetMeterGroupId on terminal = " + TerminalId);
        Log.Exception(_ex);
        _result = 0;
      }

      return _result;
    }

    /// <summary>
    /// Loads all values from genral parameters SASMeter BIG INCREMENT
    /// </summary>
    private static void LoadDefaultGPDeltas()
    {
      // Re-read on every LoadBigIncrementsData call, so a changed general parameter takes effect
      // on the next load.
      m_gp_deltas.CentsCoinAcceptor = GeneralParam.GetInt64("SasMeter.BigIncrement", "Cents.CoinAcceptor");
      m_gp_deltas.CentsBillIn = GeneralParam.GetInt64("SasMeter.BigIncrement", "Cents.BillIn");
      m_gp_deltas.CentsFTFromEgm = GeneralParam.GetInt64("SasMeter.BigIncrement", "Cents.FTFromEgm");
      m_gp_deltas.CentsFTToEgm = GeneralParam.GetInt64("SasMeter.BigIncrement", "Cents.FTToEgm");
      m_gp_deltas.CentsHandPays = GeneralParam.GetInt64("SasMeter.BigIncrement", "Cents.HandPays");
      m_gp_deltas.CentsJackpot = GeneralParam.GetInt64("SasMeter.BigIncrement", "Cents.Jackpot");
      m_gp_deltas.CentsPlayed = GeneralParam.GetInt64("SasMeter.BigIncrement", "Cents.Played");
      m_gp_deltas.CentsTicketIn = GeneralParam.GetInt64("SasMeter.BigIncrement", "Cents.TicketIn");
      m_gp_deltas.CentsTicketOut = GeneralParam.GetInt64("SasMeter.BigIncrement", "Cents.TicketOut");
      m_gp_deltas.CentsWon = GeneralParam.GetInt64("SasMeter.BigIncrement", "Cents.Won");
      m_gp_deltas.QuantityBillIn = GeneralParam.GetInt64("SasMeter.BigIncrement", "Quantity.BillIn");
      m_gp_deltas.QuantityBillOut = GeneralParam.GetInt64("SasMeter.BigIncrement", "Quantity.BillOut");
      m_gp_deltas.QuantityFTFromEgm = GeneralParam.GetInt64("SasMeter.BigIncrement", "Quantity.FTFromEgm");
      m_gp_deltas.QuantityFTToEgm = GeneralParam.GetInt64("SasMeter.BigIncrement", "Quantity.FTToEgm");
      m_gp_deltas.QuantityGamesPlayed = GeneralParam.GetInt64("SasMeter.BigIncrement", "Quantity.GamesPlayed");
      m_gp_deltas.QuantityGamesWon = GeneralParam.GetInt64("SasMeter.BigIncrement", "Quantity.GamesWon");
      m_gp_deltas.QuantityTicketIn = GeneralParam.GetInt64("SasMeter.BigIncrement", "Quantity.TicketIn");
      m_gp_deltas.QuantityTicketOut = GeneralParam.GetInt64("SasMeter.BigIncrement", "Quantity.TicketOut");
      m_gp_deltas.CentsCoinOut = GeneralParam.GetInt64("SasMeter.BigIncrement", "Cents.CoinOut");
      m_gp_deltas.CentsBillOut = GeneralParam.GetInt64("SasMeter.BigIncrement", "Cents.BillOut");
    }



  }
}
