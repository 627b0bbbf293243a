/*
 * Picks the terminal id and name that a cash-desk draw runs under, from one of two sources chosen
 * by the mode that DrawGameTerminalMode reads. In pool mode, a general-param string is parsed into
 * tablet-name groups. The group for the given tablet is filtered against TERMINALS, and one
 * remaining terminal is picked at random. In cashier mode, the cashier found from the machine name
 * is looked up in CASHIER_TERMINALS. If it has no draw terminal yet, a TERMINALS row is inserted
 * and its id is written back to the cashier row, all on the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common
{
  public class CashierWebGameDraws
  {
    /// <summary>
    /// The numbers are what the "Tablet.GameTerminalMode" parameter stores: 0 selects the terminal
    /// pool from general params, and 1 selects the per-cashier terminal.
    /// </summary>
    public enum CashierWebGameDrawMode
    {
      GameTerminalSetting = 0x0,
      TerminalCashierWebGame = 0x1,
    }

    /// <summary>
    /// The stored integer is cast straight to the enum, with GameTerminalSetting passed as the
    /// default. Any other stored value gives an enum value with no named member.
    /// </summary>
    public static CashierWebGameDrawMode DrawGameTerminalMode()
    {
      return (CashierWebGameDrawMode)GeneralParam.GetInt32("CashDesk.Draw", "Tablet.GameTerminalMode", (int)CashierWebGameDrawMode.GameTerminalSetting);
    }

    /// <summary>
    /// This provider is written into TE_PROVIDER_ID of the terminals that
    /// InsertUpdateTerminalWebGameCashier creates. "CASINO" is passed as the default.
    /// </summary>
    public static String DrawGameTerminalProvider()
    {
      return GeneralParam.GetString("CashDesk.Draw", "Tablet.GameTerminalProvider", "CASINO");
    }

    /// <summary>
    /// Get Cashier Web Game Data with GameTerminalSetting Mode
    /// </summary>
    /// <param name="TerminalType"></param>
    /// <param name="TerminalId"></param>
    /// <param name="TerminalName"></param>
    /// <param name="WebGameTablet"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static bool GetCashDeskDrawTerminalDataGameTerminalSettingMode(TerminalTypes TerminalType, out Int32 TerminalId, out String TerminalName, String WebGameTablet, SqlTransaction Trx)
    {
      // These sentinels are what the final return test checks. They stay as they are when no
      // tablet group matches or no terminal is available.
      TerminalId = -1;
      TerminalName = "";

      //  1º) Otain GeneralParams TerminalId DrawPool.
      String _terminals_pool = CashDeskDraw.DrawGameTerminalSettings();

      Dictionary<String, IList<Int32>> _dict_terminals = new Dictionary<String, IList<Int32>>();

      // The pool holds "name;id" pairs separated by '|'. For "TabA;12|TabA;15|TabB;x|TabB;20" the
      // result is TabA → [12, 15] and TabB → [20]. "TabB;x" is dropped because TryParse leaves 0,
      // and pairs without exactly two fields are skipped.
      foreach (var _terminals_machine in _terminals_pool.Split(new Char[] { '|' }))
      {
        String[] _terminals = _terminals_machine.Split(new Char[] { ';' });
        if (_terminals != null && _terminals.Length == 2)
        {
          Int32 _terminalId = 0;
          Int32.TryParse(_terminals[1], out _terminalId);

          if (_terminalId > 0)
          {
            String _name = _terminals[0];

            // The dictionary compares names with its default case-sensitive comparer, so
            // WebGameTablet must match the pool entry exactly.
            if (!_dict_terminals.ContainsKey(_name))
            {
              _dict_terminals.Add(_name, new List<Int32>());
            }

            _dict_terminals[_name].Add(_terminalId);
          }
        }
      }

      //  2º) Obtain an avalaible TerminalId.
      if (_dict_terminals.ContainsKey(WebGameTablet))
      {
        IList<Int32> _list_ternimals = _dict_terminals[WebGameTablet];

        // 3º) Check avalaible TerminalId.
        Int32[] _terminals_to_search = new Int32[_list_ternimals.Count];
        // The candidate ids are copied into the array shape the availability query takes. A
        // duplicated id does not duplicate rows, because the SQL IN filter matches each terminal
        // once.
        _list_ternimals.CopyTo(_terminals_to_search, 0);

        Dictionary<Int32, String> _terminals_avalaible;
        // The boolean result is ignored. On failure the dictionary is empty or only partly filled,
        // and when it is empty the method returns false below.
        GetAvalaibleMachineTerminalData(out _terminals_avalaible, _terminals_to_search, Trx);

        if (_terminals_avalaible.Count > 0)
        {
          // A uniform index in [0, Count) is drawn and the dictionary is walked to that position.
          // With three available terminals, index 2 yields the third one enumerated.
          Int32 _terminal_index = new Random().Next(0, _terminals_avalaible.Count);
          Int32 _count_index = 0;

          foreach (var _terminal in _terminals_avalaible)
          {
            if (_count_index == _terminal_index)
            {
              TerminalId = _terminal.Key;
              TerminalName = _terminal.Value;
              break;
            }

            _count_index++;
          }
        }
      }

      // Success needs both an id and a non-empty name, so a chosen terminal whose TE_NAME is empty
      // still counts as not found.
      return (TerminalId != -1 && !String.IsNullOrEmpty(TerminalName));
    }

    // PURPOSE: Check list of terminals avalaible in TerminalsTable with a TerminalsId list and will return those TerminalIds and their names, 
    //          ready for be used in a Draw.
    //
    //  PARAMS:
    //     - INPUT:
    //      - Int32[] TerminalIdsCandidates
    //      - SqlTransaction Trx
    //
    //     - OUTPUT:
    //      - Dictionary<Int32, String> TerminalIdList
    //
    // RETURNS:
    //     - true: Correct
    //     - false: Incorrect
    //
    public static Boolean GetAvalaibleMachineTerminalData(out Dictionary<Int32, String> TerminalIdsList, Int32[] TerminalIdsCandidates, SqlTransaction Trx)
    {
      // The dictionary is created before the query, so callers get a non-null dictionary even when
      // the query throws.
      TerminalIdsList = new Dictionary<Int32, String>();

      // The integer ids are turned into text and joined into the IN list; for example, {12, 15}
      // becomes "12,15". Every other filter value goes through a parameter.
      String[] _terminal_id_candidatess_list = Array.ConvertAll(TerminalIdsCandidates, element => element.ToString());
      
      try
      {

        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine("    SELECT TE_TERMINAL_ID,                                                                     ");
        _sb.AppendLine("          TE_NAME                                                                              ");
        _sb.AppendLine("    FROM    TERMINALS                                                                          ");
        // Only terminals that are active, have ACTIVE status and are of type WIN, T3GS or SAS_HOST
        // are returned. Pool entries that fail any of these are never handed out.
        _sb.AppendLine("    WHERE TE_ACTIVE = 1                                                                        ");
        _sb.AppendLine("        AND TE_STATUS = @pStatus                                                               ");
        _sb.AppendLine("        AND TE_TERMINAL_TYPE IN(@pTerminalTypeWin, @pTerminalTypeT3GS, @pTerminalTypeSAS_HOST) ");
        _sb.AppendFormat("        AND TE_TERMINAL_ID IN ({0})                                                          ", String.Join(",", _terminal_id_candidatess_list));

        using (SqlCommand _cmd = new System.Data.SqlClient.SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pStatus", System.Data.SqlDbType.Int).Value = (Int32)TerminalStatus.ACTIVE;
          _cmd.Parameters.Add("@pTerminalTypeWin", System.Data.SqlDbType.Int).Value = (Int32)TerminalTypes.WIN;
          _cmd.Parameters.Add("@pTerminalTypeT3GS", System.Data.SqlDbType.Int).Value = (Int32)TerminalTypes.T3GS;
          _cmd.Parameters.Add("@pTerminalTypeSAS_HOST", System.Data.SqlDbType.Int).Value = (Int32)TerminalTypes.SAS_HOST;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              // Rows are keyed by terminal id. A repeated id would make Add throw, and the catch
              // turns that into a false result.
              TerminalIdsList.Add(_reader.GetInt32(0), _reader.GetString(1));
            }
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // This line is reached only after an exception, which has already been logged.
      return false;
    }
    
    /// <summary>
    /// Resolves the draw terminal assigned to the cashier on this machine, creating and linking one
    /// on first use. It returns false when the cashier has no CASHIER_TERMINALS row, when creation
    /// fails, or on an exception.
    /// </summary>
    public static Boolean GetCashDeskDrawTerminalDataCashierWebGameMode(out Int32 TerminalId, out String TerminalName, SqlTransaction Trx)
    {
      TerminalId = -1;
      TerminalName = "";

      try 
      {
        // The cashier comes from Environment.MachineName, so the result depends on the machine
        // that runs the call, not on any argument.
        Int32 _cashier_id = Cashier.ReadTerminalId(Trx, Environment.MachineName, GU_USER_TYPE.USER);

        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine(" SELECT   TOP 1                                         ");
        _sb.AppendLine("          CT_DEVICE_DRAW_TERMINAL_ID,                   ");
        _sb.AppendLine("          TE_BASE_NAME                                  ");
        _sb.AppendLine(" FROM   CASHIER_TERMINALS                               ");
        // The LEFT JOIN keeps the cashier row even when no terminal is assigned, and a NULL first
        // column then signals that one must be created.
        _sb.AppendLine("      LEFT JOIN   TERMINALS                             ");
        _sb.AppendLine("      ON TE_TERMINAL_ID =  CT_DEVICE_DRAW_TERMINAL_ID   ");
        _sb.AppendLine(" WHERE   CT_CASHIER_ID = @pCashierId                    ");

        Boolean _need_to_create_terminal;

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCashierId", SqlDbType.Int).Value = _cashier_id;
          
          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            // With no CASHIER_TERMINALS row there is nothing to read and nothing to link a new
            // terminal to, so the method stops with false.
            if (!_sql_reader.Read())
            {
              return false;
            }

            // The flag is kept so the insert can run after the reader is disposed. Without
            // multiple active result sets, a second command on a connection with an open reader
            // fails.
            _need_to_create_terminal = _sql_reader.IsDBNull(0);

            if (!_sql_reader.IsDBNull(0))
            {
              TerminalId = _sql_reader.GetInt32(0);
              TerminalName = _sql_reader.GetString(1);
            }
          }
        }

        //  If there is no terminal for this laptop, create it in TerminalTables.
        if (_need_to_create_terminal)
        {
          // Both out values come from the insert: the name is "Tablet " plus the machine name, and
          // the id is the new identity, or -1 if the insert fails.
          return InsertUpdateTerminalWebGameCashier(_cashier_id, out TerminalName, out TerminalId, Trx);
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Inserts a TERMINALS row for this machine, then points the cashier's
    /// CT_DEVICE_DRAW_TERMINAL_ID at it. It returns true only when both steps affect rows.
    /// </summary>
    public static Boolean InsertUpdateTerminalWebGameCashier(Int32 CashierId, out String TerminalName, out Int32 TerminalId, SqlTransaction Trx)
    {
      TerminalId = -1;
      // On a machine named POS07 this gives "Tablet POS07", which is used as both base name and
      // external id. It is set before the try, so the caller receives it even on failure.
      TerminalName = String.Format ("Tablet {0}", Environment.MachineName);

      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine("INSERT   INTO TERMINALS");
        _sb.AppendLine("       ( TE_TYPE ");
        _sb.AppendLine("       , TE_BASE_NAME ");
        _sb.AppendLine("       , TE_EXTERNAL_ID ");
        _sb.AppendLine("       , TE_BLOCKED ");
        _sb.AppendLine("       , TE_ACTIVE ");
        _sb.AppendLine("       , TE_SERVER_ID ");
        _sb.AppendLine("       , TE_PROVIDER_ID ");
        _sb.AppendLine("       , TE_TERMINAL_TYPE ");
        _sb.AppendLine("       , TE_MASTER_ID ");
        _sb.AppendLine("       , TE_CHANGE_ID ");
        _sb.AppendLine("       , TE_ISO_CODE ");
        _sb.AppendLine("       , TE_CREATION_DATE) ");
        _sb.AppendLine("VALUES");
        _sb.AppendLine("      ( @pType ");
        _sb.AppendLine("      , @pBaseName ");
        _sb.AppendLine("      , @pExternalId ");
        _sb.AppendLine("      , @pBlocked ");
        _sb.AppendLine("      , @pActive ");
        _sb.AppendLine("      , @pServerId ");
        _sb.AppendLine("      , @pProviderId ");
        _sb.AppendLine("      , @pTerminalType ");
        _sb.AppendLine("      , @pMasterId ");
        _sb.AppendLine("      , @pChangeId ");
        _sb.AppendLine("      , @pIsoCode  ");
        _sb.AppendLine("      , @pDateTimeNow) ");
        // SCOPE_IDENTITY gives the id generated by this INSERT in this scope, ignoring identities
        // created by triggers. The output parameter carries it back.
        _sb.AppendLine("  SET @pTerminalId = SCOPE_IDENTITY() ");
        _sb.AppendLine(" ");
        _sb.AppendLine("UPDATE   TERMINALS ");
        // The row is inserted with TE_MASTER_ID 0 and then made its own master, because its id is
        // only known after the insert.
        _sb.AppendLine("   SET   TE_MASTER_ID = TE_TERMINAL_ID ");
        _sb.AppendLine(" WHERE   TE_TERMINAL_ID = @pTerminalId ");

        SqlParameter _sql_par;
        Boolean _input_ok;

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Connection = Trx.Connection;
          _cmd.Transaction = Trx;

          _cmd.Parameters.Add("@pType", System.Data.SqlDbType.Int, 4, "TE_TYPE").Value = WCP_TerminalType.GamingTerminal;
          _cmd.Parameters.Add("@pBaseName", System.Data.SqlDbType.NVarChar, 40, "TE_BASE_NAME").Value = TerminalName;
          _cmd.Parameters.Add("@pExternalId", System.Data.SqlDbType.NVarChar, 40, "TE_EXTERNAL_ID").Value = TerminalName;
          _cmd.Parameters.Add("@pBlocked", System.Data.SqlDbType.Bit, 1, "TE_BLOCKED").Value = 0;
          _cmd.Parameters.Add("@pActive", System.Data.SqlDbType.Bit, 1, "TE_ACTIVE").Value = 1;
          _cmd.Parameters.Add("@pIsoCode", System.Data.SqlDbType.NVarChar, 3, "TE_ISO_CODE").Value = CurrencyExchange.GetNationalCurrency();
          _cmd.Parameters.Add("@pServerId", System.Data.SqlDbType.Int, 4, "TE_SERVER_ID").Value = DBNull.Value;
          _cmd.Parameters.Add("@pProviderId", System.Data.SqlDbType.NVarChar, 50, "TE_PROVIDER_ID").Value = CashierWebGameDraws.DrawGameTerminalProvider();
          // TE_TERMINAL_TYPE marks the row as a cash-desk draw terminal. TE_TYPE is set to gaming
          // terminal and the server id to NULL.
          _cmd.Parameters.Add("@pTerminalType", System.Data.SqlDbType.SmallInt, 4, "TE_TERMINAL_TYPE").Value = TerminalTypes.CASHDESK_DRAW;
          _cmd.Parameters.Add("@pMasterId", System.Data.SqlDbType.Int, 4, "TE_MASTER_ID").Value = 0;
          _cmd.Parameters.Add("@pChangeId", System.Data.SqlDbType.Int, 4, "TE_CHANGE_ID").Value = 0;
          _cmd.Parameters.Add("@pDateTimeNow", System.Data.SqlDbType.DateTime).Value = WGDB.Now;

          _sql_par = new SqlParameter();
          _sql_par = _cmd.Parameters.Add("@pTerminalId", System.Data.SqlDbType.Int);
          _sql_par.Direction = System.Data.ParameterDirection.Output;
          
          // ExecuteNonQuery totals the rows affected by both statements in the batch, so any
          // positive count means the INSERT added its row.
          _input_ok = _cmd.ExecuteNonQuery() > 0;

          if (_input_ok)
          {
            TerminalId = (Int32)_sql_par.Value;
          }
        }

        if (_input_ok)
        {
          // The linking step decides the final result. The inserted row is part of the caller's
          // transaction, so rolling that back undoes both the insert and the link.
          return UpdateCashierWebGameTerminal(CashierId, TerminalId, Trx);
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Writes the terminal id into the cashier's CASHIER_TERMINALS row. It returns false when no
    /// row matches the cashier or the statement throws.
    /// </summary>
    public static Boolean UpdateCashierWebGameTerminal(Int32 CashierId, Int32 TerminalId, SqlTransaction Trx)
    {
      Boolean _update_ok;

      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine("UPDATE CASHIER_TERMINALS                                   ");
        _sb.AppendLine("  SET CT_DEVICE_DRAW_TERMINAL_ID = @pDeviceDrawTerminalId  ");
        _sb.AppendLine("WHERE CT_CASHIER_ID = @pCashierID                          ");


        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pDeviceDrawTerminalId", System.Data.SqlDbType.NVarChar).Value = TerminalId;
          _cmd.Parameters.Add("@pCashierID", System.Data.SqlDbType.Int).Value = CashierId;

          // Zero affected rows means no CASHIER_TERMINALS row exists for the cashier, and that is
          // reported as false.
          _update_ok = _cmd.ExecuteNonQuery() > 0;

          if (_update_ok)
          {
            return true;
          }
        }

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

  }
}
