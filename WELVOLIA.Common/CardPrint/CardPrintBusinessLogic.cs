/*
 * Reads card templates and card items from the database into DTOs and writes card items back. Each
 * public method returns true on success, or logs the exception and returns false. Methods that
 * open their own DB_TRX run their SQL inside it, and the ones that change data commit only after
 * every step succeeds. The overloads that take a SqlTransaction leave committing to the caller.
 * Rows are mapped by MapperToObjectForCombos and MapperToObject and parameters are bound by
 * MapperToBD, with a template id of -1 standing for a database NULL in both directions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Constants.Legacy.CardPrint;

namespace WELVOLIA.Common.CardPrint
{
  public class CardPrintBusinessLogic
  {
    public bool GetAllCardTemplatesForCombos(out List<DTO.CardTemlplateDTO> CardTemplates)
    {
      DTO.CardTemlplateDTO CardItem = new DTO.CardTemlplateDTO();
      CardTemplates = new List<DTO.CardTemlplateDTO>();
      try
      {
        // The first entry is a placeholder with ID -1 and an empty name, added before any query
        // runs, so it is in the list even when the read fails; database rows follow in reader
        // order.
        CardItem.ID = -1;
        CardItem.Name = String.Empty;
        CardTemplates.Add(CardItem);
        using (DB_TRX DB_Trx = new DB_TRX())
        {
          using (SqlCommand Command = new SqlCommand(SQL.SQL_CardTemplates.SQL_GetAllCardTemplatesForCombos(), DB_Trx.SqlTransaction.Connection, DB_Trx.SqlTransaction))
          {
            using (SqlDataReader Reader = Command.ExecuteReader())
            {
              while (Reader.Read())
              {
                DTO.CardTemlplateDTO NewCardItem = new DTO.CardTemlplateDTO();

                MapperToObjectForCombos(NewCardItem, Reader);
                CardTemplates.Add(NewCardItem);
              }
            }
          }
        }
        return true;
        }
      catch(Exception E)
      {
        // A failure part way through the read returns false with the rows read so far still in
        // CardTemplates.
        Log.Exception(E);
      }
      return false;
    }

    /// <summary>
    /// Reads CT_CARD_TEMPLATE_ID as a 64-bit integer and CT_NAME as a string from the current row;
    /// a NULL or a column of another type throws, which is logged and turns into false.
    /// </summary>
    private bool MapperToObjectForCombos(DTO.CardTemlplateDTO Object, SqlDataReader Reader)
    {
      try
      {
        Object.ID = Reader.GetInt64(Reader.GetOrdinal("CT_CARD_TEMPLATE_ID"));
        Object.Name = Reader.GetString(Reader.GetOrdinal("CT_NAME"));
        return true;
      }
      catch (Exception Ex)
      {
        Log.Exception(Ex);
      }
      return false;
    }
    
    /// <summary>
    /// Writes all items in one transaction and commits only when every item succeeds; the first
    /// failing item stops the loop and returns false before Commit is reached. An empty list
    /// commits an empty transaction and returns true.
    /// </summary>
    public bool InsertItemCards(List<DTO.CardItemDTO> CardItems)
    {
      try
      {
        using (DB_TRX DB_Trx = new DB_TRX())
        {
          foreach (DTO.CardItemDTO CardItem in CardItems)
          {
            if (!InsertItemCard(CardItem, DB_Trx.SqlTransaction))
            {
              return false;
            }
          }

          DB_Trx.Commit();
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
    /// Runs the insert-or-update statement on the caller's transaction without committing. Zero or
    /// one affected row counts as success, while more than one returns false.
    /// </summary>
    public bool InsertItemCard(DTO.CardItemDTO CardItem, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand SqlCmd = new SqlCommand(SQL.SQL_CardItems.SQL_InsertOrUpdateItemCard(), SqlTrx.Connection, SqlTrx))
        {
          MapperToBD(CardItem, SqlCmd);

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
    /// Loads every card item through MapperToObject; on an exception the items read so far stay in
    /// CardItems and false is returned.
    /// </summary>
    public bool GetAllCardItems(out List<DTO.CardItemDTO> CardItems)
    {
      CardItems = new List<DTO.CardItemDTO>();
      try
      {
        using (DB_TRX DB_Trx = new DB_TRX())
        {
          using (SqlCommand Command = new SqlCommand(SQL.SQL_CardItems.SQL_GetAllCardItems(), DB_Trx.SqlTransaction.Connection, DB_Trx.SqlTransaction))
          {
            using (SqlDataReader Reader = Command.ExecuteReader())
            {
              while (Reader.Read())
              {
                DTO.CardItemDTO NewCardItem= new DTO.CardItemDTO();

                MapperToObject(NewCardItem, Reader);
                CardItems.Add(NewCardItem);
              }
            }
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
    /// The first column of the first row is cast to LevelAssignedCard, so a NULL or a value of
    /// another boxed type makes the cast throw, which is logged and leaves the default value with a
    /// false result.
    /// </summary>
    public bool IsCardAssigned(long TemplateID, out LevelAssignedCard LevelAssigmenet)
    {
      LevelAssigmenet = default(LevelAssignedCard);
      try
      {
        using (DB_TRX DB_Trx = new DB_TRX())
        {
          using (SqlCommand Command = new SqlCommand(SQL.SQL_CardItems.SQL_GetIsAssignedTemplate(), DB_Trx.SqlTransaction.Connection, DB_Trx.SqlTransaction))
          {
            Command.Parameters.Add("@pTemplateId", SqlDbType.BigInt).Value = TemplateID;
            Command.Parameters.Add("@pStaffType", SqlDbType.Int).Value = 0;
            Command.Parameters.Add("@pStaffDefault", SqlDbType.BigInt).Value = 0L;
            Command.Parameters.Add("@pLevelType", SqlDbType.Int).Value = 1;
            Command.Parameters.Add("@pLevelDefault", SqlDbType.BigInt).Value = 0L;
            Command.Parameters.Add("@pOnlyEncode", SqlDbType.Int).Value = 2;
            Command.Parameters.Add("@pNotAssigned", SqlDbType.Int).Value = 1;
            Command.Parameters.Add("@pAssignedInDefault", SqlDbType.Int).Value = 2;
            Command.Parameters.Add("@pAssignedInNoDefault", SqlDbType.Int).Value = 3;

            LevelAssigmenet = (LevelAssignedCard)Command.ExecuteScalar();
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
    /// Wraps the transactional overload in its own DB_TRX and commits only if the delete succeeded.
    /// It has no catch of its own, so an exception from creating or committing the transaction
    /// reaches the caller.
    /// </summary>
    public bool DeleteItemCardFromTemplateID(long TemplateID)
    {
      using (DB_TRX DB_Trx = new DB_TRX())
      {
        if (!DeleteItemCardFromTemplateID(TemplateID, DB_Trx.SqlTransaction))
        {
          return false;
        }

        DB_Trx.Commit();
      }
      return true;
    }

    /// <summary>
    /// Deletes on the caller's transaction without committing; the affected row count is ignored,
    /// so deleting zero rows still returns true.
    /// </summary>
    public bool DeleteItemCardFromTemplateID(long TemplateID, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand SqlCmd = new SqlCommand(SQL.SQL_CardItems.SQL_DeleteItemCardFromTemplateID(), SqlTrx.Connection, SqlTrx))
        {
          SqlCmd.Parameters.Add("@pCardTemplateID", SqlDbType.BigInt).Value = TemplateID;

          // The template id is not unique in CARD_ITEMS, so any number of linked items may be
          // deleted.
          SqlCmd.ExecuteNonQuery();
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
    /// Fills a card item from the current row. A NULL CI_CARD_TEMPLATE_ID becomes -1, which
    /// MapperToBD turns back into a NULL parameter. A NULL CI_ITEM_ID leaves ItemId at the value
    /// the DTO already holds. CI_CARD_TYPE is read as an int and cast to CardType with no range
    /// check.
    /// </summary>
    private bool MapperToObject(DTO.CardItemDTO Object, SqlDataReader Reader)
    {
      try
      {
        Object.ID = Reader.GetInt64(Reader.GetOrdinal("CI_ID"));
        if (!Reader.IsDBNull(Reader.GetOrdinal("CI_CARD_TEMPLATE_ID")))
        {
          Object.CardTempleteID = Reader.GetInt64(Reader.GetOrdinal("CI_CARD_TEMPLATE_ID"));
        }
        else
        {
          Object.CardTempleteID = -1;
        }

        Object.CardType = (CardType)Reader.GetInt32(Reader.GetOrdinal("CI_CARD_TYPE"));
        if (!Reader.IsDBNull(Reader.GetOrdinal("CI_ITEM_ID")))
        {
          Object.ItemId = Reader.GetInt64(Reader.GetOrdinal("CI_ITEM_ID"));
        }
        Object.CreationDate = Reader.GetDateTime(Reader.GetOrdinal("CI_CREATION_DATE"));
        Object.LastUpdateDate = Reader.GetDateTime(Reader.GetOrdinal("CI_LAST_UPDATE_DATE"));
        return true;
      }
      catch (Exception Ex)
      {
        Log.Exception(Ex);
      }
      return false;
    }

    /// <summary>
    /// Clears any existing parameters first so the same command can be bound again. A template id
    /// of -1 goes out as SqlInt64.Null. The creation date comes from WGDB.Now, not from the DTO,
    /// and the last update date is taken from the DTO as it is.
    /// </summary>
    private bool MapperToBD(DTO.CardItemDTO Object, SqlCommand SqlCmd)
    {
      try
      {
        SqlCmd.Parameters.Clear();

        SqlCmd.Parameters.Add("@pCardTemplateId", SqlDbType.BigInt).Value = (Object.CardTempleteID == -1 ? (SqlInt64)SqlInt64.Null : Object.CardTempleteID);
        SqlCmd.Parameters.Add("@pCardType", SqlDbType.BigInt).Value = Object.CardType;
        SqlCmd.Parameters.Add("@pItemId", SqlDbType.BigInt).Value = Object.ItemId;
        SqlCmd.Parameters.Add("@pCreationDate", SqlDbType.DateTime).Value = Bralavia.Database.WGDB.Now;
        SqlCmd.Parameters.Add("@pLastUpdateDate", SqlDbType.DateTime).Value = Object.LastUpdateDate;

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
