/*
 * Selects which play sessions may take part in a hot seat, and supplies the database queries
 * behind that choice. GetValidPlaySessions loads the candidate sessions and passes the list
 * through the HotSeatConfiguration checks in a fixed order, each of which may replace it with a
 * narrower list. The terminal, flag and launch-parameter checks call back into the filter and
 * query methods here. Those methods read TERMINAL_GROUPS, ACCOUNT_FLAGS with HOT_SEATS_FLAGS, and
 * PLAY_SESSIONS through the caller's SqlTransaction, turn the rows into id lists, and keep
 * sessions whose terminal or account is listed, or, for excluded terminals, is not.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using WELVOLIA.Common.Jackpot;
using Bralavia.Constants;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Operations.Application.Models;

namespace WELVOLIA.Common.HotSeats
{
    public class HotSeatBusinessLogic : PrizeAwards
    {
        /// <summary>
        /// The checks run in a fixed order and each narrows the list through ref. The first check
        /// that returns false stops the chain, and the list stays as that check left it. Only
        /// CheckGender returns false for an emptied list, so a true result may still carry an empty
        /// list. No Commit is called on this DB_TRX.
        /// </summary>
        public static bool GetValidPlaySessions(HotSeat HotSeat, out List<InfoPlaySession> ListInfoPlaySessions)
        {
            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    // A failed load clears the out list, so no partial result is handed back from
                    // this step.
                    if (!GetInfoPlaySessions(_db_trx.SqlTransaction,out ListInfoPlaySessions))
                    {
                        ListInfoPlaySessions = null;
                        return false;
                    }

                    if (!HotSeatConfiguration.CheckLevels(HotSeat, ref ListInfoPlaySessions))
                    {
                        return false;
                    }

                    if (!HotSeatConfiguration.CheckTerminals(HotSeat, ref ListInfoPlaySessions, _db_trx.SqlTransaction))
                    {
                        return false;
                    }

                    if (!HotSeatConfiguration.CheckGender(HotSeat, ref ListInfoPlaySessions))
                    {
                        return false;
                    }

                    if (!HotSeatConfiguration.CheckBirthDay(HotSeat, ref ListInfoPlaySessions))
                    {
                        return false;
                    }

                    if (!HotSeatConfiguration.CheckAge(HotSeat, ref ListInfoPlaySessions))
                    {
                        return false;
                    }

                    if (!HotSeatConfiguration.CheckVip(HotSeat, ref ListInfoPlaySessions))
                    {
                        return false;
                    }

                    if (!HotSeatConfiguration.CheckFlags(HotSeat, ref ListInfoPlaySessions, _db_trx.SqlTransaction))
                    {
                        return false;
                    }

                    // The earn-requirement check runs only when EarnRequirementEnabled is set.
                    // Because it runs last, its accounts are matched against what survived every
                    // earlier filter.
                    if (HotSeat.EarnRequirementEnabled && !HotSeatConfiguration.CheckLaunchParameters(HotSeat, ref ListInfoPlaySessions, _db_trx.SqlTransaction))
                    {
                        return false;
                    }

                }
                return true;
            }
            catch (Exception _ex)
            {
                Log.Error("JackpotBusinessLogic.ActivePlaySession.HotSeat" + _ex.Message);
                Log.Exception(_ex);
                // Any exception ends with false and a null list, so callers must test the return
                // value before using the list.
                ListInfoPlaySessions = null;
                return false;
            }
        }

        /// <summary>
        /// A list type of All keeps every session without reading terminals. Otherwise the ids come
        /// from the cached HotSeat.TerminalList table or, when that is null, from parsing
        /// Terminals.ToXml() through GroupsService, and a failed parse returns false. Listed keeps
        /// sessions on those terminals, and any other type drops them. For example, with ids {5,
        /// 8}, Listed keeps sessions on terminals 5 and 8, while the other type keeps a session on
        /// terminal 9.
        /// </summary>
        public static bool FilterPlaySessionsByTerminalsAwardHotSeat(HotSeat HotSeat, ref List<InfoPlaySession> ListPlaySessionsForCheck, SqlTransaction SqlTrx)
        {
            if(HotSeat.Terminals.ListType == TerminalList.TerminalListType.All)
            {
                return true;
            }

            try
            {
                DataTableTerminalsGroups _dt;

                if (HotSeat.TerminalList != null)
                {
                    _dt = (DataTableTerminalsGroups)HotSeat.TerminalList;
                }
                else if (!GroupsService.GetTerminalListFromXml(HotSeat.Terminals.ToXml(), out _dt, EXPLOIT_ELEMENT_TYPE.Hot_seat))
                {
                    return false;
                }

                List<long> _terminals_id = new List<long>();

                // An empty terminal table leaves the sessions unchanged whatever the list type.
                if (_dt.Rows.Count == 0)
                {
                    return true;
                }

                foreach (DataRow _dr in _dt.Rows)
                {
                    // The ID column is unboxed straight to long, so a value of another type throws
                    // and the method returns false.
                    _terminals_id.Add((long)_dr["ID"]);
                }

                if (HotSeat.Terminals.ListType == TerminalList.TerminalListType.Listed)
                {
                    ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(delegate (InfoPlaySession _condition) { return _terminals_id.Contains(_condition.TerminalId); });
                }
                else
                {
                    ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(delegate (InfoPlaySession _condition) { return !_terminals_id.Contains(_condition.TerminalId); });
                }

                return true;
            }

            catch (Exception _ex)
            {
                Log.Error("HotSeatBusinessLogic.FilterPlaySessionsByTerminalsAwardHotSeat");
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Keeps only sessions whose account GetAccountsByFlags returns for this hot seat. If no
        /// account qualifies, every session is removed and true is still returned.
        /// </summary>
        public static bool FilterPlaySessionsByFlags(long HotSeatId, ref List<InfoPlaySession> ListPlaySessionsForCheck, SqlTransaction SqlTrx)
        {
            List<Int64> _account_id;

            try
            {
                _account_id = new List<Int64>();
                DataTable _AccountList;

                if (!GetAccountsByFlags(HotSeatId, out _AccountList, SqlTrx))
                {
                    return false;
                }

                foreach (DataRow _dr in _AccountList.Rows)
                {
                    _account_id.Add((long)_dr["AF_ACCOUNT_ID"]);
                }

                ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(delegate (InfoPlaySession _condition) { return _account_id.Contains(_condition.AccountId); });

                return true;
            }

            catch (Exception _ex)
            {
                Log.Error("HotSeatBusinessLogic.FilterPlaySessionsByFlags");
                Log.Exception(_ex);
            }
            return false;
        }

        /// <summary>
        /// TerminalId chooses the filter. Above -1 it matches that terminal. Exactly -1 it matches
        /// the element id passed as HotSeatId instead. Below -1 neither condition is added, so
        /// every row of the element type is read. For example, TerminalId 12 lists each group
        /// element terminal 12 belongs to, while -1 with HotSeatId 4 lists each terminal under
        /// element 4.
        /// </summary>
        public static bool GetTerminalsByElementType(long TerminalId, long HotSeatId, EXPLOIT_ELEMENT_TYPE ExploitElementType, out DataTable DtContributions, SqlTransaction SqlTrx)
        {
            DtContributions = new DataTable();

            try
            {
                StringBuilder _sb = new StringBuilder();

                _sb.AppendLine(" SELECT   TG_TERMINAL_ID              ");
                _sb.AppendLine("        , TG_ELEMENT_ID               ");
                _sb.AppendLine("        , TG_ELEMENT_TYPE             ");
                _sb.AppendLine("   FROM   TERMINAL_GROUPS             ");
                // WHERE 1=1 lets each optional condition start with AND.
                _sb.AppendLine("  WHERE   1=1                         ");
                if (TerminalId > -1)
                {
                    _sb.AppendLine("  AND   TG_TERMINAL_ID = @pTerminalId ");
                }
                _sb.AppendLine("    AND   TG_ELEMENT_TYPE = @pType      ");
                if (TerminalId == -1)
                {
                    _sb.AppendLine("    AND   TG_ELEMENT_ID = @pJackpotId ");
                }

                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    if (TerminalId > -1)
                    {
                        _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
                    }
                    _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = ExploitElementType;
                    if (TerminalId == -1)
                    {
                        _sql_cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = HotSeatId;
                    }

                    using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
                    {
                        _da.Fill(DtContributions);
                    }
                }

                return true;
            }

            catch (Exception _ex)
            {
                Log.Error(_ex.Message);
            }

            return false;
        }

        /// <summary>
        /// The first statement counts, per account and flag, the ACCOUNT_FLAGS rows whose flag is
        /// linked to this hot seat and stores them in #MATCHFLAGS. The second keeps pairs whose
        /// count reaches HSF_FLAG_COUNT. An account is returned once for each flag it satisfies, so
        /// one satisfied flag is enough for it to appear. Example: a hot seat needs flag 7 twice,
        /// and an account with three flag-7 rows gets FLAG_COUNT 3, which is at least 2, so the
        /// account is returned.
        /// </summary>
        public static bool GetAccountsByFlags(long HotSeatId, out DataTable AccountList, SqlTransaction SqlTrx)
        {
            AccountList = new DataTable();

            try
            {
                StringBuilder _sb = new StringBuilder();

                _sb.AppendLine("SELECT       AF_ACCOUNT_ID                 ");
                _sb.AppendLine("            ,AF_FLAG_ID                    ");
                _sb.AppendLine("            ,COUNT(1) AS FLAG_COUNT        ");
                _sb.AppendLine("      INTO  #MATCHFLAGS                    ");
                _sb.AppendLine("      FROM  ACCOUNT_FLAGS                  ");
                _sb.AppendLine("INNER JOIN  HOT_SEATS_FLAGS                ");
                _sb.AppendLine("        ON  AF_FLAG_ID = HSF_FLAG_ID       ");
                _sb.AppendLine("WHERE       HSF_HOT_SEAT_ID = @pHotSeatID      ");
                _sb.AppendLine("GROUP BY    AF_ACCOUNT_ID                  ");
                _sb.AppendLine("            , AF_FLAG_ID                   ");
                _sb.AppendLine("                                           ");
                _sb.AppendLine("SELECT      AF_ACCOUNT_ID from #MATCHFLAGS ");
                _sb.AppendLine("INNER JOIN  HOT_SEATS_FLAGS                ");
                _sb.AppendLine("        ON  AF_FLAG_ID = HSF_FLAG_ID  AND  ");
                _sb.AppendLine("            HSF_HOT_SEAT_ID = @pHotSeatID      ");
                _sb.AppendLine("WHERE       FLAG_COUNT >= HSF_FLAG_COUNT   ");
                _sb.AppendLine("                                           ");
                // Dropping the temporary table in the same batch lets the command run again on the
                // same connection without a name clash.
                _sb.AppendLine("DROP TABLE  #MATCHFLAGS                    ");

                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_cmd.Parameters.Add("@pHotSeatID", SqlDbType.BigInt).Value = HotSeatId;

                    using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
                    {
                        _da.Fill(AccountList);
                    }
                }

                return true;
            }

            catch (Exception _ex)
            {
                Log.Error(_ex.Message);
            }

            return false;
        }

        private static String GetPlaySessionsWithLaunchParameters_SELECT(HotSeat HotSeat)
        {

            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine("DECLARE @pDateRangeStart   AS DATETIME = NULL                               ");
            _sb.AppendLine("DECLARE @pDateRangeEnd     AS DATETIME = NULL                               ");
            // The window uses GETDATE, so it follows the database server's clock.
            _sb.AppendLine("SET @pDateRangeStart = DATEADD(second, -@pTimeRangeSeconds, GETDATE())      ");
            _sb.AppendLine("SET @pDateRangeEnd = GETDATE()                                              ");
            _sb.AppendLine("    SELECT  PS.PS_ACCOUNT_ID                                                ");
            _sb.AppendLine("      FROM  PLAY_SESSIONS PS                                                ");
            // Joining on opened sessions limits the result to accounts that have at least one
            // session in the opened status.
            _sb.AppendLine("INNER JOIN  (SELECT  PS_ACCOUNT_ID                                          ");
            _sb.AppendLine("               FROM  PLAY_SESSIONS                                          ");
            _sb.AppendLine("              WHERE  PS_STATUS = @pOpened) PS_OPENED                        ");
            _sb.AppendLine("        ON  PS.PS_ACCOUNT_ID = PS_OPENED.PS_ACCOUNT_ID                      ");
            _sb.AppendLine("     WHERE  PS_FINISHED >= @pDateRangeStart                                 ");
            _sb.AppendLine("       AND  PS_FINISHED <= @pDateRangeEnd                                   ");
            _sb.AppendLine("  GROUP BY  PS.PS_ACCOUNT_ID                                                ");

            switch (HotSeat.EarnRequirementMinimumType)
            {
                case (int)EarnedRequiredType.PlayedAmount:
                    // ISNULL makes an all-NULL sum compare as 0.
                    _sb.AppendLine(" HAVING ISNULL(SUM(PS.PS_TOTAL_PLAYED), 0) >= @pMinimumValue");
                    break;
                case (int)EarnedRequiredType.RedeemableCashinAmount:
                    _sb.AppendLine(" HAVING ISNULL(SUM(PS.PS_REDEEMABLE_PLAYED), 0) >= @pMinimumValue");
                    break;
                case (int)EarnedRequiredType.EarnedPoints:
                    _sb.AppendLine(" HAVING ISNULL(SUM(PS.PS_AWARDED_POINTS), 0) >= @pMinimumValue");
                    break;
                default:
                    Log.Error(string.Format("MinimunEarnedRequiredType not found: {0}", HotSeat.EarnRequirementMinimumType.ToString()));
                    break;

            }

            return _sb.ToString();
        }

        /// <summary>
        /// Runs the earn-requirement query in the caller's transaction and returns one
        /// PS_ACCOUNT_ID row per qualifying account. Exceptions are logged and give false.
        /// </summary>
        public static bool GetPlaySessionsWithLaunchParameters(HotSeat HotSeat, out DataTable PlaySessionsDt, SqlTransaction SqlTrx)
        {
            PlaySessionsDt = new DataTable();

            try
            {
                using (SqlCommand _sql_cmd = new SqlCommand(GetPlaySessionsWithLaunchParameters_SELECT(HotSeat), SqlTrx.Connection, SqlTrx))
                {
                    _sql_cmd.Parameters.Add("@pOpened", SqlDbType.Int).Value = PlaySessionStatus.Opened;
                    _sql_cmd.Parameters.Add("@pTimeRangeSeconds", SqlDbType.Int).Value = HotSeat.GetScheduleEarnedBeforeInSeconds;
                    _sql_cmd.Parameters.Add("@pMinimumValue", SqlDbType.Int).Value = HotSeat.EarnRequirementMinimumValue;

                    using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
                    {
                        _da.Fill(PlaySessionsDt);
                    }

                    return true;
                }
            }

            catch (Exception _ex)
            {
                Log.Error("HotSeatBusinessLogic.GetPlaySessionsWithLaunchParameters");
                Log.Exception(_ex);
            }

            return false;
        }

    }
}
