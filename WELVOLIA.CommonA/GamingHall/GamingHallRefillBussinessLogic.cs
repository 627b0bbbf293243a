/*
 * Prepares and runs hopper refills for gaming-hall terminals within a cashier session. Terminals
 * are added to a list the caller holds, either one at a time or as a batch fetched through
 * GamingHallCollections, and each terminal id appears at most once in that list. CheckBeforeRefill
 * then validates the list and compares its total against the cashier session balance,
 * RefillHoppers passes it to TerminalCashierCollection, and TranslateRefillResult turns the
 * outcome code into a resource string. GetRefills lists past movements of one type for a session
 * and venue. Most methods log exceptions and return false, while business outcomes travel
 * separately in a RefillResult out parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using WELVOLIA.Common;
using WELVOLIA.Common.GamingHall;
using Bralavia.Enums;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.CommonA.GamingHall
{
    public class GamingHallRefillBussinessLogic
    {
        /// <summary>
        /// Add a terminal refill to the terminals list
        /// </summary>
        public static bool AddTerminalToList(TerminalCollectRefill TerminalRefill,
                                             Int64 CashierSessionId,
                                             ref List<TerminalCollectRefill> TerminalsList,
                                             out List<TerminalCollectRefill> Items)
        {
            // Items receives the refill only when it is non-null, has a positive TerminalId and
            // that id is not yet in TerminalsList. Otherwise nothing is added and the method still
            // returns true.
            Items = new List<TerminalCollectRefill>();

            try
            {
                if (TerminalRefill != null
                    && TerminalRefill.TerminalId > 0
                    && TerminalsList.Find(x => x.TerminalId == TerminalRefill.TerminalId) == null)
                {
                    TerminalsList.Add(TerminalRefill);
                    Items.Add(TerminalRefill);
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
        /// Add a range of terminal refills to the terminals list
        /// </summary>
        public static bool AddTerminalRangeToList(String Provider,
                                                  ref List<GamingHallTerminalRefill> TerminalsList,
                                                  Int64 CashierSessionId,
                                                  Int32 userId,
                                                  string venueExternalId,
                                                  out List<GamingHallTerminalRefill> Items)
        {
            // Items is replaced by the collection data fetched inside its own DB_TRX for the given
            // provider, session, user and venue.
            Items = new List<GamingHallTerminalRefill>();
    
            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    var terminalCollectionDataLogic = new GamingHallCollections();
                    Items = terminalCollectionDataLogic.GetTerminalRangeCollectionData(Provider, CashierSessionId, userId, venueExternalId, _db_trx);
                }

                // Merges the fetched items into TerminalsList, skipping ids already present, and
                // then trims Items down to the newly added entries. Example: the list holds
                // terminal 5 and the fetch returns 5 and 8, so the list gains 8 and Items ends as
                // [8].
                if (Items.Count > 0)
                {
                    List<int> itemsToRemove = new List<int>();
                    foreach (var item in Items )
                    {
                        if (TerminalsList.Find(t => t.TerminalId == item.TerminalId) == null)
                        {
                            TerminalsList.Add(item);
                        }
                        else
                        {
                            itemsToRemove.Add(item.TerminalId);
                        }
                    }
                    Items = Items.FindAll(t => !itemsToRemove.Contains(t.TerminalId));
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
        /// Get All Refills to de selected Cashier.
        /// </summary>
        public Boolean GetRefills(CASHIER_MOVEMENT CashierMovement, Int64 CashierSessionId, OperationCode OperationCode, string VenueId, out DataTable LastRefill)
        {
            // Wraps the transactional overload in its own DB_TRX. If the query fails, LastRefill
            // comes back empty and the method returns false.
            LastRefill = new DataTable();

            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    if (!this.GetRefills(CashierMovement, CashierSessionId, OperationCode, VenueId, _db_trx.SqlTransaction, out LastRefill))
                    {
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {

                Log.Exception(ex);
            }

            return false;
        }

        /// <summary>
        /// Returns movements of type CashierMovement whose account operation has code
        /// OperationCode, belongs to CashierSessionId, and occurred at the venue whose external id
        /// is VenueId, newest first. The TERMINAL_ID and PROVIDER columns are present but always
        /// contain empty strings.
        /// </summary>
        public Boolean GetRefills(CASHIER_MOVEMENT CashierMovement, Int64 CashierSessionId, OperationCode OperationCode, string VenueId, SqlTransaction Trx, out DataTable LastRefill)
        {
            LastRefill = new DataTable();
            try
            {
                StringBuilder _sb;

                _sb = new StringBuilder();

                _sb.AppendLine("     SELECT   '' AS TERMINAL_ID                             ");
                _sb.AppendLine("            , M.CM_DATE                                     ");
                _sb.AppendLine("            , U.GU_USERNAME                                 ");
                _sb.AppendLine("            , '' AS PROVIDER                                ");
                _sb.AppendLine("            , M.CM_CASHIER_NAME                             ");
                _sb.AppendLine("            , M.CM_ADD_AMOUNT                               ");
                _sb.AppendLine("       FROM   CASHIER_MOVEMENTS M                           ");
                _sb.AppendLine(" INNER JOIN   ACCOUNT_OPERATIONS AO                         ");
                _sb.AppendLine("         ON   AO.AO_OPERATION_ID = M.CM_RELATED_ID          ");
                _sb.AppendLine(" INNER JOIN   GUI_USERS U                                   ");
                _sb.AppendLine("         ON   U.GU_USER_ID = M.CM_USER_ID                   ");
                _sb.AppendLine(" INNER JOIN   VENUES V                                      ");
                _sb.AppendLine("         ON   V.VE_VENUE_ID = M.CM_VENUE_ID                 ");
                _sb.AppendLine("      WHERE   CM_TYPE = @pType                              ");
                _sb.AppendLine("        AND   AO.AO_CODE = @pAoCode                         ");
                _sb.AppendLine("        AND   AO.AO_CASHIER_SESSION_ID = @pCashierSessionId ");
                _sb.AppendLine("        AND   V.VE_EXTERNAL_VENUE_ID = @pVenueId            ");
                _sb.AppendLine("      ORDER   BY  M.CM_DATE DESC                            ");

                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    // SqlClient binds parameters by name, so the order they are added here need
                    // not match their order in the SQL text.
                    _sql_cmd.Parameters.Add("@pType", SqlDbType.BigInt).Value = CashierMovement;
                    _sql_cmd.Parameters.Add("@pVenueId", SqlDbType.NVarChar).Value = VenueId;
                    _sql_cmd.Parameters.Add("@pAoCode", SqlDbType.BigInt).Value = (Int64)OperationCode;
                    _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;

                    using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_sql_cmd))
                    {
                        _sql_adap.Fill(LastRefill);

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

        /// <summary>
        /// For a null or empty list, returns false with Result left as GENERIC_ERROR. Otherwise the
        /// outcome, voucher and result come from TerminalsRefillHopper on a
        /// TerminalCashierCollection built for this session. Refills is passed by ref, so that call
        /// may replace the list, and the collects it outputs are not returned. With no catch here,
        /// exceptions reach the caller.
        /// </summary>
        public Boolean RefillHoppers(List<TerminalCollectRefill> Refills, CashierSessionInfo CashierSessionInfo, out VoucherTerminalsRefill Voucher, out GamingHallBusinessLogic.RefillResult Result)
        {
            Voucher = null;
            List<TerminalCollectRefill> _termCollects;
            TerminalCashierCollection _tccc;

            Result = GamingHallBusinessLogic.RefillResult.GENERIC_ERROR;

            if (Refills == null
                || Refills.Count == 0)
            {
                return false;
            }

            _tccc = new TerminalCashierCollection(CashierSessionInfo);
            if (!_tccc.TerminalsRefillHopper(ref Refills, out _termCollects, out Voucher, out Result))
            {
                return false;
            }

            return true;
        }

        public Boolean CheckBeforeRefill(List<TerminalCollectRefill> TerminalsRefill, CashierSessionInfo CashierSessionInfo, out GamingHallBusinessLogic.RefillResult Result)
        {
            // A true return means only that the check ran, not that it passed, and false follows
            // only a logged exception. The checks run in this order: an empty list gives
            // GENERIC_ERROR, any terminal with a missing, empty or zero refill gives
            // TERMINAL_AMONUT_NOT_POPULATE, a total above the session balance gives
            // ENOUGH_MONEY_CAGE, and anything else gives OK.
            Decimal _amount;

            _amount = 0;
            Result = GamingHallBusinessLogic.RefillResult.GENERIC_ERROR;

            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    if (TerminalsRefill == null
                         || TerminalsRefill.Count == 0)
                    {
                        Result = GamingHallBusinessLogic.RefillResult.GENERIC_ERROR;

                        return true;
                    }

                    // A single unpopulated terminal rejects the whole batch before any amount is
                    // summed.
                    if (TerminalsRefill.FindAll(t => t.DenominationsRefill == null || t.DenominationsRefill.IsEmpty || t.DenominationsRefill.Total == 0).Count > 0)
                    {
                        Result = GamingHallBusinessLogic.RefillResult.TERMINAL_AMONUT_NOT_POPULATE;

                        return true;
                    }

                    if (GamingHallBusinessLogic.IsRefillToCashier())
                    {
                        foreach (TerminalCollectRefill _tcr in TerminalsRefill)
                        {
                            _amount += _tcr.DenominationsRefill.Total;
                        }

                        // UpdateSessionBalance is called with a zero amount, and its returned
                        // value is compared with the total. Example: refills of 100 and 250 total
                        // 350, so a returned 300 yields ENOUGH_MONEY_CAGE, while 350 or more
                        // passes.
                        if (Cashier.UpdateSessionBalance(_db_trx.SqlTransaction, CashierSessionInfo.CashierSessionId, 0, string.Empty, null, GU_USER_TYPE.SYS_REDEMPTION) < _amount)
                        {
                            Result = GamingHallBusinessLogic.RefillResult.ENOUGH_MONEY_CAGE;

                            return true;
                        }
                    }
                }

                // This line is also reached when IsRefillToCashier is false, in which case the
                // balance comparison is skipped.
                Result = GamingHallBusinessLogic.RefillResult.OK;

                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        }

        /// <summary>
        /// Translate RefillResult to text message
        /// </summary>
        public Boolean TranslateRefillResult(GamingHallBusinessLogic.RefillResult Result, out String Message)
        {
            // Maps each RefillResult to a resource key. ENOUGH_MONEY_CAGE uses the message about
            // the amount exceeding the bank, and GENERIC_ERROR or any unlisted value falls through
            // to the generic error text. Returns false only if Resource.String throws, which
            // leaves Message empty.
            Message = String.Empty;

            try
            {
                switch (Result)
                {
                    case GamingHallBusinessLogic.RefillResult.OK:
                        {
                            Message = Resource.String("STR_UC_GAMINGHALL_REFILL_OK");
                        }
                        break;

                    case GamingHallBusinessLogic.RefillResult.TERMINAL_AMONUT_NOT_POPULATE:
                        {
                            Message = Resource.String("STR_UC_GAMINGHALL_REFILL_RESULT_AMOUNT_NOT_POPULATE");
                        }
                        break;

                    case GamingHallBusinessLogic.RefillResult.ENOUGH_MONEY_CAGE:
                        {
                            Message = Resource.String("STR_FRM_AMOUNT_INPUT_MSG_AMOUNT_EXCEED_BANK");
                        }
                        break;

                    case GamingHallBusinessLogic.RefillResult.CONTINUE:
                        {
                            Message = Resource.String("STR_UC_GAMINGHALL_REFILL_CONTINUE");
                        }
                        break;

                    default:
                        {
                            Message = Resource.String("STR_UC_GAMINGHALL_REFILL_ERROR");
                        }
                        break;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        }
    }
}
