/*
 * Reads, writes and deletes card template rows through DB_TRX transactions. Each public method
 * without a transaction parameter opens its own DB_TRX, calls the overload that takes a
 * SqlTransaction, and calls Commit only when that overload returns true. MapperToBD fills the
 * command parameters for the insert-or-update query, and MapperToObject fills a DTO from one
 * reader row. DeleteCardTemplateAndRelatedItems puts CardPrintBusinessLogic's item delete and this
 * class's template delete into one shared transaction.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.CardPrint
{
  public class CardTemplatesBusinessLogic
  {
    /// <summary>
    /// If no row matches, this still returns true with an empty DTO. If several rows match, the
    /// last one wins.
    /// </summary>
    public bool GetCardTemplate(long CardTemplateId, out DTO.CardTemlplateDTO CardTemplate)
    {
      // Created before the try so the out parameter is always assigned, even when the query throws
      // and false is returned.
      CardTemplate = new DTO.CardTemlplateDTO();
      try
      {
        using (DB_TRX DB_Trx = new DB_TRX())
        {
          using (SqlCommand Command = new SqlCommand(SQL.SQL_CardTemplates.SQL_GetCardTemplate(), DB_Trx.SqlTransaction.Connection, DB_Trx.SqlTransaction))
          {
            Command.Parameters.Add("@pCardTemplateID", SqlDbType.BigInt).Value = CardTemplateId; using (SqlDataReader Reader = Command.ExecuteReader())
            {
              while(Reader.Read())
              {
                 // The mapper's result is ignored, so a row that fails partway still yields true,
                 // with only the fields set before the failure filled in.
                 MapperToObject(CardTemplate, Reader);
              }
            }
          }
        }
        return true;
      }
      catch(Exception E)
      {
        Log.Exception(E);
      }
      return false;
    }

    public bool InsertOrUpdateCardTemplate(DTO.CardTemlplateDTO CardTemlplate)
    {
      // There is no try here, so an exception from opening the DB_TRX or from Commit reaches the
      // caller. A false from the inner overload leaves the using block without calling Commit.
      using (DB_TRX DB_Trx = new DB_TRX())
      {
        if (!InsertOrUpdateCardTemplate(CardTemlplate, DB_Trx.SqlTransaction))
        {
          return false;
        }

        DB_Trx.Commit();
      }
      return true;
    }

    public bool InsertOrUpdateCardTemplate(DTO.CardTemlplateDTO CardTemlplate, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand SqlCmd = new SqlCommand(SQL.SQL_CardTemplates.SQL_InsertOrUpdateTemplate(), SqlTrx.Connection, SqlTrx))
        {
          MapperToBD(CardTemlplate, SqlCmd);

          // Zero affected rows still counts as success, and only more than one row returns false.
          if (SqlCmd.ExecuteNonQuery() > 1)
          {
            return false;
          }
        }
        return true;
      }
      catch (Exception E)
      {
        Log.Exception(E);
      }
      return false;
    }

    /// <summary>
    /// Items and template are deleted in one DB_TRX, so a failure deleting the template also
    /// keeps the items.
    /// </summary>
    public bool DeleteCardTemplateAndRelatedItems(long TemplateID)
    {
      CardPrintBusinessLogic BLLogic = new CardPrintBusinessLogic();
      using (DB_TRX DB_Trx = new DB_TRX())
      {
        // Items go first, through the overload that takes this transaction and does not commit, so
        // the only commit is the one below.
        if (!BLLogic.DeleteItemCardFromTemplateID(TemplateID, DB_Trx.SqlTransaction))
        {
          return false;
        }

        if(!DeleteCardTemplate(TemplateID, DB_Trx.SqlTransaction))
        {
          return false;
        }

        DB_Trx.Commit();
      }
      return true;
    }

    public bool DeleteCardTemplate(long TemplateID)
    {
      using (DB_TRX DB_Trx = new DB_TRX())
      {
        if (!DeleteCardTemplate(TemplateID, DB_Trx.SqlTransaction))
        {
          return false;
        }

        DB_Trx.Commit();
      }
      return true;
    }

    public bool DeleteCardTemplate(long TemplateID, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand SqlCmd = new SqlCommand(SQL.SQL_CardTemplates.SQL_GetDeleteTemplate(), SqlTrx.Connection, SqlTrx))
        {
          SqlCmd.Parameters.Add("@pCardTemplateID", SqlDbType.BigInt).Value = TemplateID;

          // Deleting an id that matches no row affects zero rows and still returns true.
          if (SqlCmd.ExecuteNonQuery() > 1)
          {
            return false;
          }
        }
        return true;
      }
      catch (Exception E)
      {
        Log.Exception(E);
      }
      return false;
    }

    private bool MapperToBD(DTO.CardTemlplateDTO Object, SqlCommand SqlCmd)
    {
      try
      {
        // Clearing first means that reusing the same command never leaves duplicate parameter
        // names.
        SqlCmd.Parameters.Clear();

        SqlCmd.Parameters.Add("@pCardTemplateID", SqlDbType.BigInt).Value = Object.ID;
        SqlCmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = Object.Name;
        SqlCmd.Parameters.Add("@pFileExtension", SqlDbType.NVarChar).Value = Object.FileExtension;
        SqlCmd.Parameters.Add("@pCardTemplate", SqlDbType.VarBinary).Value = Object.Template;
        // Both dates are set to the current database time, so an update also overwrites the
        // creation date passed to the query.
        SqlCmd.Parameters.Add("@pCreationDate", SqlDbType.DateTime).Value = Bralavia.Database.WGDB.Now;
        SqlCmd.Parameters.Add("@pLastUpdateDate", SqlDbType.DateTime).Value = Bralavia.Database.WGDB.Now;

        return true;
      }
      catch (Exception Ex)
      {
        Log.Exception(Ex);
      }
      return false;
    }

    private bool MapperToObject(DTO.CardTemlplateDTO Object, SqlDataReader Reader)
    {
      try
      {
        // Fields are set in column order, so a failure leaves the earlier fields filled and the
        // later ones at their defaults.
        Object.ID = Reader.GetInt64(Reader.GetOrdinal("CT_CARD_TEMPLATE_ID"));
        Object.Name = Reader.GetString(Reader.GetOrdinal("CT_NAME"));
        Object.FileExtension = Reader.GetString(Reader.GetOrdinal("CT_FILE_EXTENSION"));
        // The explicit SqlBinary-to-byte[] conversion throws on a NULL column. The mapper then
        // returns false with ID, Name and FileExtension set, but the template and both dates
        // unset.
        Object.Template = (byte[])Reader.GetSqlBinary(Reader.GetOrdinal("CT_TEMPLATE"));
        Object.CreationTime = Reader.GetDateTime(Reader.GetOrdinal("CT_CREATION_DATE"));
        Object.LastUpdateDate = Reader.GetDateTime(Reader.GetOrdinal("CT_LAST_UPDATE_DATE"));
        return true;
      }
      catch (Exception Ex)
      {
        Log.Exception(Ex);
      }
      return false;
    }
  }
}
