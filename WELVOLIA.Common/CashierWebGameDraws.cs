/*
 * Picks or creates the game terminal that a cashier station uses for draws, working inside a
 * caller-supplied SQL transaction. In tablet mode, a pipe-separated settings string maps keys to
 * terminal ids, and the matching ids are filtered against active terminals in the database, then
 * one is chosen at random. In cashier mode, the station's cashier id is resolved from the machine
 * name and its linked draw terminal is read from CASHIER_TERMINALS. If that link is null, a new
 * terminal row is inserted and linked back to the cashier. Each database method logs exceptions
 * and reports failure as false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Constants.Legacy;
using Bralavia.CashierTerminal.Application.Controllers.Interfaces;
using Bralavia.CashierTerminal.Application.Controllers;

namespace WELVOLIA.Common
{
    public class CashierWebGameDraws
    {
        /// <summary>
        /// Reads the mode as an integer general parameter and casts it to the enum, so an unset
        /// parameter gives the enum member with value 0.
        /// </summary>
        public static Bralavia.Constants.Legacy.CashierWebGameDraws.CashierWebGameDrawMode DrawGameTerminalMode()
        {
            return (Bralavia.Constants.Legacy.CashierWebGameDraws.CashierWebGameDrawMode)GeneralParam.GetInt32("CashDesk.Draw", "Tablet.GameTerminalMode", 0);
        }
            
        public static String DrawGameTerminalProvider()
        {
            // Defaults to "CASINO" when the parameter is unset; the value becomes TE_PROVIDER_ID
            // for terminals created by InsertUpdateTerminalWebGameCashier.
            return GeneralParam.GetString("CashDesk.Draw", "Tablet.GameTerminalProvider", "CASINO");
        }

        /// <summary>
        /// The TerminalType argument is not read; only WebGameTablet selects candidates. The out
        /// values start at -1 and "" so every early exit leaves them in a recognisable not-found
        /// state.
        /// </summary>
        public static bool GetCashDeskDrawTerminalDataGameTerminalSettingMode(TerminalTypes TerminalType, out Int32 TerminalId, out String TerminalName, String WebGameTablet, SqlTransaction Trx)
        {
            TerminalId = -1;
            TerminalName = "";
            String DrawGameTerminal_Settings = CashDeskDraw.DrawGameTerminalSettings();
            Dictionary<string, IList<int>> lstMacAddress = new Dictionary<string, IList<int>>();

            // Spit the possible mac addresses and terminalIds
            foreach(var item in DrawGameTerminal_Settings.Split('|'))
            {
                // Each entry must have exactly two ';'-separated fields; any other shape is
                // skipped silently.
                String[] arrayTerminalData = item.Split(';');

                if (arrayTerminalData != null && arrayTerminalData.Length == 2)
                {
                    Int32 terminalId = 0;
                    // A non-numeric id makes TryParse leave 0, so the entry is dropped by the
                    // positive check below. Example: "A;12|A;15|B;x" yields A -> [12, 15], and B
                    // gets no entry at all.
                    Int32.TryParse(arrayTerminalData[1], out terminalId);
                    String macAddress = arrayTerminalData[0];



                    if (terminalId > 0)
                    {
                        // Repeated keys accumulate ids into one list. Since a list is only created
                        // when an id is added, every stored key has at least one id.
                        if (!lstMacAddress.ContainsKey(macAddress))
                            lstMacAddress.Add(macAddress, new List<Int32>());

                        lstMacAddress[macAddress].Add(terminalId);
                    }
                }
            }

            if (lstMacAddress.ContainsKey(WebGameTablet) == true)
            {
                Int32[] arrayTerminalIds = new Int32[lstMacAddress[WebGameTablet].Count];

                IList<int> lista = lstMacAddress[WebGameTablet];

                lista.CopyTo(arrayTerminalIds, 0);

                Dictionary<int, string> TerminalDataList;

                // The boolean result is ignored; on failure the dictionary is still the empty one
                // created at the start, so the Count check below treats it as no candidates.
                GetAvalaibleMachineTerminalData(out TerminalDataList, arrayTerminalIds, Trx);

                if (TerminalDataList.Count > 0)
                {

                    Random rand = new Random();
                    // Next(0, Count) returns 0..Count-1. The loop walks the dictionary to that
                    // position; with 3 rows and randomIndex 2, the third pair is taken.
                    int randomIndex = rand.Next(0, TerminalDataList.Count);
                    int index = 0;
                    foreach (KeyValuePair<int, string> pair in TerminalDataList)
                    {
                        if (index == randomIndex)
                        {
                            TerminalId = pair.Key;
                            TerminalName = pair.Value;
                            break;
                        }

                        index++;
                    }
                }
            }

            // Success needs both a real id and a non-empty name, so a key with no active matching
            // terminal returns false with -1 and "".
            return TerminalId != -1 && !string.IsNullOrEmpty(TerminalName);
        }

        /// <summary>
        /// Returns the subset of candidate ids that are active terminals of the allowed types,
        /// mapped to their names. Returns true even when no row matches.
        /// </summary>
        public static bool GetAvalaibleMachineTerminalData(out Dictionary<int, string> TerminalIdsList, int[] TerminalIdsCandidates, SqlTransaction Trx)
        {
            // Created before the try so the out dictionary is never null, even when the query
            // fails.
            TerminalIdsList = new Dictionary<int, string>();
            var Ids = Array.ConvertAll(TerminalIdsCandidates, element => element.ToString());

            try
            {
                StringBuilder _sql_str = new StringBuilder();
                _sql_str.AppendLine("    SELECT TE_TERMINAL_ID,                                                                     ");
                _sql_str.AppendLine("          TE_NAME                                                                              ");
                _sql_str.AppendLine("    FROM    TERMINALS                                                                          ");
                _sql_str.AppendLine("    WHERE TE_ACTIVE = 1                                                                        ");

                _sql_str.AppendLine("        AND TE_STATUS = @pStatus                                                               ");
                _sql_str.AppendLine("        AND TE_TERMINAL_TYPE IN(@pTerminalTypeWin, @pTerminalTypeT3GS, @pTerminalTypeSAS_HOST) ");

                // Candidate ids are written into the IN list as integer text rather than as
                // parameters. Repeating an id in the list does not repeat rows in the result.
                _sql_str.AppendFormat("        AND TE_TERMINAL_ID IN ({0})                                                          ", string.Join(",", Ids));

                using (SqlCommand _cmd = new SqlCommand(_sql_str.ToString(), Trx.Connection, Trx))
                {
                    // Status and the three accepted terminal types are bound from enums, so only
                    // active WIN, T3GS or SAS_HOST terminals qualify.
                    _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = TITA_TERMINAL_STATUS.ACTIVE;
                    _cmd.Parameters.Add("@pTerminalTypeWin", SqlDbType.Int).Value = TerminalTypes.WIN;
                    _cmd.Parameters.Add("@pTerminalTypeT3GS", SqlDbType.Int).Value = TerminalTypes.T3GS;
                    _cmd.Parameters.Add("@pTerminalTypeSAS_HOST", SqlDbType.Int).Value = TerminalTypes.SAS_HOST;

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        while (_reader.Read())
                        {
                            TerminalIdsList.Add(_reader.GetInt32(0), _reader.GetString(1));
                        }
                    }
                }

                return true;
            }

            catch (Exception _ex)
            {
                // After a failure the dictionary may already hold rows read before the exception,
                // and false is returned.
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Returns the draw terminal linked to this machine's cashier, creating and linking one
        /// when the link column is null.
        /// </summary>
        public static bool GetCashDeskDrawTerminalDataCashierWebGameMode(out Int32 TerminalId, out String TerminalName, SqlTransaction Trx)
        {
            TerminalId = -1;
            TerminalName = "";

            try
            {
                // The cashier id is resolved from Environment.MachineName inside the try, so a
                // failure here is logged and reported as false.
                Int32 cashierId = ((ICashierController)new CashierController(Log.GetLogger())).CashierBusinessLogic.ReadTerminalId(Environment.MachineName, GU_USER_TYPE.NOT_ASSIGNED, null, Trx).TerminalIdResponse;

                StringBuilder _sql_str = new StringBuilder();
                _sql_str.AppendLine(" SELECT   TOP 1                                         ");
                _sql_str.AppendLine("          CT_DEVICE_DRAW_TERMINAL_ID,                   ");
                _sql_str.AppendLine("          TE_BASE_NAME                                  ");
                _sql_str.AppendLine(" FROM   CASHIER_TERMINALS                               ");
                _sql_str.AppendLine("      LEFT JOIN   TERMINALS                             ");
                _sql_str.AppendLine("      ON TE_TERMINAL_ID =  CT_DEVICE_DRAW_TERMINAL_ID   ");
                _sql_str.AppendLine(" WHERE   CT_CASHIER_ID = @pCashierId                    ");

                using (SqlCommand _cmd = new SqlCommand(_sql_str.ToString(), Trx.Connection, Trx))
                {
                    _cmd.Parameters.Add("@pCashierId", SqlDbType.Int).Value = cashierId;

                    bool isTerminalIdNull;

                    using(SqlDataReader reader = _cmd.ExecuteReader())
                    {
                        // No CASHIER_TERMINALS row for the cashier means nothing can be linked, so
                        // the outs stay -1 and "".
                        if (!reader.Read())
                            return false;

                        // The null check is stored because the reader must be closed before
                        // InsertUpdateTerminalWebGameCashier runs further commands on the same
                        // connection.
                        isTerminalIdNull = reader.IsDBNull(0);

                        if (!reader.IsDBNull(0))
                        {
                            TerminalId = reader.GetInt32(0);
                            TerminalName = reader.GetString(1);
                        }
                    }

                    // A null CT_DEVICE_DRAW_TERMINAL_ID triggers creation; its result, including
                    // the new id and name, becomes this method's result.
                    if(isTerminalIdNull)
                        return InsertUpdateTerminalWebGameCashier(cashierId, out TerminalName, out TerminalId, Trx);

                    return true;
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
            return false;
        }

        /// <summary>
        /// Inserts a new CASHDESK_DRAW terminal and links it to the cashier. It returns true only
        /// when both the insert and the link update succeed.
        /// </summary>
        public static bool InsertUpdateTerminalWebGameCashier(Int32 CashierId, out String TerminalName, out Int32 TerminalId, SqlTransaction Trx)
        {
            TerminalId = -1;
            // The name is "Tablet " plus the machine name and is used as both base name and
            // external id. It stays set on the out parameter even when the method fails.
            TerminalName = String.Format("Tablet {0}", Environment.MachineName);
            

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


                // SCOPE_IDENTITY captures the id generated by the insert in this batch, so the
                // following UPDATE touches only the new row.
                _sb.AppendLine("  SET @pTerminalId = SCOPE_IDENTITY() ");
                _sb.AppendLine(" ");

                _sb.AppendLine("UPDATE   TERMINALS ");
                // The row's master id is set to its own id; the insert first stores 0 because the
                // id is not known until after the insert.
                _sb.AppendLine("   SET   TE_MASTER_ID = TE_TERMINAL_ID ");
                _sb.AppendLine(" WHERE   TE_TERMINAL_ID = @pTerminalId ");

                
                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    _cmd.Connection = Trx.Connection;
                    _cmd.Transaction = Trx;

                    _cmd.Parameters.Add("@pType", SqlDbType.Int, 4, "TE_TYPE").Value = WCP_TerminalType.GamingTerminal;
                    _cmd.Parameters.Add("@pBaseName", SqlDbType.NVarChar, 40, "TE_BASE_NAME").Value = TerminalName;
                    _cmd.Parameters.Add("@pExternalId", SqlDbType.NVarChar, 40, "TE_EXTERNAL_ID").Value = TerminalName;
                    _cmd.Parameters.Add("@pBlocked", SqlDbType.Bit, 1, "TE_BLOCKED").Value = 0;
                    _cmd.Parameters.Add("@pActive", SqlDbType.Bit, 1, "TE_ACTIVE").Value = 1;
                    _cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar, 3, "TE_ISO_CODE").Value = CurrencyExchange.GetNationalCurrency();
                    _cmd.Parameters.Add("@pServerId", SqlDbType.Int, 4, "TE_SERVER_ID").Value = DBNull.Value;
                    _cmd.Parameters.Add("@pProviderId", SqlDbType.NVarChar, 50, "TE_PROVIDER_ID").Value = DrawGameTerminalProvider();
                    _cmd.Parameters.Add("@pTerminalType", SqlDbType.SmallInt, 4, "TE_TERMINAL_TYPE").Value = TerminalTypes.CASHDESK_DRAW;
                    _cmd.Parameters.Add("@pMasterId", SqlDbType.Int, 4, "TE_MASTER_ID").Value = 0;
                    _cmd.Parameters.Add("@pChangeId", SqlDbType.Int, 4, "TE_CHANGE_ID").Value = 0;
                    _cmd.Parameters.Add("@pDateTimeNow", SqlDbType.DateTime).Value = WGDB.Now;
                    SqlParameter ParameterTerminalId = new SqlParameter();
                    ParameterTerminalId = _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int);
                    // The output parameter carries the new identity value back from the batch once
                    // ExecuteNonQuery completes.
                    ParameterTerminalId.Direction = ParameterDirection.Output;

                    // ExecuteNonQuery reports affected rows; zero leaves TerminalId at -1, so no
                    // link update is attempted and false is returned.
                    bool created = (_cmd.ExecuteNonQuery() > 0);

                    if (created)
                        TerminalId = (int)ParameterTerminalId.Value;
                }

                // Chains the link step in the same transaction, so the caller decides whether the
                // new terminal row is committed along with the link.
                if(TerminalId > -1)
                    return UpdateCashierWebGameTerminal(CashierId, TerminalId, Trx);
            }

            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Points the cashier's CT_DEVICE_DRAW_TERMINAL_ID at the given terminal. It returns true
        /// only if at least one CASHIER_TERMINALS row has that cashier id.
        /// </summary>
        public static bool UpdateCashierWebGameTerminal(Int32 CashierId, Int32 TerminalId, SqlTransaction Trx)
        {
            try
            {
                StringBuilder _sb = new StringBuilder();
                _sb.AppendLine("UPDATE CASHIER_TERMINALS                                   ");
                _sb.AppendLine("  SET CT_DEVICE_DRAW_TERMINAL_ID = @pDeviceDrawTerminalId  ");
                _sb.AppendLine("WHERE CT_CASHIER_ID = @pCashierID                          ");

                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    _cmd.Parameters.Add("@pDeviceDrawTerminalId", SqlDbType.NVarChar).Value = TerminalId;
                    _cmd.Parameters.Add("@pCashierID", SqlDbType.Int).Value = CashierId;

                    if (_cmd.ExecuteNonQuery() > 0)
                        return true;

                }
            }

            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            // Reached when no row matched or after a logged exception; both cases report false.
            return false;
        }
    }
}
