/*
 * Stores, migrates and removes the scanned documents kept for each account as one serialized
 * DocumentList in a single ACCOUNT_DOCUMENTS row. Load, Save and Delete each run one statement on
 * the caller's SqlTransaction, and they report errors by logging and returning false.
 * ScannedDocUpgradeFormat and ScannedDocUpdateDocType rewrite document names by calling Load,
 * building a new list and passing it to Save. The batch jobs UpgradeToNewFormat and
 * UpdateToNewDocumentType open one DB_TRX per account so that each account commits on its own.
 * Both jobs stop once TIME_TO_CHECK has elapsed and leave the remaining accounts for a later call.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Data;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public static class AccountDocuments
  {
    /// <summary>
    /// Both batch jobs check this budget only after an account has been handled, so a run ends
    /// after the first account that finishes past the limit.
    /// </summary>
    private const Int32 TIME_TO_CHECK = 60000; // 60 seconds

    #region Public Methods

    /// <summary>
    /// Renames the holder and beneficiary id3 scans to names made by CardData.GenerateDocName. A
    /// null or empty id3 type skips that owner. Returns false if Load fails, if name generation
    /// fails, if Save fails or if an exception is thrown. Returns true when there was nothing to
    /// rename.
    /// </summary>
    public static Boolean ScannedDocUpgradeFormat(Int64 AccountId, String HolderId3Type, String BeneficiaryId3Type, SqlTransaction Trx)
    {

      try
      {
        // Holds only the renamed copies. Save overwrites AD_DATA with this list, so the stored
        // result contains only the renamed documents.
        DocumentList _doc_list_renamed;
        DocumentList _doc_list;
        String _doc_name;
        IDocument _doc;

        _doc_list_renamed = new DocumentList();

        // Load also returns false when the account has no ACCOUNT_DOCUMENTS row, so an account
        // with no stored documents makes this method return false.
        if (!Load(AccountId, out _doc_list, Trx))
        {
          return false;
        }

        if (!String.IsNullOrEmpty(HolderId3Type))
        {
          String[] _holder_ids = {"holder_id3_1", "holder_id3_2"};

          foreach (String _holder_id in _holder_ids)
          {
            // A null result means that slot is not stored, and the loop moves on to the next name.
            _doc_list.Find(_holder_id, out _doc);
            if (_doc != null)
            {
              if (!CardData.GenerateDocName(ACCOUNT_SCANNED_OWNER.HOLDER, HolderId3Type, out _doc_name))
              {
                return false;
              }

              // Create new Document with new name.
              Byte[] _new_doc_conted = new Byte[_doc.Content.Length];
              // The content is copied, so the new document does not share its byte array with the
              // loaded one.
              _doc.Content.CopyTo(_new_doc_conted, 0);
              ReadOnlyDocument _new_doc = new ReadOnlyDocument(_doc_name, _new_doc_conted);
              // GenerateDocName adds a new GUID on each call, so "_1" and "_2" get names of their
              // own.
              _doc_list_renamed.Add(_new_doc);
            }
          }
        }

        // Same steps as the holder branch, using the beneficiary slot names and owner.
        if (!String.IsNullOrEmpty(BeneficiaryId3Type))
        {
          String[] _beneficiary_ids = {"beneficiary_id3_1", "beneficiary_id3_2"};

          foreach (String _beneficiary_id in _beneficiary_ids)
          {
            _doc_list.Find(_beneficiary_id, out _doc);
            if (_doc != null)
            {
              if (!CardData.GenerateDocName(ACCOUNT_SCANNED_OWNER.BENEFICIARY, BeneficiaryId3Type, out _doc_name))
              {
                return false;
              }

              // Create new Document with new name.
              Byte[] _new_doc_conted = new Byte[_doc.Content.Length];
              _doc.Content.CopyTo(_new_doc_conted, 0);
              ReadOnlyDocument _new_doc = new ReadOnlyDocument(_doc_name, _new_doc_conted);
              _doc_list_renamed.Add(_new_doc);
            }
          }
        }

        // If no slot matched, nothing is written and the method still returns true, so callers
        // treat the account as done.
        if (_doc_list_renamed.Count > 0)
        {
          if (!Save(AccountId, _doc_list_renamed, Trx))
          {
            return false;
          }
        }

        return true;

      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("ScannedDocUpgradeFormat AccountId: {0} Error: {1}", AccountId, _ex.Message));
      }

      return false;
    }

    /// <summary>
    /// Replaces OldDocumentType + "_" with NewDocumenType + "_" everywhere it appears in each
    /// document name. For example, with "001" and "009", a name containing "001_" is saved with
    /// "009_" in its place. Returns false when nothing matches or when Load or Save fails.
    /// </summary>
    public static Boolean ScannedDocUpdateDocType(Int64 AccountId, String OldDocumentType, String NewDocumenType, SqlTransaction Trx)
    {

      try
      {
        DocumentList _doc_list_renamed;
        DocumentList _doc_list;

        _doc_list_renamed = new DocumentList();

        if (!Load(AccountId, out _doc_list, Trx))
        {
          return false;
        }

        // No contain any Image
        if (!_doc_list.Contains(OldDocumentType + "_"))
        {
          // Returns false rather than true when no name matches. UpdateToNewDocumentType tests the
          // same Contains condition before calling, so this case does not reach its error log.
          return false;
        }

        foreach (IDocument _doc in _doc_list)
        {
          if (_doc.Name.Contains(OldDocumentType + "_"))
          {
            // Create new Document with new doc type.
            ReadOnlyDocument _new_doc = new ReadOnlyDocument(_doc.Name.Replace(OldDocumentType + "_", NewDocumenType + "_"), _doc.Content);
            _doc_list_renamed.Add(_new_doc);
          }
          else
          {
            // Documents that don't match are carried over unchanged, so Save, which overwrites
            // AD_DATA, keeps the full set.
            _doc_list_renamed.Add(_doc);
          }
        }

        if (_doc_list_renamed.Count > 0)
        {
          if (!Save(AccountId, _doc_list_renamed, Trx))
          {
            return false;
          }
        }

        return true;

      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("ScannedDocUpdateDocType AccountId: {0} Error: {1}", AccountId, _ex.Message));
      }

      return false;
    }

    /// <summary>
    /// One-time migration driven by the general parameter Account / DocumentType.SpecialUpdate. The
    /// value 1 runs the migration, and a run that completes writes 2 so that later calls return
    /// straight away.
    /// </summary>
    public static void UpdateToNewDocumentType()
    {
      DataTable _dt;
      Int64 _account_id;
      Dictionary<String, String> _dictionary;
      Int32 _tick_count;

      _tick_count = Misc.GetTickCount();

      try
      {
        _dictionary = new Dictionary<String, String>();

        // A missing parameter reads as 0, which ends the method in the switch.
        switch (GeneralParam.GetInt32("Account", "DocumentType.SpecialUpdate", 0))
        {
          case 1:
          {
            // Change specific document type to CA and CC
            _dictionary.Add(1.ToString().PadLeft(3, '0'), "009");
            _dictionary.Add(2.ToString().PadLeft(3, '0'), "008");
            break;
          }
          case 0: // Nothing to do
          case 2: // Already done, nothing to do
          // Every value other than 1 returns here.
          default:
            return;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return;
      }

      if (_dictionary.Count == 0)
      {
        return;
      }

      //
      // Retrieve the account id from DB. If documents type is not in DDBB, we don't need to update.
      //
      try
      {
        // For each old code, the matching account ids are read in a read-only DB_TRX that is never
        // committed. Each account is then updated in a new DB_TRX of its own.
        foreach (KeyValuePair<String, String> _kvp in _dictionary)
        {
          _dt = new DataTable();

          //
          // Retrieve the account id from DB
          //
          using (DB_TRX _db_trx = new DB_TRX())
          {
            StringBuilder _sb;
            _sb = new StringBuilder();

            _sb.AppendLine("    SELECT   AC_ACCOUNT_ID ");
            _sb.AppendLine("      FROM   ACCOUNTS");
            // The wildcards on both sides match the old code anywhere in either column, so an
            // account qualifies when its holder or its beneficiary type contains the code.
            _sb.AppendLine("     WHERE   AC_HOLDER_ID3_TYPE LIKE '%' + @pId_Type + '%' OR ");
            _sb.AppendLine("             AC_BENEFICIARY_ID3_TYPE LIKE '%' + @pId_Type + '%'");

            using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _sql_command.Parameters.Add("@pId_Type", SqlDbType.NVarChar, 3).Value = _kvp.Key;
              using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
              {
                _dt.Load(_sql_reader);
              }
            }

          }

          if (_dt.Rows.Count == 0)
          {
            continue;
          }

          foreach (DataRow _dr in _dt.Rows)
          {
            // The unboxing cast requires AC_ACCOUNT_ID to come back as bigint.
            _account_id = (Int64)_dr[0];

            using (DB_TRX _db_trx = new DB_TRX())
            {

              // Update Scanned Doc
              DocumentList _docs;
              // Because of short-circuiting, the scanned documents are rewritten only when Load
              // succeeds and the list contains the old code. An account with no document row, or
              // with no matching document, skips this step and still has its ACCOUNTS columns
              // updated.
              if (Load(_account_id, out _docs, _db_trx.SqlTransaction) && _docs.Contains(_kvp.Key + "_")
                  && !ScannedDocUpdateDocType(_account_id, _kvp.Key, _kvp.Value, _db_trx.SqlTransaction))
              {
                Log.Error(String.Format("UpdateToNewDocumentsTypes: AccountId {0} not updated from {1} to {2} scanned documents.", _account_id, _kvp.Key, _kvp.Value));

                // This continue leaves the using block without a Commit, so the account keeps its
                // old values. It also skips the time check below.
                continue;
              }

              // Update id3 tables
              StringBuilder _sb;
              _sb = new StringBuilder();

              _sb.AppendLine("UPDATE   ACCOUNTS");
              // REPLACE swaps every occurrence of the old code in both columns within this one
              // statement.
              _sb.AppendLine("   SET   AC_HOLDER_ID3_TYPE = replace(AC_HOLDER_ID3_TYPE, @pOldDocType, @pNewDocType),");
              _sb.AppendLine("         AC_BENEFICIARY_ID3_TYPE = replace(AC_BENEFICIARY_ID3_TYPE, @pOldDocType, @pNewDocType)");
              _sb.AppendLine(" WHERE   AC_ACCOUNT_ID = @pAccountId ");

              using (SqlCommand _sql_command = new SqlCommand(_sb.ToString()))
              {
                _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = _account_id;
                _sql_command.Parameters.Add("@pOldDocType", SqlDbType.NVarChar, 3).Value = _kvp.Key;
                _sql_command.Parameters.Add("@pNewDocType", SqlDbType.NVarChar, 3).Value = _kvp.Value;

                // Requires exactly one affected row. Otherwise the continue also discards the
                // document rewrite, because both run in _db_trx.
                if (_db_trx.ExecuteNonQuery(_sql_command) != 1)
                {
                  Log.Error(String.Format("UpdateToNewDocumentsTypes: AccountId {0} not updated in Accounts table. So not updated scanned documents.", _account_id));

                  continue;
                }

                // A single commit covers both the scanned-document rewrite and the ACCOUNTS
                // update.
                _db_trx.Commit();
              }

              // Break the for if the tickcount is greater than the time to check
              if (Misc.GetElapsedTicks(_tick_count) >= TIME_TO_CHECK)
              {
                // Returning here skips writing 2, so the next call runs again. Its query then
                // finds only the accounts that still hold the old code.
                return;
              }
            }
          }
        }

        // Set new value in General Param to avoid repeat this update
        using (DB_TRX _db_trx = new DB_TRX())
        {
          String _group_key = "Account";
          String _subject_key = "DocumentType.SpecialUpdate";
          // Writing 2 marks the migration as done, so future calls return at the switch.
          String _key_value = 2.ToString();

          if (!GeneralParam.GenerateGeneralParam(_group_key, _subject_key, _key_value, _db_trx.SqlTransaction))
          {
            Log.Error("Error changing GP value --> " + _group_key + " | " + _subject_key + " = " + _key_value);

            return;
          }
          
          _db_trx.Commit();
        }

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

    }

    /// <summary>
    /// Treats ACCOUNT_DOCUMENTS_TO_UPGRADE as a work queue. Each row gives an account id plus its
    /// holder and beneficiary id3 types. The row is deleted in the same transaction as the upgrade,
    /// so a committed account leaves the queue.
    /// </summary>
    public static void UpgradeToNewFormat()
    {
      DataTable _dt;
      Int32 _table_exists;
      Int64 _account_id;
      Int32 _tick_count;

      _tick_count = Misc.GetTickCount();

      try
      {
        _dt = new DataTable();

        using (DB_TRX _db_trx = new DB_TRX())
        {
          StringBuilder _sb;

          // Check if temp 'upgrade' exists
          _sb = new StringBuilder();
          // Counts user tables (type 'U') with this name, which gives 0 or 1. If the table is
          // missing, the upgrade is skipped.
          _sb.AppendLine("SELECT Count(*) FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[ACCOUNT_DOCUMENTS_TO_UPGRADE]') AND type in (N'U')");
          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString()))
          {
            // COUNT(*) returns an int, which matches the unboxing cast to Int32.
            _table_exists = (Int32)_db_trx.ExecuteScalar(_sql_command);
          }

          // Table not exists
          // Nothing to do
          if (_table_exists == 0)
          {
            return;
          }

          _sb = new StringBuilder();
          _sb.AppendLine("SELECT   AC_ACCOUNT_ID ");
          _sb.AppendLine("       , AC_HOLDER_ID3_TYPE ");
          _sb.AppendLine("       , AC_BENEFICIARY_ID3_TYPE ");
          _sb.AppendLine("  FROM   ACCOUNT_DOCUMENTS_TO_UPGRADE ");

          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString()))
          {
            using (SqlDataAdapter _sql_adapter = new SqlDataAdapter(_sql_command))
            {
              // All queue rows are loaded into memory, and this transaction is disposed before any
              // account is processed.
              _db_trx.Fill(_sql_adapter, _dt);
            }
          }
        }

        // If dt doesn't exists rows --> it isn't a serious error
        if (_dt.Rows.Count == 0)
        {
          return;
        }

        foreach (DataRow _dr in _dt.Rows)
        {
          _account_id = (Int64)_dr[0];

          using (DB_TRX _db_trx = new DB_TRX())
          {
            // The "as String" cast turns a DBNull column into null, which ScannedDocUpgradeFormat
            // treats as "skip this owner".
            if (ScannedDocUpgradeFormat(_account_id, _dr[1] as String, _dr[2] as String, _db_trx.SqlTransaction))
            {
              // Delete from Accounts_docs_to_upgrade
              StringBuilder _sb;

              _sb = new StringBuilder();
              _sb.AppendLine("DELETE   ACCOUNT_DOCUMENTS_TO_UPGRADE ");
              _sb.AppendLine(" WHERE   AC_ACCOUNT_ID = @pAccountId ");

              using (SqlCommand _sql_command = new SqlCommand(_sb.ToString()))
              {
                _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = _account_id;

                // Commits only when exactly one queue row was removed. Otherwise the disposed
                // transaction rolls back the document rewrite too, and the row stays for a later
                // run.
                if (_db_trx.ExecuteNonQuery(_sql_command) == 1)
                {
                  _db_trx.Commit();
                }
                else
                {
                  Log.Error(String.Format("AccountDocuments.Upgrade: AccountId {0} not deleted and should. So not upgraded.", _account_id));
                }
              }

            }
            else
            {
              // Accounts that fail stay in the queue, so every later call retries them.
              Log.Error(String.Format("AccountDocuments.Upgrade: AccountId {0} not upgraded.", _account_id));
            }
          }

          // Break the for if the tickcount is greater than the time to check
          if (Misc.GetElapsedTicks(_tick_count) >= TIME_TO_CHECK)
          {
            return;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }
    #endregion

    #region General Methods

    /// <summary>
    /// Create or replace specified AccountId content
    /// </summary>
    public static Boolean Save(Int64 AccountId, DocumentList DocList, SqlTransaction Trx)
    {
      try
      {
        // An id of zero or less is rejected before any SQL runs.
        if (AccountId <= 0)
        {
          return false;
        }

        if (null == DocList)
        {
          return false;
        }

        StringBuilder _sql_txt;

        _sql_txt = new StringBuilder();

        // NOCOUNT hides the INSERT's row count, so ExecuteNonQuery reports only the UPDATE. That
        // count is 1 whether the row already existed or was just created.
        _sql_txt.AppendLine("SET NOCOUNT ON");
        _sql_txt.AppendLine("IF NOT EXISTS (SELECT AD_ACCOUNT_ID FROM ACCOUNT_DOCUMENTS WHERE AD_ACCOUNT_ID = @pAccountId)");
        _sql_txt.AppendLine("   BEGIN");
        _sql_txt.AppendLine("      INSERT INTO ACCOUNT_DOCUMENTS ( AD_ACCOUNT_ID ) ");
        _sql_txt.AppendLine("                             VALUES ( @pAccountId ) ");
        _sql_txt.AppendLine("   END");
        _sql_txt.AppendLine("SET NOCOUNT OFF");

        _sql_txt.AppendLine("UPDATE ACCOUNT_DOCUMENTS SET   AD_MODIFIED    = GETDATE() ");
        _sql_txt.AppendLine("                             , AD_DATA        = @pData ");
        _sql_txt.AppendLine("                       WHERE   AD_ACCOUNT_ID  = @pAccountId ");

        // A null Trx throws at Trx.Connection. The general catch logs it and the method returns
        // false.
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pData", SqlDbType.Binary).Value = DocList.ConvertToBinary();

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        return true;
      }
      catch (SqlException _sql_ex)
      {
        Log.Exception(_sql_ex);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Save

    /// <summary>
    /// Loads a DocumentList of specified AccountId
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="DocList"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean Load(Int64 AccountId, out DocumentList DocList, SqlTransaction Trx)
    {
      // DocList is never null, even when Load returns false, so callers can use it without
      // checking.
      DocList = new DocumentList();
      StringBuilder _sb = new StringBuilder();

      try
      {
        _sb.AppendLine("SELECT   AD_DATA  ");
        _sb.AppendLine("  FROM   ACCOUNT_DOCUMENTS ");
        _sb.AppendLine(" WHERE   AD_ACCOUNT_ID = @pAccountId ");

        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            // When no row is found, Load returns false and DocList stays empty.
            if (_sql_reader.Read())
            {
              // A NULL AD_DATA makes the SqlBinary-to-Byte[] conversion throw. The exception is
              // logged and Load returns false with DocList still empty.
              DocList = DocumentList.CreateFromBinary((Byte[])_sql_reader.GetSqlBinary(0));

              return true;
            }
          }
        }
      }
      catch (SqlException _sql_ex)
      {
        Log.Exception(_sql_ex);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Load

    /// <summary>
    /// Deletes a DocumentList of specified AccountId
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean Delete(Int64 AccountId, SqlTransaction Trx)
    {
      StringBuilder _sb = new StringBuilder();

      try
      {
        _sb.AppendLine("DELETE FROM ACCOUNT_DOCUMENTS WHERE AD_ACCOUNT_ID = @pAccountId");

        using (SqlCommand _command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          // Returns true only when exactly one row was removed. An account with no row returns
          // false.
          if (_command.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (SqlException _sql_ex)
      {
        Log.Exception(_sql_ex);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    }//Delete

    #endregion

  }
}
