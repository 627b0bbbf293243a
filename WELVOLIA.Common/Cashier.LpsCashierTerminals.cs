/*
 * Reads cashier session and cashier terminal data from SQL Server, copies one cashier terminal row
 * from the main database into the LPS database, and probes the Windows registry for USB pin-pads
 * exposed as serial ports. The two public insert methods share one path: a lookup runs on the
 * main-database transaction, the row is mapped into a CashierTerminal by column name, and the
 * stored-procedure upsert runs on the LPS transaction. The caller owns both transactions, and
 * nothing here commits or rolls them back. Several methods catch exceptions, log them and return
 * false, -1 or an empty table rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Enums;
using System.Text;
using WELVOLIA.Common.Entities;
using Microsoft.Win32;
using System.IO.Ports;
using Bralavia.Database;
using Bralavia.CommonExtended;
using Bralavia.Operations.Application.Controllers.Interfaces;
using WELVOLIA.Common.OperationsBusiness;
using Bralavia.Logger;
using WELVOLIA.Common.OperationsBusiness.Interfaces;

namespace WELVOLIA.Common
{
    public partial class Cashier
    {
        /// <summary>
        /// Get Cashier info (UserId, UserName, CashierId, CashierName, Current Balance)
        /// </summary>
        /// <param name="SessionId"> Cashier Session ID</param>
        /// <param name="Trx"> Database Transaction</param>
        /// <param name="TerminalId"> Out Cashier Terminal Id</param>
        /// <param name="TerminalName"> Out Cashier Terminal Name</param>
        /// <param name="UserId"> Out User Id</param>
        /// <param name="UserName"> Out User Name</param>
        /// <param name="CashierBalance"> Out Cashier Balance</param>
        public static bool GetCashierInfo(Int64 SessionId
                                        , SqlTransaction Trx
                                        , out Int32 UserId
                                        , out String UserName
                                        , out Int32 TerminalId
                                        , out String TerminalName
                                        , out Currency CashierBalance)
        {
          // Returns true once the query has run, even when no session row matches; in that case
          // every output keeps the default set below, so callers must check UserId or TerminalId
          // for -1 to tell a miss from a hit.
          StringBuilder _sb;

          // The out parameters are set before the try block, so they hold these defaults on every
          // exit path, including the exception path that returns false.
          UserId = -1;
          UserName = String.Empty;
          TerminalId = -1;
          TerminalName = String.Empty;
          CashierBalance = 0;

          try
          {
            _sb = new StringBuilder();

            // TOP 1 with comma joins: if the session matched several user or terminal rows, only
            // the first one the server returns is read.
            _sb.AppendLine(" SELECT   TOP 1                               ");
            _sb.AppendLine("          CS_USER_ID                          ");
            _sb.AppendLine("        , GU_USERNAME                         ");
            _sb.AppendLine("        , CS_CASHIER_ID                       ");
            _sb.AppendLine("        , CT_NAME                             ");
            _sb.AppendLine("        , CS_BALANCE                          ");
            _sb.AppendLine("   FROM   CASHIER_SESSIONS                    ");
            _sb.AppendLine("        , GUI_USERS                           ");
            _sb.AppendLine("        , CASHIER_TERMINALS                   ");
            _sb.AppendLine("  WHERE   CS_SESSION_ID = @pCashierSessionID  ");
            _sb.AppendLine("    AND   CS_CASHIER_ID = CT_CASHIER_ID       ");
            _sb.AppendLine("    AND   CS_USER_ID    = GU_USER_ID          ");

            // The query runs on the Trx argument; a new DB_TRX is opened only when Trx is null.
            using (DB_TRX _db_trx = Trx == null ? new DB_TRX() : null)
            {
              // The caller's transaction takes priority. When the method opened its own DB_TRX, it
              // is disposed at the end of the using block without an explicit commit, which is
              // harmless because the work is a single read.
              SqlTransaction _trx = Trx ?? _db_trx.SqlTransaction;
              using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _trx.Connection, _trx))
              {
                _sql_cmd.Parameters.Add("@pCashierSessionID", SqlDbType.BigInt).Value = SessionId;
                using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
                {
                  if (_reader.Read())
                  {
                    UserId = _reader.GetInt32(0);
                    UserName = _reader.GetString(1);
                    TerminalId = _reader.GetInt32(2);
                    TerminalName = _reader.GetString(3);
                    // The output columns are read by position, so they must stay in the order of
                    // the SELECT list above: user id, user name, cashier id, terminal name,
                    // balance.
                    CashierBalance = _reader.GetSqlMoney(4);
                  }
                }
              }
            }

            return true;
          }
          catch (Exception _ex)
          {
            // Any failure, such as a closed connection or a NULL in one of the five columns read
            // without a null check, ends here and gives false.
            Log.Exception(_ex);
            Log.Message("Exception throw: Error reading Cashier Session. cs_session_id: " + SessionId.ToString());
          }

          return false;
        }
        // PURPOSE: Inserts one cashier terminal in lps from bralavia server
        //
        //  PARAMS:
        //      - INPUT:
        //          - TerminalId:
        //      -OUTPUT:
        //          - CashierTerminalId
        //
        // RETURNS:
        //      - True:  In case we can create the Cashier Terminal in the LPS correctly, cashierTerminalId updated.
        //      - False: In case there was an error creating the Cashier Terminal in the LPS, cashierTerminalId not updated.
        //
        public static Boolean InsertBralaviaOneCashierTerminalByTerminalIdInLps(Int32 TerminalId, out int CashierTerminalId, SqlTransaction SqlTrxMain, SqlTransaction SqlTrxLps)
        {
          // -1 is the "not created" marker for the output, kept on every failure path, including a
          // thrown exception.
          CashierTerminalId = -1;
          try
          {
            var success = false;

            // The read runs on the main-database transaction and the write runs on the LPS
            // transaction, so the two may be on different servers. A missing row yields null, and
            // CreateCashierTerminalInLps turns that into false without touching the LPS.
            CashierTerminal cashierTerminal = GetCashierTerminalByTerminalId(TerminalId, SqlTrxMain);
            success = CreateCashierTerminalInLps(cashierTerminal, SqlTrxLps);
            // The output is the cashier id read from the main database, not a value produced by
            // the LPS, so both databases share the same ct_cashier_id.
            CashierTerminalId = success ? cashierTerminal.Id : -1;

            return success;
          }
          catch (Exception ex)
          {
            Log.Exception(ex);
          }

          return false;
        }

        /// <summary>
        /// Same flow as InsertBralaviaOneCashierTerminalByTerminalIdInLps, except the source row is
        /// found by ct_countr_id. A failed lookup or upsert leaves CashierTerminalId at -1 and
        /// returns false, and any exception is logged.
        /// </summary>
        public static Boolean InsertBralaviaOneCashierTerminalByCountRIdInLps(Int32 CountRId, out int CashierTerminalId, SqlTransaction SqlTrxMain, SqlTransaction SqlTrxLps)
        {
          CashierTerminalId = -1;
          try
          {
            var success = false;

            CashierTerminal cashierTerminal = GetCashierTerminalByCountRId(CountRId, SqlTrxMain);
            success = CreateCashierTerminalInLps(cashierTerminal, SqlTrxLps);
            CashierTerminalId = success ? cashierTerminal.Id : -1;

            return success;
          }
          catch (Exception ex)
          {
            Log.Exception(ex);
          }

          return false;
        }

        private static CashierTerminal GetCashierTerminalByTerminalId(Int32 TerminalId, SqlTransaction SqlTrxMain)
        {
          // Exceptions from the command are not caught here; they reach the public insert method's
          // catch block.
          using (SqlCommand sqlCommand = new SqlCommand(GetCashierTerminalByTerminalIdQuery(), SqlTrxMain.Connection, SqlTrxMain))
          {
            sqlCommand.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

            using (SqlDataReader reader = sqlCommand.ExecuteReader())
            {
              // Only the first matching row is mapped. If several cashier terminals share the
              // terminal id, the one returned first by the server wins, and none of them gives
              // null.
              if (reader.Read())
              {
                return MapReaderToCashierTerminal(reader);
              }
            }
          }
          return null;
        }

        /// <summary>
        /// The lookup matches on ct_countr_id. Otherwise it behaves the same as
        /// GetCashierTerminalByTerminalId: the first row wins, null means no match, and exceptions
        /// propagate.
        /// </summary>
        private static CashierTerminal GetCashierTerminalByCountRId(Int32 CountRId, SqlTransaction SqlTrxMain)
        {
          using (SqlCommand sqlCommand = new SqlCommand(GetCashierTerminalByCountRIdQuery(), SqlTrxMain.Connection, SqlTrxMain))
          {
            sqlCommand.Parameters.Add("@pCountRId", SqlDbType.Int).Value = CountRId;

            using (SqlDataReader reader = sqlCommand.ExecuteReader())
            {
              if (reader.Read())
              {
                return MapReaderToCashierTerminal(reader);
              }
            }
          }
          return null;
        }

        /// <summary>
        /// Sends every mapped field to the upsert stored procedure as a named parameter, so each
        /// parameter name must match the procedure's signature. A null terminal gives false without
        /// opening a command.
        /// </summary>
        private static bool CreateCashierTerminalInLps(CashierTerminal cashierTerminal, SqlTransaction SqlTrxLps)
        {
          if (cashierTerminal != null)
          {
            using (SqlCommand upsertSqlCommand = new SqlCommand("sp_UpdateLPSCashierTerminals", SqlTrxLps.Connection, SqlTrxLps))
            {
              // Values come from MapReaderToCashierTerminal, which has already turned database
              // NULLs into 0 or empty strings, so the procedure receives those defaults, not NULL.
              upsertSqlCommand.Parameters.AddRange(new SqlParameter[]
              {
                  new SqlParameter("@ct_cashier_id", SqlDbType.Int) { Value = cashierTerminal.Id },
                  new SqlParameter("@ct_name", SqlDbType.NVarChar) { Value = cashierTerminal.Name },
                  new SqlParameter("@ct_terminal_id", SqlDbType.Int) { Value = cashierTerminal.TerminalId },
                  new SqlParameter("@ct_hide_osk", SqlDbType.Bit) { Value = cashierTerminal.HideOsk },
                  new SqlParameter("@ct_sequence_id", SqlDbType.BigInt) { Value = cashierTerminal.SequenceId },
                  new SqlParameter("@ct_virtual_account_id", SqlDbType.BigInt) { Value = cashierTerminal.VirtualAccountId },
                  new SqlParameter("@ct_gaming_table_id", SqlDbType.Int) { Value = cashierTerminal.GamingTableId },
                  new SqlParameter("@ct_id_card_scanner_model", SqlDbType.Int) { Value = cashierTerminal.IdCardScannerModel },
                  new SqlParameter("@ct_id_card_scanner_config", SqlDbType.NVarChar) { Value = cashierTerminal.IdCardScannerConfig },
                  new SqlParameter("@ct_countr_id", SqlDbType.Int) { Value = cashierTerminal.CountRId },
                  new SqlParameter("@ct_pinpad_enabled", SqlDbType.Bit) { Value = cashierTerminal.PinpadEnabled },
                  new SqlParameter("@ct_related_device_ip", SqlDbType.NVarChar) { Value = cashierTerminal.RelatedDeviceIp },
                  new SqlParameter("@ct_related_device_draw", SqlDbType.Int) { Value = cashierTerminal.RelatedDeviceDraw },
                  new SqlParameter("@ct_bank_id", SqlDbType.Int) { Value = cashierTerminal.BankId },
                  new SqlParameter("@ct_floor_id", SqlDbType.NVarChar) { Value = cashierTerminal.FloorId },
                  new SqlParameter("@ct_position", SqlDbType.Int) { Value = cashierTerminal.Position },
                  new SqlParameter("@ct_card_printer_name", SqlDbType.NVarChar) { Value = cashierTerminal.CardPrinterName },
                  new SqlParameter("@ct_permissions_mode", SqlDbType.Int) { Value = cashierTerminal.PermissionsMode},
                  new SqlParameter("@ct_device_draw_terminal_id", SqlDbType.Int) { Value = cashierTerminal.DeviceDrawTerminalId }
              });

              upsertSqlCommand.CommandType = CommandType.StoredProcedure;
              // ExecuteNonQuery returns -1 when the procedure reports no row count, for example
              // under SET NOCOUNT ON. Any other count, including 0, is treated as success.
              return (upsertSqlCommand.ExecuteNonQuery() != -1);
            }
          }

          return false;
        }

        /// <summary>
        /// Each of the three query builders selects the same nineteen columns.
        /// MapReaderToCashierTerminal reads by name, so the column order does not matter, but every
        /// column it reads must be present.
        /// </summary>
        private static string GetCashierTerminalByTerminalIdQuery()
        {
          StringBuilder sb = new StringBuilder();

          sb.AppendLine(" SELECT                               ");
          sb.AppendLine("     ct_cashier_id                    ");
          sb.AppendLine("   , ct_name                          ");
          sb.AppendLine("   , ct_terminal_id                   ");
          sb.AppendLine("   , ct_hide_osk                      ");
          sb.AppendLine("   , ct_sequence_id                   ");
          sb.AppendLine("   , ct_virtual_account_id            ");
          sb.AppendLine("   , ct_gaming_table_id               ");
          sb.AppendLine("   , ct_id_card_scanner_model         ");
          sb.AppendLine("   , ct_id_card_scanner_config        ");
          sb.AppendLine("   , ct_countr_id                     ");
          sb.AppendLine("   , ct_pinpad_enabled                ");
          sb.AppendLine("   , ct_related_device_ip             ");
          sb.AppendLine("   , ct_related_device_draw           ");
          sb.AppendLine("   , ct_bank_id                       ");
          sb.AppendLine("   , ct_floor_id                      ");
          sb.AppendLine("   , ct_position                      ");
          sb.AppendLine("   , ct_card_printer_name             ");
          sb.AppendLine("   , ct_permissions_mode              ");
          sb.AppendLine("   , ct_device_draw_terminal_id       ");
          sb.AppendLine(" FROM cashier_terminals               ");
          sb.AppendLine(" WHERE ct_terminal_id = @pTerminalId; ");

          return sb.ToString();
        }

        private static string GetCashierTerminalByCountRIdQuery()
        {
          StringBuilder sb = new StringBuilder();

          sb.AppendLine(" SELECT                               ");
          sb.AppendLine("     ct_cashier_id                    ");
          sb.AppendLine("   , ct_name                          ");
          sb.AppendLine("   , ct_terminal_id                   ");
          sb.AppendLine("   , ct_hide_osk                      ");
          sb.AppendLine("   , ct_sequence_id                   ");
          sb.AppendLine("   , ct_virtual_account_id            ");
          sb.AppendLine("   , ct_gaming_table_id               ");
          sb.AppendLine("   , ct_id_card_scanner_model         ");
          sb.AppendLine("   , ct_id_card_scanner_config        ");
          sb.AppendLine("   , ct_countr_id                     ");
          sb.AppendLine("   , ct_pinpad_enabled                ");
          sb.AppendLine("   , ct_related_device_ip             ");
          sb.AppendLine("   , ct_related_device_draw           ");
          sb.AppendLine("   , ct_bank_id                       ");
          sb.AppendLine("   , ct_floor_id                      ");
          sb.AppendLine("   , ct_position                      ");
          sb.AppendLine("   , ct_card_printer_name             ");
          sb.AppendLine("   , ct_permissions_mode              ");
          sb.AppendLine("   , ct_device_draw_terminal_id       ");
          sb.AppendLine(" FROM cashier_terminals               ");
          sb.AppendLine(" WHERE ct_countr_id = @pCountRId;     ");

          return sb.ToString();
        }

        private static string GetCashierTerminalByNameQuery()
        {
          StringBuilder sb = new StringBuilder();

          sb.AppendLine(" SELECT                               ");
          sb.AppendLine("     ct_cashier_id                    ");
          sb.AppendLine("   , ct_name                          ");
          sb.AppendLine("   , ct_terminal_id                   ");
          sb.AppendLine("   , ct_hide_osk                      ");
          sb.AppendLine("   , ct_sequence_id                   ");
          sb.AppendLine("   , ct_virtual_account_id            ");
          sb.AppendLine("   , ct_gaming_table_id               ");
          sb.AppendLine("   , ct_id_card_scanner_model         ");
          sb.AppendLine("   , ct_id_card_scanner_config        ");
          sb.AppendLine("   , ct_countr_id                     ");
          sb.AppendLine("   , ct_pinpad_enabled                ");
          sb.AppendLine("   , ct_related_device_ip             ");
          sb.AppendLine("   , ct_related_device_draw           ");
          sb.AppendLine("   , ct_bank_id                       ");
          sb.AppendLine("   , ct_floor_id                      ");
          sb.AppendLine("   , ct_position                      ");
          sb.AppendLine("   , ct_card_printer_name             ");
          sb.AppendLine("   , ct_permissions_mode              ");
          sb.AppendLine("   , ct_device_draw_terminal_id       ");
          sb.AppendLine(" FROM cashier_terminals               ");
          sb.AppendLine(" WHERE ct_name = @pName; ");

          return sb.ToString();
        }

        /// <summary>
        /// Columns are located with GetOrdinal, so any query returning these names can use this
        /// mapper. ct_cashier_id, ct_name, ct_hide_osk, ct_pinpad_enabled and
        /// ct_related_device_draw are read without an IsDBNull check, so a NULL in any of them
        /// throws SqlNullValueException. The other columns fall back to 0 or string.Empty; for
        /// example, a NULL ct_bank_id maps to BankId 0.
        /// </summary>
        private static CashierTerminal MapReaderToCashierTerminal(SqlDataReader reader)
        {
          return new CashierTerminal
          {
            Id = reader.GetInt32(reader.GetOrdinal("ct_cashier_id")),
            Name = reader.GetString(reader.GetOrdinal("ct_name")),
            TerminalId = !reader.IsDBNull(reader.GetOrdinal("ct_terminal_id")) ? reader.GetInt32(reader.GetOrdinal("ct_terminal_id")) : 0,
            HideOsk = reader.GetBoolean(reader.GetOrdinal("ct_hide_osk")),
            SequenceId = !reader.IsDBNull(reader.GetOrdinal("ct_sequence_id")) ? reader.GetInt64(reader.GetOrdinal("ct_sequence_id")) : 0,
            VirtualAccountId = !reader.IsDBNull(reader.GetOrdinal("ct_virtual_account_id")) ? reader.GetInt64(reader.GetOrdinal("ct_virtual_account_id")) : 0,
            GamingTableId = !reader.IsDBNull(reader.GetOrdinal("ct_gaming_table_id")) ? reader.GetInt32(reader.GetOrdinal("ct_gaming_table_id")) : 0,
            IdCardScannerModel = !reader.IsDBNull(reader.GetOrdinal("ct_id_card_scanner_model")) ? reader.GetInt32(reader.GetOrdinal("ct_id_card_scanner_model")) : 0,
            IdCardScannerConfig = !reader.IsDBNull(reader.GetOrdinal("ct_id_card_scanner_config")) ? reader.GetString(reader.GetOrdinal("ct_id_card_scanner_config")) : string.Empty,
            CountRId = !reader.IsDBNull(reader.GetOrdinal("ct_countr_id")) ? reader.GetInt32(reader.GetOrdinal("ct_countr_id")) : 0,
            PinpadEnabled = reader.GetBoolean(reader.GetOrdinal("ct_pinpad_enabled")),
            RelatedDeviceIp = !reader.IsDBNull(reader.GetOrdinal("ct_related_device_ip")) ? reader.GetString(reader.GetOrdinal("ct_related_device_ip")) : string.Empty,
            RelatedDeviceDraw = reader.GetInt32(reader.GetOrdinal("ct_related_device_draw")),
            BankId = !reader.IsDBNull(reader.GetOrdinal("ct_bank_id")) ? reader.GetInt32(reader.GetOrdinal("ct_bank_id")) : 0,
            FloorId = !reader.IsDBNull(reader.GetOrdinal("ct_floor_id")) ? reader.GetString(reader.GetOrdinal("ct_floor_id")) : string.Empty,
            Position = !reader.IsDBNull(reader.GetOrdinal("ct_position")) ? reader.GetInt32(reader.GetOrdinal("ct_position")) : 0,
            CardPrinterName = !reader.IsDBNull(reader.GetOrdinal("ct_card_printer_name")) ? reader.GetString(reader.GetOrdinal("ct_card_printer_name")) : string.Empty,
            PermissionsMode = !reader.IsDBNull(reader.GetOrdinal("ct_permissions_mode")) ? reader.GetInt32(reader.GetOrdinal("ct_permissions_mode")) : 0,
            DeviceDrawTerminalId = !reader.IsDBNull(reader.GetOrdinal("ct_device_draw_terminal_id")) ? reader.GetInt32(reader.GetOrdinal("ct_device_draw_terminal_id")) : 0
          };
        }

        /// <summary>
        /// Get Terminal_id From Cashier
        /// </summary>
        public static int GetCashierTerminalIdFromCashierName(string TerminalName)
        {
          // Gives 0 when no terminal has that name. ExecuteScalar returns null for an empty
          // result, and Convert.ToInt32(null) is 0, so both the no-row and the NULL-column cases
          // end at 0.
          int _terminalId = 0;
          Object _object;

          // Opens its own read-committed DB_TRX instead of taking a caller's transaction. Unlike
          // the other readers in this file, it lets database exceptions propagate to the caller.
          using (DB_TRX _db_trx = new DB_TRX(DB_TRX.ISOLATIONLEVEL.READ_COMMITTED))
          {
            using (SqlCommand _sql_cmd = new SqlCommand(GetCashierTerminalIdFromCashierNameQuery(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
            {
              _sql_cmd.Parameters.Add("@pCashierTerminalName", SqlDbType.NVarChar).Value = TerminalName;

              _object = _sql_cmd.ExecuteScalar();
              // If several rows share the name, ExecuteScalar uses the first column of the first
              // row returned.
              _terminalId = _object == DBNull.Value ? 0 : Convert.ToInt32(_object);
            }
          }

          return _terminalId;
        }
        /// <summary>
        /// Get Query GetCashierTerminalIdFromCashierName
        /// </summary>
        private static string GetCashierTerminalIdFromCashierNameQuery()
        {
          StringBuilder _sb;

          _sb = new StringBuilder();

          // The result is ct_cashier_id, the cashier terminal's own id, even though the caller
          // names the result a terminal id.
          _sb.AppendLine(" SELECT ct_cashier_id                  ");
          _sb.AppendLine(" FROM cashier_terminals                ");
          _sb.AppendLine(" WHERE 1=1                             ");
          _sb.AppendLine("   AND ct_name = @pCashierTerminalName ");

          return _sb.ToString();
        }

        /// <summary>
        /// Walks the USB enumeration tree under HKLM for a device key containing the formatted
        /// VID/PID pair, then each instance's "Device Parameters" PortName. It returns true only
        /// for a port that SerialPort.GetPortNames lists right now, so a stale registry entry for
        /// an unplugged device is skipped.
        /// </summary>
        private static Boolean SearchVidPid(UInt16 VID, UInt16 PID, out String portName)
        {
          String _pid_vid;
          RegistryKey _portK;

          portName = String.Empty;
          // X4 produces four uppercase hex digits. For example, VID 0x1a2b and PID 0x3 give
          // "VID_1A2B&PID_0003", which is why the key name is upper-cased before the Contains
          // test.
          _pid_vid = String.Format("VID_{0:X4}&PID_{1:X4}", VID, PID);
          RegistryKey rK = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USB");

          // Without read access to the USB key, or if it is absent, the search reports no device.
          if (rK == null) { return false; }

          foreach (String _device_name in rK.GetSubKeyNames())
          {
            // Any registry error on one device key is swallowed, and the loop moves on to the next
            // device name.
            try
            {
              if (!_device_name.ToUpperInvariant().Contains(_pid_vid))
              {
                continue;
              }

              _portK = rK.OpenSubKey(_device_name);
              if (_portK == null)
              {
                continue;
              }

              foreach (String _instance_name in _portK.GetSubKeyNames())
              {
                RegistryKey _sName = _portK.OpenSubKey(_instance_name + "\\Device Parameters");
                if (_sName != null)
                {
                  // portName is overwritten for every instance it reads. On a false return it can
                  // still hold the last PortName seen, so callers should rely on the Boolean only.
                  portName = (String)_sName.GetValue("PortName", String.Empty);

                  if (!String.IsNullOrEmpty(portName) && (new List<string>(SerialPort.GetPortNames()).Contains(portName)))
                  {
                    return true;
                  }
                }
              }
            }
            catch
            {
            }
          }

          return false;
        }

        /// <summary>
        /// Probes USB hardware only when the configured type is one of the two listed at the top.
        /// Any other configured type is returned unchanged with empty portName and Model, so no
        /// registry access happens.
        /// </summary>
        public static PinPadType ConnectedPinPad(out String portName, out string Model, PinPadType configured)
        {
          portName = String.Empty;
          Model = String.Empty;

          if (configured == PinPadType.BANORTE_PCLOUD || configured == PinPadType.BANORTE_P400)
          {
            //Banorte P400
            if (SearchVidPid(0x11CA, 0xAAAA, out portName))
            {
              Model = "BANORTE - Verifone P400";
              return PinPadType.BANORTE_P400;
            }
            //Banorte Vx820
            if (SearchVidPid(0x11CA, 0x0219, out portName))
            {
              Model = "BANORTE - Verifone Vx820";
              return PinPadType.BANORTE_PCLOUD;
            }
            // Neither device was found on a present serial port, so the result is UNKNOWN even
            // though a pin-pad was configured.
            return PinPadType.UNKNOWN;
          }
          else
          { return configured; }
        }

        /// <summary>
        ///  Get Terminals Disconnected in site.
        /// </summary>
        /// <param name="SqlTrx"></param>
        public static DataTable GetTerminalsDisconnected(Int32 BankId, SqlTransaction SqlTrx)
        {
          // The table is created before the try block, so the caller always gets a DataTable back.
          // An error and an empty result both come back as a table with no rows, and only the log
          // tells them apart.
          DataTable _data_table;
          StringBuilder _sb;
          _data_table = new DataTable();

          try
          {
            _sb = new StringBuilder();
            // BankId is an Int32 formatted directly into the EXEC text rather than passed as a
            // parameter.
            _sb.AppendLine(String.Format("EXEC GetMachineStatusSite {0}", BankId));

            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
            {
              using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
              {
                // When the procedure returns no rows, Load is skipped, so the table has no columns
                // as well as no rows.
                if (_reader.HasRows)
                {
                  _data_table.Load(_reader);
                }
              }
            }
          }
          catch (Exception _ex)
          {
            Log.Error("GetTerminalsDisconected Error: " + _ex.Message);
          }

          return _data_table;

        }

        /// <summary>
        /// Works in one batch: it finds the open cashier session on the cashier terminal linked to
        /// the terminal, then updates that session's currency ISO code. Returns true only when
        /// exactly one session row was updated.
        /// </summary>
        public static Boolean UpdateCashierSessionCurrency(Int32 TerminalId, String Currency, SqlTransaction SqlTrx)
        {
          try
          {
            var _sb = new StringBuilder();

            _sb.AppendLine("   DECLARE  @CSSessionId  AS BIGINT               ");
            // If no open session exists, @CSSessionId stays NULL and the UPDATE matches nothing,
            // so the method returns false. If several open sessions match, the variable keeps the
            // last assigned id and only that session is updated.
            _sb.AppendLine("    SELECT  @CSSessionId      = CS.CS_SESSION_ID  ");
            _sb.AppendLine("      FROM  TERMINALS T                           ");
            _sb.AppendLine("INNER JOIN  CASHIER_TERMINALS CT                  ");
            _sb.AppendLine("        ON  T.TE_TERMINAL_ID  = CT.CT_TERMINAL_ID ");
            _sb.AppendLine("INNER JOIN  CASHIER_SESSIONS CS                   ");
            _sb.AppendLine("        ON  CS.CS_CASHIER_ID  = CT.CT_CASHIER_ID  ");
            _sb.AppendLine("     WHERE  TE_TERMINAL_ID    = @pTerminalId      ");
            _sb.AppendLine("       AND  CS.CS_STATUS       = @pStatusOpen      ");
            _sb.AppendLine("    UPDATE  CASHIER_SESSIONS                      ");
            _sb.AppendLine("       SET  CS_CURRENT_ISO_CODE = @Currency       ");
            _sb.AppendLine("     WHERE  CS_SESSION_ID       = @CSSessionId    ");

            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
            {
              _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Money).Value = TerminalId;
              _sql_cmd.Parameters.Add("@Currency", SqlDbType.NVarChar).Value = Currency;
              _sql_cmd.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;

              // The count comes from the UPDATE alone, because the variable assignment in the
              // SELECT does not add to the rows-affected total.
              return (_sql_cmd.ExecuteNonQuery() == 1);
            }
          }
          catch (Exception _ex)
          {
            // Errors are logged and turned into false; the caller's transaction is left for the
            // caller to roll back.
            Log.Exception(_ex);
          }

          return false;
        }


        /// <summary>
        /// This method returns if cashier is operating with local payment system controls (LPS)
        /// <br/> Occurs when main bralavia db connection is lost, and currently connected with LPS.
        /// </summary>
        public static Boolean IsCashierOffline()
        {
          // Short-circuit order matters: the LPS connection test runs only when the main database
          // is down and the LPS is installed, so the normal connected case never opens a test
          // connection.
          return !WGDB.IsMainDatabaseConnected && LocalPaymentSystem.Installed && WGDB.TestConnection(WGDB.DbConnection.ConnectionLPS);
        }

        public static decimal m_nr2_pct_random_value = 0.0M;
        public static readonly int DefaultVenueId = -1;

        /// <summary>
        /// Created once per process during static initialization of Cashier, using the logger
        /// available at that moment.
        /// </summary>
        private static IOperationsController operationsController = InsertOperationFactory.GetOperationsController(Log.GetLogger());
    }
}
