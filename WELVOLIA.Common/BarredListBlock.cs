/*
 * Blocks or unblocks player accounts named on a barred list, in one of two modes chosen by the
 * constructor. An instance built from an account id and reason is run by Process(bool), which
 * stores the flag and hands the work to a BackgroundWorker that opens its own transaction. An
 * instance built from an extended barred-list entry is run by Process(bool, IDbTransaction), which
 * finds matching accounts first by document and then by name and birth date, and changes each one
 * inside the caller's transaction. Each account change goes through BlockUnlockAccount, which also
 * saves a matching account movement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.Entrances.BarredListExtended;
using Bralavia.Logger;
using WELVOLIA.CommonA;
using Bralavia.Database;

namespace WELVOLIA.Common
{
   public class BarredListBlock
   {
      #region Attributes

      /// <summary>
      /// Document, name, birth date and exclusion dates are filled only by the extended constructor
      /// and stay null in the account-id mode.
      /// </summary>
      private Int16? m_document_type;
      private String m_document_number;
      private String m_holder_name;
      private String m_last_name;
      private DateTime? m_birth_date;
      private String m_reason;
      private DateTime? m_start_date;
      private DateTime? m_end_date;
      /// <summary>
      /// Selects the mode: Process(bool, IDbTransaction) does work only when this is true.
      /// </summary>
      private Boolean m_is_extended;
      private Int64 m_account_id;
      /// <summary>
      /// Written by Process(bool) and read later on the background thread by
      /// BlockUnlockAccountDoWork.
      /// </summary>
      private bool m_block;

      #endregion Attributes

      #region Constructors

      public BarredListBlock(Int64 AccountId, String Reason)
      {
         m_is_extended = false;
         m_account_id = AccountId;
         m_reason = Reason;
      }
      /// <summary>
      /// The reason stored for every account is the text of the entry's BarType.
      /// </summary>
      public BarredListBlock(BarredList BarredListExtented)
      {
         m_is_extended = true;
         m_document_type = BarredListExtented.DocumentType;
         m_document_number = BarredListExtented.DocumentNumber;
         m_holder_name = BarredListExtented.FirstName;
         m_last_name = BarredListExtented.LastName;
         m_birth_date = BarredListExtented.BirthDate;
         m_reason = BarredListExtented.BarType.ToString();
         m_start_date = BarredListExtented.ExclusionStartDate;
         m_end_date = BarredListExtented.ExclusionEndDate;
      }

      #endregion Constructors

      #region Public methods

      /// <summary>
      /// Lock / unlock account
      /// </summary>
      /// <param name="Block">True : block  / False : unblock</param>
      /// <returns>True : account locked / False : account unlocked</returns>
      public Boolean Process(Boolean Block, IDbTransaction Trx)
      {
         // An instance built from an account id always returns false here without touching the
         // database.
         return (m_is_extended && ProcessExtended(Block, (SqlTransaction)Trx));
      }

      /// <summary>
      /// Returns true as soon as the background work is started, before any account is read or
      /// changed.
      /// </summary>
      public bool Process(bool Block)
      {
         m_block = Block;
         BlockUnlockAccountBackGround();

         return true;
      }

      #endregion Public methods

      #region Private methods
      /// <summary>
      /// Returns true only when one whole lookup (document, else personal data) finds accounts and
      /// every one of them is changed; commit or rollback stays with the caller.
      /// </summary>
      private Boolean ProcessExtended(Boolean Block, SqlTransaction Trx)
      {
         List<Int64> _account_ids;

         try
         {
            if (m_start_date == null || m_end_date == null)
            {
               Log.Warning("BarredListExtended: The dates are not being reported");
               return false;
            }
            // The current time must lie strictly inside the exclusion window, e.g. start yesterday
            // and end tomorrow passes, while an end of exactly now fails.
            if (!(Misc.IsBarredListWithoutReception() && m_start_date < WGDB.Now && m_end_date > WGDB.Now))
            {
               Log.Warning("BarredListExtended: Misc.IsBarredListWithoutReception() is 0");
               return false;
            }

            // Get list of AccountIDs by document
            _account_ids = GetAccountIDsFromDocument(Trx);
            if (_account_ids != null && _account_ids.Count > 0)
            {
               if (BlockUnlockAccounts(_account_ids, Block, Trx))
               {
                  return true;
               }
            }
            // Get list of AccountIDs by personal datas
            _account_ids = GetAccountIDsFromPersonalData(Trx);
            if (_account_ids != null && _account_ids.Count > 0)
            {
               if (BlockUnlockAccounts(_account_ids, Block, Trx))
               {
                  return true;
               }
            }

            var _message = "The account was not locked.";
            if (!Block)
            {
               _message = "The account was not unlocked.";
            }
            Log.Warning(_message);

            return false;

         }
         catch (Exception ex)
         {
            Log.Exception(ex);
         }

         return false;
      }

      /// <summary>
      /// CrdData is replaced by the data returned from the block/unblock call, so the movement
      /// below reflects the account's state after the change.
      /// </summary>
      private Boolean BlockUnlockAccount(CardData CrdData, Boolean Block, String Reason, SqlTransaction SqlTrx)
      {
         CashierSessionInfo _cashier_session;
         AccountBlockUnblock _process;
         MovementType _movement_type;
         AccountMovementsTable _movements_table;

         _cashier_session = new CashierSessionInfo();

         _process = new AccountBlockUnblock(CrdData, AccountBlockUnblockSource.GUI, Reason, false);
         if (!_process.ProceedToBlockUnblockAccount(_cashier_session, Block, SqlTrx, out CrdData))
         {
            return false;
         }

         // The movement type follows the resulting Blocked flag, not the requested Block value.
         _movement_type = CrdData.Blocked ? MovementType.CardBlock : MovementType.CardUnblock;

         _movements_table = new AccountMovementsTable(_cashier_session);

         // The current balance is passed twice with zero amounts between them, so the movement
         // records the state change without any change of balance.
         _movements_table.Add(0, CrdData.AccountId, _movement_type, (Decimal)CrdData.CurrentBalance, 0, 0, (Decimal)CrdData.CurrentBalance, CrdData.BlockDescription);

         if (!_movements_table.Save(SqlTrx))
         {
            return false;
         }

         return true;
      }

      private void BlockUnlockAccountBackGround()
      {
         BackgroundWorker _background_ops = new BackgroundWorker();

         _background_ops.DoWork += new DoWorkEventHandler(BlockUnlockAccountDoWork);
         _background_ops.RunWorkerAsync();
      }

      /// <summary>
      /// Runs on a worker thread with its own DB_TRX; the transaction is committed only inside the
      /// branch below, and otherwise it is disposed without a commit.
      /// </summary>
      private void BlockUnlockAccountDoWork(object o, DoWorkEventArgs e)
      {
         using (DB_TRX _db_trx = new DB_TRX())
         {
            CardData _account_data;

            _account_data = new CardData();

            if (!CardData.DB_CardGetPersonalData(m_account_id, _account_data, _db_trx.SqlTransaction))
            {
               Log.Warning("The account in barred list could not be blocked");
            }

            // When blocking, skips accounts that are already blocked or that carry a GUI block
            // reason. When unblocking (m_block false), acts only on blocked accounts.
            if (m_block ? (!_account_data.Blocked && !Accounts.ExistsBlockReasonInMask(AccountBlockReason.FROM_GUI, Accounts.ConvertOldBlockReason((int)_account_data.BlockReason))) : _account_data.Blocked)
            {
               if (!BlockUnlockAccount(_account_data, m_block, m_reason, _db_trx.SqlTransaction))
               {
                  Log.Warning("The account in barred list could not be blocked");
               }
               _db_trx.Commit();
            }
         }
      }

      /// <summary>
      /// Stops at the first account that cannot be read or changed; accounts processed before it
      /// keep their changes in Trx.
      /// </summary>
      private Boolean BlockUnlockAccounts(List<Int64> Accounts, Boolean Block, SqlTransaction Trx)
      {
         CardData _account_data;
         foreach (var _account_id in Accounts)
         {
            _account_data = new CardData();

            if (!CardData.DB_CardGetPersonalData(_account_id, _account_data, Trx))
            {
               return false;
            }

            if (!BlockUnlockAccount(_account_data, Block, m_reason, Trx))
            {
               return false;
            }
         }

         return true;
      }

      /// <summary>
      /// Returns an empty list when the document type or number is missing; GROUP BY returns each
      /// customer id once even if several detail rows match.
      /// </summary>
      private List<Int64> GetAccountIDsFromDocument(SqlTransaction Trx)
      {

         List<Int64> _account_ids;
         Boolean _document_extended_support;
         _document_extended_support = Misc.IsDocumentExtendedSupportEnabled();

         StringBuilder _sql = new StringBuilder();

         _account_ids = new List<Int64>();

         if (m_document_type == null || String.IsNullOrEmpty(m_document_number))
         {
            return _account_ids;
         }

         _sql.AppendLine("SELECT CUR_CUSTOMER_ID                                       ");
         _sql.AppendLine("FROM CUSTOMER_RECORD_DETAILS                                 ");
         _sql.AppendLine("LEFT JOIN	CUSTOMER_RECORDS ON CUR_RECORD_ID = CURD_RECORD_ID ");

         _sql.AppendLine("WHERE CURD_TYPE = @pCurdType                                 ");
         if (_document_extended_support)
         {
            // Reads up to three characters after '<type>' and cuts them at the next '<', e.g.
            // '<type>12</type>' gives '12<', and SUBSTRING from 0 with length 3 keeps '12', which
            // is cast to INT.
            _sql.AppendLine("  AND CAST(SUBSTRING(SUBSTRING(CURD_DATA, CHARINDEX('<type>', CURD_DATA) + 6, 3), 0, CHARINDEX('<', SUBSTRING(CURD_DATA, CHARINDEX('<type>', CURD_DATA) + 6, 3))) AS INT) = @pDocumentType");  
            _sql.AppendLine("	AND dbo.DecryptDocumentNumber(CUR_CUSTOMER_ID, CAST(SUBSTRING(SUBSTRING(CURD_DATA, CHARINDEX('<type>', CURD_DATA) + 6, 3), 0, CHARINDEX('<', SUBSTRING(CURD_DATA, CHARINDEX('<type>', CURD_DATA) + 6, 3))) AS INT), CURD_DOCUMENT_NUMBER) = @pDocumentNumber"); 
         }
         else
         {
            // Without extended support, CURD_DATA itself is compared with the value that
            // DecryptDocumentNumber returns for the given type and number.
            _sql.AppendLine("	AND CURD_DATA = dbo.DecryptDocumentNumber(CUR_CUSTOMER_ID, @pDocumentType, @pDocumentNumber)");   
         }
         _sql.AppendLine("GROUP BY CUR_CUSTOMER_ID ");

         using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), Trx.Connection, Trx))
         {
            // The record-detail type depends on the mode: a fixed value with extended support,
            // otherwise 6000 plus the document type, e.g. type 3 gives 6003.
            _cmd.Parameters.Add("@pCurdType", SqlDbType.Int).Value = _document_extended_support ? 501 : 6000 + m_document_type.Value;
            _cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = m_document_type.Value;
            _cmd.Parameters.Add("@pDocumentNumber", SqlDbType.NVarChar).Value = m_document_number;

            using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
            {
               while (_sql_reader.Read())
               {
                  _account_ids.Add(_sql_reader.GetInt64(0));
               }
            }
         }

         return _account_ids;
      }

      /// <summary>
      /// All three values are required, and the query needs exact equality on first name, last name
      /// and birth date.
      /// </summary>
      private List<Int64> GetAccountIDsFromPersonalData(SqlTransaction Trx)
      {
         List<Int64> _account_ids;
         StringBuilder _sql;

         _account_ids = new List<Int64>();
         _sql = new StringBuilder();

         if (String.IsNullOrEmpty(m_holder_name) || String.IsNullOrEmpty(m_last_name) || m_birth_date == null)
         {
            return _account_ids;
         }

         _sql.AppendLine("SELECT AC_ACCOUNT_ID                      ");
         _sql.AppendLine("FROM ACCOUNTS                             ");
         _sql.AppendLine("WHERE AC_HOLDER_NAME3 = @pHolderName      ");
         _sql.AppendLine("  AND AC_HOLDER_NAME1 = @pHolderLastName  ");
         _sql.AppendLine("  AND AC_HOLDER_BIRTH_DATE = @pBirthDate  ");

         using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), Trx.Connection, Trx))
         {

            _cmd.Parameters.Add("@pHolderName", SqlDbType.NVarChar).Value = m_holder_name;
            _cmd.Parameters.Add("@pHolderLastName", SqlDbType.NVarChar).Value = m_last_name;
            _cmd.Parameters.Add("@pBirthDate", SqlDbType.DateTime).Value = m_birth_date;

            using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
            {
               while (_sql_reader.Read())
               {
                  _account_ids.Add(_sql_reader.GetInt64(0));
               }
            }
         }

         return _account_ids;
      }
      #endregion Private methods
   }
}
