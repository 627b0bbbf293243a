/*
 * Replaces all SCJ-origin rows in blacklist_file_imported with a fresh list inside one
 * transaction. Import first deletes every row whose origin is 5, then inserts one row per
 * BarredListISCJ item, with a fixed document type, reason, duration and origin, taking the names
 * and document number from the item. GetBarredListType looks up the id type named 'SCJ' in its own
 * separate transaction before the import transaction opens. If any insert fails and the loop
 * finishes, the transaction is rolled back and false is returned, so the earlier delete is undone
 * as well.
 */
namespace WELVOLIA.Common.Entrances
{
  using Newtonsoft.Json;
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.SqlClient;
  using System.Security.Policy;
  using System.Text;
  using Bralavia.Database;
  using Bralavia.Logger;

  public class SCJBlackListImport
  {
    public bool Import(List<BarredListISCJ> barredList)
    {
      // Looked up once, before the import transaction opens. If the query throws, finds no 'SCJ'
      // row or reads NULL, the result is 0, and that 0 is then written to every row's
      // blkf_id_type.
      int _blacklist_type           = GetBarredListType();
      int _BLACKLIST_DOC_TYPE_OFICIO            =   51; // OFICIO
      int _BLACKLIST_IMPORTED_ORIGEN            =   5; // 5 = SCJ import
      int _BLACKLIST_EXCLUSION_REASON_TYPE_SCJ  =   7; // Blacklist forced by SCJ
      string _BLACKLIST_REASON_SCJ              =   Resource.String("STR_ENUM_BLACKLIST_REASON_SCJ"); // "Lista SCJ";
      int _BLACKLIST_EXCLUSION_DURATION_SCJ     = 9999; // Indefinitely

      bool _success_import = false;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        // CLEAN SCJ Entries
        StringBuilder _sb = new StringBuilder();
        // Deleting all earlier SCJ rows first makes the import a full replacement: any person
        // missing from the new list is gone from the table once the transaction commits.
        _sb.AppendLine("DELETE FROM blacklist_file_imported WHERE bklf_origin = @bklf_origin");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _sql_cmd.Parameters.Add("@bklf_origin", SqlDbType.SmallInt).Value = _BLACKLIST_IMPORTED_ORIGEN;
          _sql_cmd.ExecuteNonQuery();
        }

        // START IMPORT
        StringBuilder _sb_insert = new StringBuilder();
        _sb_insert.AppendLine("INSERT INTO blacklist_file_imported ( ");
        _sb_insert.AppendLine("             	blkf_name					");
        _sb_insert.AppendLine("             ,	blkf_middle_name			");
        _sb_insert.AppendLine("             ,	blkf_lastname_1				");
        _sb_insert.AppendLine("             ,	blkf_lastname_2				");
        _sb_insert.AppendLine("             ,	blkf_document_type			");
        _sb_insert.AppendLine("             ,	blkf_document				");
        _sb_insert.AppendLine("             ,	bklf_exclusion_date			");
        _sb_insert.AppendLine("             ,	bklf_reason_type			");
        _sb_insert.AppendLine("             ,	bklf_reason_description		");
        _sb_insert.AppendLine("             ,	bklf_exclusion_duration		");
        _sb_insert.AppendLine("             ,	bklf_origin					");
        _sb_insert.AppendLine("             ,	blkf_reference				");
        _sb_insert.AppendLine("             ,	blkf_id_type				");
        _sb_insert.AppendLine("             ,	blkf_birth_date				");
        _sb_insert.AppendLine("             ,	blkf_address				");
        _sb_insert.AppendLine("             ,	blkf_city					");
        _sb_insert.AppendLine("             ,	blkf_state					");
        _sb_insert.AppendLine("             ,	blkf_zip					");
        _sb_insert.AppendLine("             ,	blkf_gender					");
        _sb_insert.AppendLine("             ,	blkf_exclusion_date_end		");
        _sb_insert.AppendLine("                 )                           ");
        _sb_insert.AppendLine("    VALUES  (  ");
        _sb_insert.AppendLine("             	@blkf_name					");
        _sb_insert.AppendLine("             ,	@blkf_middle_name			");
        _sb_insert.AppendLine("             ,	@blkf_lastname_1			");
        _sb_insert.AppendLine("             ,	@blkf_lastname_2			");
        _sb_insert.AppendLine("             ,	@blkf_document_type			");
        _sb_insert.AppendLine("             ,	@blkf_document				");
        _sb_insert.AppendLine("             ,	@bklf_exclusion_date		");
        _sb_insert.AppendLine("             ,	@bklf_reason_type			");
        _sb_insert.AppendLine("             ,	@bklf_reason_description	");
        _sb_insert.AppendLine("             ,	@bklf_exclusion_duration	");
        _sb_insert.AppendLine("             ,	@bklf_origin				");
        _sb_insert.AppendLine("             ,	@blkf_reference				");
        _sb_insert.AppendLine("             ,	@blkf_id_type				");
        _sb_insert.AppendLine("             ,	@blkf_birth_date			");
        _sb_insert.AppendLine("             ,	@blkf_address				");
        _sb_insert.AppendLine("             ,	@blkf_city					");
        _sb_insert.AppendLine("             ,	@blkf_state					");
        _sb_insert.AppendLine("             ,	@blkf_zip					");
        _sb_insert.AppendLine("             ,	@blkf_gender				");
        _sb_insert.AppendLine("             ,	@blkf_exclusion_date_end	");
        _sb_insert.AppendLine("                 )                           ");

        // An empty list still reaches the commit, which leaves the table with no SCJ rows at all.
        foreach (BarredListISCJ barredItem in barredList)
        {
          //Split name and middle name
          try
          {
            // A new command is built for each item because the parameters are added on every pass;
            // reusing one command would add a second set of parameters with the same names.
            using (SqlCommand _sql_cmd_insert = new SqlCommand(_sb_insert.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              // With single spaces between words, the first word becomes the first name and the
              // second word the middle name, and later words are not stored; for example "A B C"
              // gives first name A and middle name B. A null name throws here, and the general
              // catch below treats it as a failed item.
              String[] _nameArray = barredItem.name.Trim().Split(new char[] { ' ' });
              String   _firstname = _nameArray[0].Trim();
              String   _middlename = String.Empty;

              if (barredItem.name.Split(new char[] { ' ' }).Length > 1)
                _middlename = barredItem.name.Split(new char[] { ' ' })[1].Trim();
              
              _sql_cmd_insert.Parameters.Add("@blkf_name", SqlDbType.NVarChar).Value                = _firstname;
              _sql_cmd_insert.Parameters.Add("@blkf_middle_name", SqlDbType.NVarChar).Value         = _middlename;
              _sql_cmd_insert.Parameters.Add("@blkf_lastname_1", SqlDbType.NVarChar).Value          = barredItem.last_name;
              _sql_cmd_insert.Parameters.Add("@blkf_lastname_2", SqlDbType.NVarChar).Value          = barredItem.second_last_name;
              _sql_cmd_insert.Parameters.Add("@blkf_document_type", SqlDbType.SmallInt).Value      = _BLACKLIST_DOC_TYPE_OFICIO;
              // The item's run value is stored as the document number, under the fixed document
              // type 51.
              _sql_cmd_insert.Parameters.Add("@blkf_document", SqlDbType.NVarChar).Value            = barredItem.run;
              // Each row gets today's date with the time removed as its exclusion date.
              _sql_cmd_insert.Parameters.Add("@bklf_exclusion_date", SqlDbType.DateTime).Value      = DateTime.Now.Date;
              _sql_cmd_insert.Parameters.Add("@bklf_reason_type", SqlDbType.SmallInt).Value         = _BLACKLIST_EXCLUSION_REASON_TYPE_SCJ;
              _sql_cmd_insert.Parameters.Add("@bklf_reason_description", SqlDbType.NVarChar).Value  = _BLACKLIST_REASON_SCJ;
              _sql_cmd_insert.Parameters.Add("@bklf_exclusion_duration", SqlDbType.Int).Value       = _BLACKLIST_EXCLUSION_DURATION_SCJ;
              _sql_cmd_insert.Parameters.Add("@bklf_origin", SqlDbType.Int).Value                   = _BLACKLIST_IMPORTED_ORIGEN;
              _sql_cmd_insert.Parameters.Add("@blkf_reference", SqlDbType.NVarChar).Value           = string.Empty;
              _sql_cmd_insert.Parameters.Add("@blkf_id_type", SqlDbType.SmallInt).Value             = _blacklist_type;
              // Birth date, address, city, state, zip, gender and exclusion end date are all
              // written as SQL NULL.
              _sql_cmd_insert.Parameters.Add("@blkf_birth_date", SqlDbType.DateTime).Value          = DBNull.Value;
              _sql_cmd_insert.Parameters.Add("@blkf_address", SqlDbType.NVarChar).Value             = DBNull.Value;
              _sql_cmd_insert.Parameters.Add("@blkf_city", SqlDbType.NVarChar).Value                = DBNull.Value;
              _sql_cmd_insert.Parameters.Add("@blkf_state", SqlDbType.NVarChar).Value               = DBNull.Value;
              _sql_cmd_insert.Parameters.Add("@blkf_zip", SqlDbType.NVarChar).Value                 = DBNull.Value;
              _sql_cmd_insert.Parameters.Add("@blkf_gender", SqlDbType.NVarChar).Value              = DBNull.Value;
              _sql_cmd_insert.Parameters.Add("@blkf_exclusion_date_end", SqlDbType.DateTime).Value  = DBNull.Value;

              _sql_cmd_insert.ExecuteNonQuery();
            }

          }
          catch (SqlException _sql_ex)
          {
            // A failed item is logged and _success_import is set to true, and the loop continues
            // so that every remaining item is still attempted; a true flag forces the rollback
            // after the loop. The exception is rethrown instead, ending the import early, when the
            // transaction's connection is null or WGDB.ConnectionState is not Open.
            Log.Exception(_sql_ex);
            _success_import = true;
            if (_db_trx.SqlTransaction.Connection == null || WGDB.ConnectionState != System.Data.ConnectionState.Open) 
            {
              throw;
            }
            continue;
          }
          catch (Exception _ex)
          {
            // Handles non-SQL failures, such as a null name, in the same way as SQL errors.
            Log.Exception(_ex);
            _success_import = true;
            if (_db_trx.SqlTransaction.Connection == null || WGDB.ConnectionState != System.Data.ConnectionState.Open)
            {
              throw;
            }
            continue;
          }

        }
        if (_success_import)
        {
          _db_trx.Rollback();
          return false;
        }
        _db_trx.Commit();
        return true;
      }
    }

    /// <summary>
    /// Runs in its own DB_TRX, separate from the import transaction. Any exception is logged and
    /// swallowed, and 0 is returned in that case as well as when no matching row exists.
    /// </summary>
    private int GetBarredListType()
    {
      int _barredList_type = 0;
      try
      {
        using (DB_TRX _db_trx = new DB_TRX()) 
        {
          StringBuilder _sb_get_blacklist_type = new StringBuilder();
          using (SqlCommand _sql_get_blacklist_type = new SqlCommand("SELECT bklt_id_type FROM blacklist_file_imported_type WHERE bklt_name = 'SCJ'",
                                                                                  _db_trx.SqlTransaction.Connection,
                                                                                  _db_trx.SqlTransaction))
          {
            using (SqlDataReader _sql_reader_blacklist_type = _sql_get_blacklist_type.ExecuteReader())
            {
              if (_sql_reader_blacklist_type.Read())
              {
                _barredList_type = _sql_reader_blacklist_type[0] == DBNull.Value ? 0 : (int)_sql_reader_blacklist_type[0];
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _barredList_type;
    }
  }
}
