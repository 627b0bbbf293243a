/*
 * Picks random winners among the currently open play sessions. GetInfoPlaySessions runs one SELECT
 * over open sessions joined with their accounts, terminals and banks inside the caller's
 * transaction, and maps each row into an InfoPlaySession, leaving out rows that fail to map.
 * GetWinners then draws up to a given number of those sessions with CERTIFIED_RNG, removing each
 * drawn entry from the input list so that none is picked twice. The query and selection methods
 * catch and log exceptions and report failure by returning false; those with an out list then set
 * it to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WELVOLIA.Common;
using System.Data.SqlClient;
using System.Data;
using Bralavia.Logger;

namespace WELVOLIA.Common.Jackpot
{
    public class PrizeAwards
    {
        /// <summary>
        /// Draws without replacement, so the caller's list is changed: it ends up holding only the
        /// sessions not drawn. For example, 5 sessions with MaxNumWinners 3 give 3 draws and leave
        /// 2 entries in the list.
        /// </summary>
        public static Boolean GetWinners(List<InfoPlaySession> ListInfoPlaySessions, int MaxNumWinners, out List<InfoPlaySession> Winners)
        {
            try
            {
                Winners = new List<InfoPlaySession>();

                // -1 means no limit; it becomes the list size so the Math.Min below keeps every
                // session.
                if (MaxNumWinners == -1)
                {
                    MaxNumWinners = ListInfoPlaySessions.Count;
                }

                int _idx;
                // Caps the draw count at the list size. A negative value other than -1 gives zero
                // draws and an empty but successful result.
                int _num_winners = Math.Min(ListInfoPlaySessions.Count, MaxNumWinners);

                for (int _i = 0; _i < _num_winners; _i++)
                {
                    // The current count is passed as the range, and it drops by one each pass as
                    // drawn entries are removed.
                    _idx = (int)CERTIFIED_RNG.GetRandomNumber(ListInfoPlaySessions.Count);

                    Winners.Add(ListInfoPlaySessions[_idx]);

                    // Removing the drawn entry is what keeps a session from winning twice.
                    ListInfoPlaySessions.RemoveAt(_idx);
                }

                return true;
            }
            catch (Exception _ex)
            {
                Log.Error("PrizeAwards.GetWinners");
                Log.Exception(_ex);
            }

            // Reached only after an exception. Winners drawn before it are discarded, but the
            // entries already removed from the input list stay removed.
            Winners = null;

            return false;
        }
        /// <summary>
        /// Thin wrapper over DB_GetInfoPlaySessions; the out list is null on failure and empty when
        /// no session is open.
        /// </summary>
        protected static Boolean GetInfoPlaySessions(SqlTransaction SqlTrx, out List<InfoPlaySession> InfoCheckCondition)
        {
            try
            {
                if (!DB_GetInfoPlaySessions(out InfoCheckCondition, SqlTrx))
                {
                    return false;
                }

                return true;
            }
            catch (Exception _ex)
            {
                Log.Error("JackpotBusinessLogic.GetInfoPlaySessions");
                Log.Exception(_ex);
            }

            InfoCheckCondition = null;

            return false;
        } // GetInfoPlaySessions
        /// <summary>
        /// Needs an open SqlTrx, since the command runs on its connection. It returns true even
        /// when the mapper skipped rows, so the list can be shorter than the row count.
        /// </summary>
        private static Boolean DB_GetInfoPlaySessions(out List<InfoPlaySession> ListInfoCheckCondition, SqlTransaction SqlTrx)
        {
            InfoPlaySession _InfoCheckCondition;

            try
            {
                using (SqlCommand _sql_cmd = new SqlCommand(DB_GetInfoPlaySessions_Select(), SqlTrx.Connection, SqlTrx))
                {
                    // Only sessions in the Opened status are read.
                    _sql_cmd.Parameters.Add("@pOpenned", SqlDbType.Int).Value = PlaySessionStatus.Opened;

                    using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
                    {
                        ListInfoCheckCondition = new List<InfoPlaySession>();

                        while (_sql_reader.Read())
                        {
                            // A new object is made for each row, so a half-filled one from a
                            // failed mapping is simply not added.
                            _InfoCheckCondition = new InfoPlaySession();

                            // A row that fails to map is logged by the mapper and left out of the
                            // list.
                            if (DB_InfoCheckConditionDataMapper(_InfoCheckCondition, _sql_reader))
                            {
                                ListInfoCheckCondition.Add(_InfoCheckCondition);
                            }
                        } // while
                    } // _reader

                    return true;
                } // _sql_command
            }
            catch (Exception _ex)
            {
                Log.Error("JackpotBusinessLogic.DB_GetInfoPlaySessions");
                Log.Exception(_ex);
            }

            ListInfoCheckCondition = null;

            return false;
        } // DB_GetInfoPlaySessions
        private static String DB_GetInfoPlaySessions_Select()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();
            _sb.AppendLine("     SELECT   PS_TERMINAL_ID																                      ");
            _sb.AppendLine(" 	        , AC_ACCOUNT_ID							  			                              ");
            _sb.AppendLine(" 		    , AC_CREATED								    	                              ");
            _sb.AppendLine(" 		    , AC_HOLDER_BIRTH_DATE								                          ");
            _sb.AppendLine(" 		    , AC_HOLDER_LEVEL									                              ");
            _sb.AppendLine(" 		    , AC_HOLDER_GENDER									                              ");
            _sb.AppendLine(" 		    , AC_HOLDER_NAME									                              ");
            _sb.AppendLine(" 		    , TE_EXTERNAL_ID    								                              ");
            _sb.AppendLine(" 		    , CASE WHEN ISNULL (AC_IN_SESSION_PROMO_NR_TO_GM, 0) > 0 THEN 1 ELSE 0 END AS HAS_PROMO   ");
            // An account counts as anonymous unless both its user type and its holder level are
            // non-zero.
            _sb.AppendLine(" 		    , CASE WHEN AC_USER_TYPE <> 0 AND AC_HOLDER_LEVEL <> 0 THEN 0 ELSE 1 END AS IS_ANONYMOUS  ");
            // Despite the alias, this is the average bet per play. For example, 50 played over 20
            // plays gives 2.5, and zero plays give 0 instead of a divide-by-zero error.
            _sb.AppendLine(" 		    , CASE WHEN PS_PLAYED_COUNT > 0 THEN PS_PLAYED_AMOUNT / PS_PLAYED_COUNT ELSE 0 END MINBET ");
            _sb.AppendLine(" 		    , TE_BANK_ID                                                                              ");
            _sb.AppendLine(" 		    , BK_AREA_ID                                                                              ");
            _sb.AppendLine(" 		    , ISNULL(AC_HOLDER_IS_VIP, 0) AS VIP                                                      ");
            _sb.AppendLine(" 		    , PS_PLAY_SESSION_ID                                                                      ");
            _sb.AppendLine("       FROM   PLAY_SESSIONS 								                                              ");
            // Inner joins leave out sessions that lack a matching account, terminal or bank row.
            _sb.AppendLine(" INNER JOIN   ACCOUNTS ON AC_ACCOUNT_ID = PS_ACCOUNT_ID								              ");
            _sb.AppendLine(" INNER JOIN   TERMINALS ON TE_TERMINAL_ID = PS_TERMINAL_ID							              ");
            _sb.AppendLine(" INNER JOIN   BANKS     ON TE_BANK_ID = BK_BANK_ID        			                              ");
            _sb.AppendLine("      WHERE   PS_STATUS = @pOpenned  					                                              ");

            return _sb.ToString();
        }
        /// <summary>
        /// Fills the passed object from the current row. The casts throw on a null in a
        /// non-nullable column or on a type mismatch; that is caught, logged and turned into false.
        /// A null birth date, gender, name or external id leaves the property at its default.
        /// </summary>
        private static Boolean DB_InfoCheckConditionDataMapper(InfoPlaySession CheckCondition, SqlDataReader SqlReader)
        {
            try
            {
                CheckCondition.HotSeatParticipantId = -1;
                CheckCondition.TerminalId = (int)SqlReader["PS_TERMINAL_ID"];
                CheckCondition.AccountId = (Int64)SqlReader["AC_ACCOUNT_ID"];
                CheckCondition.AccountCreated = (DateTime)SqlReader["AC_CREATED"];
                if (SqlReader["AC_HOLDER_BIRTH_DATE"] != DBNull.Value)
                {
                    CheckCondition.AccountHolderBirth = (DateTime)SqlReader["AC_HOLDER_BIRTH_DATE"];
                    // Age is computed only when a birth date exists.
                    CheckCondition.Age = WELVOLIA.CommonA.Misc.CalculateAge(CheckCondition.AccountHolderBirth);
                }

                CheckCondition.AccountHolderLevel = (int)SqlReader["AC_HOLDER_LEVEL"];

                if (SqlReader["AC_HOLDER_GENDER"] != DBNull.Value)
                {
                    CheckCondition.AccountHolderGender = (int)SqlReader["AC_HOLDER_GENDER"];
                }

                // The CASE columns in the select yield 1 or 0, and they are compared here to get
                // booleans.
                CheckCondition.HasPromotion = (int)SqlReader["HAS_PROMO"] == 1;
                CheckCondition.IsAnonymousAccount = (int)SqlReader["IS_ANONYMOUS"] == 1;
                CheckCondition.MinBet = (decimal)SqlReader["MINBET"];
                CheckCondition.TerminalAreaId = (int)SqlReader["BK_AREA_ID"];
                CheckCondition.TerminalBankId = (int)SqlReader["TE_BANK_ID"];
                // The cast expects a bit column; ISNULL in the select turns a null flag into
                // false.
                CheckCondition.IsVip = (bool)SqlReader["VIP"];

                if (SqlReader["AC_HOLDER_NAME"] != DBNull.Value)
                {
                    CheckCondition.AccountHolder = (String)SqlReader["AC_HOLDER_NAME"];
                }
                if (SqlReader["TE_EXTERNAL_ID"] != DBNull.Value)
                {
                    CheckCondition.TerminalName = (String)SqlReader["TE_EXTERNAL_ID"];

                }

                CheckCondition.PlaySessionId = (Int64)SqlReader["PS_PLAY_SESSION_ID"];
                return true;
            }
            catch (Exception _ex)
            {
                Log.Error("Error on DB_InfoCheckConditionDataMapper.HotSeats:" + _ex.Message);
                Log.Exception(_ex);

            }
            // Clears only the local parameter; the caller's object is unaffected and is dropped
            // because of the false result.
            CheckCondition = null;

            return false;
        } // DB_InfoCheckConditionDataMapper
        /// <summary>
        /// Chooses which customers an award covers, by their VIP flag.
        /// </summary>
        public enum AwardCustomerVipType
        {
            All = 0,
            Vip = 1,
            NoVip = 2
        }
    }
}
