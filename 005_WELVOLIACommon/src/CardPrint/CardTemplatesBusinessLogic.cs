/*
 * Reads, saves and deletes rows of CARD_TEMPLATES, each holding a named template file as binary
 * data with its file extension. Save and delete come in overload pairs. One overload opens a
 * DB_TRX and commits after the transactional overload succeeds. The other runs on the caller's
 * SqlTransaction, so several steps can share one transaction. Commands take their text from
 * SQL_CardTemplates, and the private mappers translate between CardTemlplateDTO and SQL parameters
 * or reader columns. Exceptions inside the try blocks are logged and turned into a false return.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using WELVOLIA.Common.CardPrint;
using WELVOLIA.Common.CardPrint.DTO;
using WELVOLIA.Common.CardPrint.SQL;

namespace WELVOLIA.Common.CardPrint
{
  public class CardTemplatesBusinessLogic
  {
    #region CardTemplates

    /// <summary>
    /// Retrieve a Card template from DB
    /// </summary>
    public Boolean GetCardTemplate(Int64 CardTemplateId, out CardTemlplateDTO CardTemplate )
    {
      CardTemplate = new CardTemlplateDTO();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {

          using (SqlCommand _cmd = new SqlCommand(SQL_CardTemplates.SQL_GetCardTemplate(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pCardTemplateID", SqlDbType.BigInt).Value = CardTemplateId;

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              // Each row overwrites the same DTO. If no row matches, the DTO keeps its constructor
              // ID of -1 and the method still returns true, so callers check the ID to see whether
              // a template was found.
              while (_reader.Read())
              {
                MapperToObject(CardTemplate, _reader);
              }

            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Saves a card template to DB
    /// </summary>
    public Boolean InsertOrUpdateCardTemplate(CardTemlplateDTO CardTemlplate)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {

        // Commit runs only when the transactional overload returned true.
        if (!InsertOrUpdateCardTemplate(CardTemlplate, _db_trx.SqlTransaction))
        {
          return false;
        }
        
        _db_trx.Commit(); 
      }

      return true;
    }
  
    /// <summary>
    /// Saves a card template to DB using transaction 
    /// </summary>
    public Boolean InsertOrUpdateCardTemplate(CardTemlplateDTO CardTemlplate, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(SQL_CardTemplates.SQL_InsertOrUpdateTemplate(), SqlTrx.Connection, SqlTrx))
        {
          MapperToBD(CardTemlplate, _cmd);

          // An ID that matches no row, such as the default -1, makes the SQL insert a new row.
          // More than one affected row counts as failure.
          if (_cmd.ExecuteNonQuery() > 1)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }


    /// <summary>
    /// Delete Card Template and its related card items
    /// </summary>
    public Boolean DeleteCardTemplateAndRelatedItems(Int64 TemplateID)
    {
      // The items are deleted in this same transaction, so they stay if the later template
      // delete fails and this transaction is rolled back.
      CardPrintBusinessLogic _card_print = new CardPrintBusinessLogic();

      using (DB_TRX _db_trx = new DB_TRX())
      {

        // Items go first, inside the same transaction as the template delete.
        if (!_card_print.DeleteItemCardFromTemplateID(TemplateID, _db_trx.SqlTransaction))
        {
          return false;
        }

        if (!DeleteCardTemplate(TemplateID, _db_trx.SqlTransaction))
        {
          return false;
        }
       
        _db_trx.Commit();
      }

      return true;
    }

    /// <summary>
    /// Delete Card Template
    /// </summary>
    public Boolean DeleteCardTemplate(Int64 TemplateID)
    {

      using (DB_TRX _db_trx = new DB_TRX())
      {

        if (!DeleteCardTemplate(TemplateID, _db_trx.SqlTransaction))
        {
          return false;
        }

        _db_trx.Commit();
      }

      return true;
    }

    public Boolean DeleteCardTemplate(Int64 TemplateID, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(SQL_CardTemplates.SQL_GetDeleteTemplate(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCardTemplateID", SqlDbType.BigInt).Value = TemplateID;

          // Deleting zero rows, for an unknown ID, still returns true; only more than one affected
          // row is a failure.
          if (_cmd.ExecuteNonQuery() > 1)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Map a CardTemplate object to be saved on DB
    /// </summary>
    private Boolean MapperToBD(CardTemlplateDTO Object, SqlCommand SqlCmd)
    {
      try
      {
        SqlCmd.Parameters.Clear();

        // The ID only selects insert or update in the SQL. The insert branch doesn't write it, so
        // a new row's ID doesn't come from here.
        SqlCmd.Parameters.Add("@pCardTemplateID", SqlDbType.BigInt).Value = Object.ID;
        SqlCmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = Object.Name;
        SqlCmd.Parameters.Add("@pFileExtension", SqlDbType.NVarChar).Value = Object.FileExtension;
        SqlCmd.Parameters.Add("@pCardTemplate", SqlDbType.VarBinary).Value = Object.Template;
        // Both dates are set to WGDB.Now, and the update branch writes both, so saving an existing
        // template also resets its creation date.
        SqlCmd.Parameters.Add("@pCreationDate", SqlDbType.DateTime).Value = WGDB.Now;
        SqlCmd.Parameters.Add("@pLastUpdateDate", SqlDbType.DateTime).Value = WGDB.Now;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Map a CardTemplate DTO object to be returned as a DTO
    /// </summary>
    private Boolean MapperToObject(CardTemlplateDTO Object, SqlDataReader Reader)
    {
      try
      {
        Object.ID = Reader.GetInt64(Reader.GetOrdinal("CT_CARD_TEMPLATE_ID"));
        Object.Name = Reader.GetString(Reader.GetOrdinal("CT_NAME"));
        Object.FileExtension = Reader.GetString(Reader.GetOrdinal("CT_FILE_EXTENSION"));
        // CT_TEMPLATE is read as SqlBinary and converted to the byte array holding the template
        // file. CreationTime takes CT_CREATION_DATE.
        Object.Template = (Byte[])Reader.GetSqlBinary(Reader.GetOrdinal("CT_TEMPLATE"));
        Object.CreationTime = Reader.GetDateTime(Reader.GetOrdinal("CT_CREATION_DATE"));
        Object.LastUpdateDate = Reader.GetDateTime(Reader.GetOrdinal("CT_LAST_UPDATE_DATE"));

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }
    #endregion
  }
}
