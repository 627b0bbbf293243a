/*
 * Blocks or unblocks player accounts for barred-list entries, in one of two modes chosen by the
 * constructor. Built from an account id and a reason, Process(bool) reads and changes that one
 * account on a BackgroundWorker inside its own DB_TRX and returns at once. Built from a BarredList
 * entry, Process(bool, IDbTransaction) looks for accounts by document type and number first, then
 * by first name, last name and birth date, and changes them inside the caller's transaction. Both
 * paths end in BlockUnlockAccount, which changes the account through AccountBlockUnblock and saves
 * an account movement for it.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.ComponentModel;
using WELVOLIA.Common.Entrances.BarredListExtended;

namespace WELVOLIA.Common
{
    public class BarredListBlock
    {

        /// <summary>
        /// Document and personal fields are filled only by the BarredList constructor; they feed
        /// the two account searches of the extended path.
        /// </summary>
        private Nullable<Int16> m_document_type;
        private string m_document_number;
        private string m_holder_name;
        private string m_last_name;
        private Nullable<DateTime> m_birth_date;
        private string m_reason;
        private Nullable<DateTime> m_start_date;
        private Nullable<DateTime> m_end_date;
        /// <summary>
        /// Selects the mode; it is true only for instances built from a BarredList, and
        /// Process(bool, IDbTransaction) does nothing without it.
        /// </summary>
        private bool m_is_extended;
        /// <summary>
        /// Read only by the background path, together with m_block and m_reason.
        /// </summary>
        private Int64 m_account_id;
        /// <summary>
        /// Written by Process(bool) on the calling thread and read later on the worker thread.
        /// </summary>
        private Boolean m_block;

        /// <summary>
        /// Leaves the extended fields unset, so this instance only does useful work through
        /// Process(bool).
        /// </summary>
        public BarredListBlock(Int64 AccountId, String Reason)
        {
            m_is_extended = false;
            m_account_id = AccountId;
            m_reason = Reason;
        }

        public BarredListBlock(BarredList BarredListExtented)
        {
            m_is_extended = true;
            m_document_type = BarredListExtented.DocumentType;
            m_document_number = BarredListExtented.DocumentNumber;
            m_holder_name = BarredListExtented.FirstName;
            m_last_name = BarredListExtented.LastName;
            m_birth_date = BarredListExtented.BirthDate;
            // The bar type's text form becomes the reason handed to AccountBlockUnblock and stored
            // with the change.
            m_reason = BarredListExtented.BarType.ToString();
            m_start_date = BarredListExtented.ExclusionStartDate;
            m_end_date = BarredListExtented.ExclusionEndDate;
        }

        /// <summary>
        /// Returns false without touching the database for instances built from an account id,
        /// because the &amp;&amp; stops before ProcessExtended. The transaction must be a
        /// SqlTransaction or the cast throws; committing or rolling back is left to the caller.
        /// </summary>
        public bool Process(bool Block, IDbTransaction Trx)
        {
            SqlTransaction _trx = (SqlTransaction)Trx;

            return ((m_is_extended) && (ProcessExtended(Block, _trx)));
        } 

        /// <summary>
        /// Returns true as soon as the worker is started; whether the account actually changed
        /// shows only in the log.
        /// </summary>
        public bool Process(bool Block)
        {
			m_block = Block;
            BlockUnlockAccountBackGround();

            return true;
        } 

        /// <summary>
        /// Returns true only when both dates are present, the barred-list-without-reception setting
        /// is on, the WGDB current time lies strictly inside the exclusion period, and one of the
        /// two searches finds accounts that all change successfully. Any exception is logged and
        /// gives false.
        /// </summary>
        private bool ProcessExtended(bool Block, SqlTransaction Trx)
        {
            List<Int64> _account_ids;
            String _msg;
            bool _error_found;

            try
            {

                if (!m_start_date.HasValue || !m_end_date.HasValue)
                {
                    Log.Warning("BarredListExtended: The dates are not being reported");
                    return false;
                }

                // Example: with the setting on, a period that started a day ago and ends a day
                // ahead goes on to the searches; a period that has already ended falls through to
                // the warning below.
                if ((Misc.IsBarredListWithoutReception() && m_start_date < WGDB.Now && m_end_date > WGDB.Now))
                {
                    // The document search runs first; when it finds nothing or a change fails, the
                    // name and birth-date search runs next in the same transaction.
                    _account_ids = GetAccountIDsFromDocument(Trx);

                    if ((_account_ids != null && _account_ids.Count > 0))
                    {
                        if (BlockUnlockAccounts(_account_ids, Block, Trx))
                        {
                            return true;
                        }

                    }

                    // Accounts already changed by the document attempt stay changed in the
                    // transaction even when this second search is used.
                    _account_ids = GetAccountIDsFromPersonalData(Trx);

                    if ((_account_ids != null && _account_ids.Count > 0))
                    {
                        if (BlockUnlockAccounts(_account_ids, Block, Trx))
                        {
                            return true;
                        }
                    }

                    _msg = "The account was not locked.";
                    if (!Block)
                    {
                        _msg = "The account was not unlocked.";
                    }

                    Log.Warning(_msg);

                    return false;

                }

                Log.Warning("BarredListExtended: Misc.IsBarredListWithoutReception() is 0");
                return false;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }


            return false;
        }

        /// <summary>
        /// Applies the change with a fresh CashierSessionInfo and GUI as source, then records a
        /// movement whose type follows the Blocked state of the returned _card_account rather than
        /// the Block argument. Returns false if either the change or the movement save fails,
        /// leaving the transaction to the caller.
        /// </summary>
        private bool BlockUnlockAccount(CardData CrdData, bool Block, String Reason, SqlTransaction SqlTrx)
        {

            CashierSessionInfo _cashier_info;
            AccountBlockUnblock _account_block;
            MovementType _mov_type;
            AccountMovementsTable _mov_table;
            CardData _card_account;

            _cashier_info = new CashierSessionInfo();

            _account_block = new AccountBlockUnblock(CrdData, AccountBlockUnblockSource.GUI, Reason, false);

            if (!_account_block.ProceedToBlockUnblockAccount(_cashier_info, Block, SqlTrx, out _card_account))
            {
                return false;
            }

            // Make movement
            if (_card_account.Blocked)
            {
                _mov_type = MovementType.AccountBlocked;
            }
            else
            {
                _mov_type = MovementType.AccountUnblocked;
            }

            _mov_table = new AccountMovementsTable(_cashier_info);
            _mov_table.Add(0, _card_account.AccountId, _mov_type, _card_account.CurrentBalance, 0, 0, _card_account.CurrentBalance, _card_account.BlockDescription);

            if (!_mov_table.Save(SqlTrx))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// No RunWorkerCompleted handler is attached and the worker is not kept, so the outcome of
        /// the work is seen only through the log.
        /// </summary>
        private void BlockUnlockAccountBackGround()
        {
            BackgroundWorker _background_block_unblock;

            _background_block_unblock = new BackgroundWorker();
            _background_block_unblock.DoWork += new DoWorkEventHandler(BlockUnlockAccountDoWork);
            _background_block_unblock.RunWorkerAsync();

        }

        /// <summary>
        /// Runs on a worker thread with its own transaction, separate from any caller transaction.
        /// When blocking, the account is changed only if it is not already blocked and has no GUI
        /// block reason in its mask; when unblocking, only if it is blocked.
        /// </summary>
        private void BlockUnlockAccountDoWork(object o, DoWorkEventArgs e)
        {
            using (DB_TRX _trx = new DB_TRX())
            {
                CardData _card_data = new CardData();

                if (!CardData.DB_CardGetPersonalData(this.m_account_id, _card_data, _trx.SqlTransaction))
                {
                    Log.Warning("The account in barred list could not be blocked");
                }

                if (this.m_block ? (!_card_data.Blocked && !Accounts.ExistsBlockReasonInMask(AccountBlockReason.FROM_GUI, Accounts.ConvertOldBlockReason((Int32)(_card_data.BlockReason)))) : _card_data.Blocked)
                {
                    if (!BlockUnlockAccount(_card_data, this.m_block, this.m_reason, _trx.SqlTransaction))
                    {
                        Log.Warning("The account in barred list could not be blocked");
                    }

                    _trx.Commit();
                }
            }
        }

        /// <summary>
        /// Stops at the first account whose data cannot be read or whose change fails and returns
        /// false; earlier accounts in the list keep their changes within Trx. An empty list returns
        /// true, though ProcessExtended only passes non-empty ones.
        /// </summary>
        private bool BlockUnlockAccounts(List<Int64> Accounts, Boolean Block, SqlTransaction Trx)
        {
            CardData _card_data;

            foreach (Int64 _account_id in Accounts)
            {

                _card_data = new CardData();
                if (!CardData.DB_CardGetPersonalData(_account_id, _card_data, Trx))
                {
                    return false;
                }

                if (!BlockUnlockAccount(_card_data, Block, m_reason, Trx))
                {
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Returns an empty list without querying when the document type or number is missing. The
        /// ids come from CUR_CUSTOMER_ID and BlockUnlockAccounts uses them as account ids.
        /// </summary>
        private List<Int64> GetAccountIDsFromDocument(SqlTransaction Trx)
        {
            StringBuilder _sb;
            List<Int64> _account_ids;
            bool _is_card_document_extended_support_enabled;

            _is_card_document_extended_support_enabled = Misc.IsDocumentExtendedSupportEnabled();

            _account_ids = new List<long>();

            if (!(m_document_type.HasValue) || string.IsNullOrEmpty(m_document_number))
            {
                return _account_ids;
            }

            _sb = new StringBuilder();

            _sb.AppendLine(" SELECT   CUR_CUSTOMER_ID                                       ");
            _sb.AppendLine("   FROM   CUSTOMER_RECORD_DETAILS                               ");
            _sb.AppendLine("   LEFT   JOIN	CUSTOMER_RECORDS ON CUR_RECORD_ID = CURD_RECORD_ID ");
            _sb.AppendLine("  WHERE   CURD_TYPE = @pCurdType                                ");


            // With extended document support the record type is DOCUMENTS and the document type is
            // parsed from CURD_DATA: the three characters after '<type>' are cut before the first
            // '<'. Example: '<type>12</type>' gives '12<', CHARINDEX finds '<' at 3, and SUBSTRING
            // from 0 for 3 keeps '12', cast to 12. The stored number is decrypted for that type
            // and compared with the plain number.
            if (_is_card_document_extended_support_enabled)
            {
                _sb.AppendLine("   AND CAST(SUBSTRING(SUBSTRING(CURD_DATA, CHARINDEX('<type>', CURD_DATA) + 6, 3), 0, CHARINDEX('<', SUBSTRING(CURD_DATA, CHARINDEX('<type>', CURD_DATA) + 6, 3))) AS INT) = @pDocumentType");
                _sb.AppendLine("	AND dbo.DecryptDocumentNumber(CUR_CUSTOMER_ID, CAST(SUBSTRING(SUBSTRING(CURD_DATA, CHARINDEX('<type>', CURD_DATA) + 6, 3), 0, CHARINDEX('<', SUBSTRING(CURD_DATA, CHARINDEX('<type>', CURD_DATA) + 6, 3))) AS INT), CURD_DOCUMENT_NUMBER) = @pDocumentNumber");
            }
            else
            {
                // Without extended support each document type has its own record type (see
                // @pCurdType), and CURD_DATA is compared with DecryptDocumentNumber applied to the
                // given type and number.
                _sb.AppendLine("	AND CURD_DATA = dbo.DecryptDocumentNumber(CUR_CUSTOMER_ID, @pDocumentType, @pDocumentNumber)");
            }
            
            // Grouping returns each customer once even when several detail rows match.
            _sb.AppendLine("  GROUP BY CUR_CUSTOMER_ID ");

            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
            {
                // Example without extended support: document type 2 gives record type DOCUMENT_1 +
                // 2.
                _cmd.Parameters.Add("@pCurdType", SqlDbType.Int).Value = (_is_card_document_extended_support_enabled ? (int)CustomerRecord.MANDATORY_FIELDS.DOCUMENTS : (int)CustomerRecord.MANDATORY_FIELDS.DOCUMENT_1 + m_document_type.Value);
                _cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = (int)m_document_type.Value;
                _cmd.Parameters.Add("@pDocumentNumber", SqlDbType.NVarChar).Value = m_document_number;

                using (SqlDataReader _sql_rd = _cmd.ExecuteReader())
                {
                    while (_sql_rd.Read())
                    {
                        // GetInt64 needs a bigint column; any other type throws, which
                        // ProcessExtended logs and turns into false.
                        _account_ids.Add((Int64)_sql_rd.GetInt64(0));
                    }
                }
            }

            return _account_ids;
        }

        /// <summary>
        /// Searches only when first name, last name and birth date are all present, otherwise
        /// returns an empty list. All three columns are matched by equality, so a stored birth date
        /// must equal the given value including any time part.
        /// </summary>
        private List<Int64> GetAccountIDsFromPersonalData(SqlTransaction Trx)
        {
            StringBuilder _sb;
            List<Int64> _account_ids;

            _account_ids = new List<long>();

            if (string.IsNullOrEmpty(m_holder_name) || string.IsNullOrEmpty(m_last_name)
                || !m_birth_date.HasValue)
            {
                return _account_ids;
            }

            _sb = new StringBuilder();

            _sb.AppendLine(" SELECT   AC_ACCOUNT_ID                      ");
            _sb.AppendLine("   FROM   ACCOUNTS                          ");
            _sb.AppendLine("  WHERE   AC_HOLDER_NAME3 = @pHolderName    "); // first_name
            _sb.AppendLine("    AND   AC_HOLDER_NAME1 = @pHolderLastName   "); // last_name
            _sb.AppendLine("    AND   AC_HOLDER_BIRTH_DATE = @pBirthDate ");

            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
            {
                _cmd.Parameters.Add("@pHolderName", SqlDbType.NVarChar).Value = m_holder_name;
                _cmd.Parameters.Add("@pHolderLastName", SqlDbType.NVarChar).Value = m_last_name;
                _cmd.Parameters.Add("@pBirthDate", SqlDbType.DateTime).Value = m_birth_date;

                using (SqlDataReader _sql_rd = _cmd.ExecuteReader())
                {
                    while (_sql_rd.Read())
                    {
                        _account_ids.Add((Int64)_sql_rd.GetInt64(0));

                    }
                }
            }

            return _account_ids;
        }

    }
}
