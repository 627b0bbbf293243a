/*
 * Reads and writes card templates and card items in SQL Server, where each card item links a card
 * type and item id to a template. Each public method either opens its own DB_TRX or takes a
 * caller's SqlTransaction. It builds its SqlCommand from SQL_CardItems or SQL_CardTemplates text
 * and maps rows with private mappers. Errors inside the try blocks are logged through
 * Log.Exception and reported as a false return instead of being thrown. The out values are set
 * before the try, so callers get them even on failure. Write methods that own their transaction
 * call Commit only after every step has succeeded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using WELVOLIA.Common.CardPrint;
using WELVOLIA.Common.CardPrint.DTO;
using WELVOLIA.Common.CardPrint.SQL;

namespace WELVOLIA.Common.CardPrint
{
  public class CardPrintBusinessLogic
  {
    #region CommonEnums
    /// <summary>
    /// These numeric values are sent as SQL parameters and read back from CI_CARD_TYPE, so they
    /// must stay in step with the stored rows.
    /// </summary>
    public enum CardType
    {
      STAFF = 0,
      LEVEL = 1,
      ONLY_ENCODE = 2
    }

    #region LevelReservation
    
    /// <summary>
    /// Result codes of IsCardAssigned. NONE is the value left when the query fails. The other three
    /// are passed to the SQL as parameters, so the query returns one of them.
    /// </summary>
    public enum LevelAssignedCard
    {
      NONE              = 0,
      NO_ASSIGNED       = 1,
      ASSIGNED_DEFAULT  = 2,
      ASSIGNED_NO_DEFAULT = 3
    }

    public enum Levels
    {
      DEFAULT = 0,
      BASIC   = 1,
      MEDIUM  = 2,
      HIGH    = 3,
      PREMIUM = 4
    }

    #endregion

    #region PrintMode

    /// <summary>
    /// Print of cards mode
    /// </summary>
    public enum PrintMode
    {
      BASIC = 0,
      ADVANCED = 1,
    }

    #endregion

    #endregion

    #region CardTemplates

    /// <summary>
    /// Get all templates for the filling of the combo cards, only return name and id
    /// </summary>
    public Boolean GetAllCardTemplatesForCombos(out List<CardTemlplateDTO> CardTemplates)
    {
      CardTemlplateDTO _CardTemplate = new CardTemlplateDTO();
      CardTemplates = new List<CardTemlplateDTO>();    

      try
      {
        // The first entry is a placeholder with ID -1 and an empty name, so a combo can offer no
        // selection. Database rows follow in the name order the query gives.
        _CardTemplate.ID = -1;
        _CardTemplate.Name = String.Empty;
        CardTemplates.Add(_CardTemplate);

        // DB_TRX supplies the transaction and its connection; this read runs inside it and is not
        // committed.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(SQL_CardTemplates.SQL_GetAllCardTemplatesForCombos(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              while (_reader.Read())
              {
                // A new DTO per row is needed because the list holds references; reusing one
                // object would make every entry show the last row.
                _CardTemplate = new CardTemlplateDTO();
                MapperToObjectForCombos(_CardTemplate, _reader);
                CardTemplates.Add(_CardTemplate);
              }

            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // On failure the list keeps the placeholder and any rows read so far, and the method
        // returns false.
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Reads only the ID and name columns. Its bool result is not checked by the caller, so a row
    /// that fails to map is still added with whatever fields were set.
    /// </summary>
    private Boolean MapperToObjectForCombos(CardTemlplateDTO Object, SqlDataReader Reader)
    {
      try
      {
        Object.ID =  Reader.GetInt64(Reader.GetOrdinal("CT_CARD_TEMPLATE_ID"));
        Object.Name = Reader.GetString(Reader.GetOrdinal("CT_NAME"));
          
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }
    #endregion

    #region CardItems

    /// <summary>
    /// Save Card Items
    /// </summary>
    public Boolean InsertItemCards(List<CardItemDTO> CardItems)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // All items share one transaction. The loop stops at the first item that fails and
          // returns before Commit, so Commit runs only when every item was saved.
          foreach (CardItemDTO _Item in CardItems)
          {
            if (!InsertItemCard(_Item, _db_trx.SqlTransaction))
            {
              return false;
            }
                    
          }
          _db_trx.Commit();
        }

        return true;
      }
      catch (Exception _ex)
      {
        // An exception from any insert is logged here, and Commit is skipped.
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    ///  Insert Item Card with transactional DB
    /// </summary>
    public Boolean InsertItemCard(CardItemDTO CardItem, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(SQL_CardItems.SQL_InsertOrUpdateItemCard(), SqlTrx.Connection, SqlTrx))
        {
          // MapperToBD clears the parameter list first, so the command carries only this item's
          // values.
          MapperToBD(CardItem, _cmd);

          // The upsert touches one row, so more than one affected row counts as failure; 0 or 1
          // returns true.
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

    public Boolean GetAllCardItems(out List<CardItemDTO> CardItems)
    {
      CardItems = new List<CardItemDTO>();
      CardItemDTO _CardItemDTO;
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {

          using (SqlCommand _cmd = new SqlCommand(SQL_CardItems.SQL_GetAllCardItems(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {         

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              while (_reader.Read())
              {
                // Rows are mapped in the order SQL Server returns them, as the query has no ORDER
                // BY.
                _CardItemDTO = new CardItemDTO();
                MapperToObject(_CardItemDTO, _reader);
                CardItems.Add(_CardItemDTO);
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
    /// Return if template is assigned as
    /// 
    /// Comparative values
    /// @pNotAssigned = 1
    /// @pAssignedInDefault = 2
    /// @pAssignedInNoDefault = 3
    /// </summary>
    public Boolean IsCardAssigned(Int64 TemplateID, out LevelAssignedCard LevelAssigmenet)
    {
      LevelAssigmenet = LevelAssignedCard.NONE;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {

          using (SqlCommand _cmd = new SqlCommand(SQL_CardItems.SQL_GetIsAssignedTemplate(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // Staff and level defaults of 0 make an item id of 0 the default item, which the query
            // uses to tell ASSIGNED_DEFAULT from ASSIGNED_NO_DEFAULT.
            _cmd.Parameters.Add("@pTemplateId", SqlDbType.BigInt).Value = TemplateID;
            _cmd.Parameters.Add("@pStaffType", SqlDbType.Int).Value = CardType.STAFF;
            _cmd.Parameters.Add("@pStaffDefault", SqlDbType.BigInt).Value = 0;
            _cmd.Parameters.Add("@pLevelType", SqlDbType.Int).Value = CardType.LEVEL;
            _cmd.Parameters.Add("@pLevelDefault", SqlDbType.BigInt).Value = 0;
            _cmd.Parameters.Add("@pOnlyEncode", SqlDbType.Int).Value = CardType.ONLY_ENCODE;
            _cmd.Parameters.Add("@pNotAssigned", SqlDbType.Int).Value = LevelAssignedCard.NO_ASSIGNED;
            _cmd.Parameters.Add("@pAssignedInDefault", SqlDbType.Int).Value = LevelAssignedCard.ASSIGNED_DEFAULT;
            _cmd.Parameters.Add("@pAssignedInNoDefault", SqlDbType.Int).Value = LevelAssignedCard.ASSIGNED_NO_DEFAULT;

            // ExecuteScalar returns the single selected code. For example, a template linked only
            // to level item 5 yields 3, ASSIGNED_NO_DEFAULT. If no branch of the query selects a
            // row, the result is null and the cast throws. The method then logs and returns false
            // with LevelAssigmenet still NONE.
            LevelAssigmenet = (LevelAssignedCard)_cmd.ExecuteScalar();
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
    /// Method that deletes card items from the template assigned
    /// </summary>
    public Boolean DeleteItemCardFromTemplateID(Int64 TemplateID)
    {

      // Wraps the transactional overload in its own DB_TRX and commits only when the delete
      // reported success. This overload has no catch of its own, so an exception while opening
      // DB_TRX reaches the caller.
      using (DB_TRX _db_trx = new DB_TRX())
      {

        if (!DeleteItemCardFromTemplateID(TemplateID, _db_trx.SqlTransaction))
        {
          return false;
        }

        _db_trx.Commit(); }
      return true;
    }

    /// <summary>
    /// Method that deletes card items from the template assigned with trx
    /// </summary>
    public Boolean DeleteItemCardFromTemplateID(Int64 TemplateID, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(SQL_CardItems.SQL_DeleteItemCardFromTemplateID(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCardTemplateID", SqlDbType.BigInt).Value = TemplateID;

          // The template id is not unique in CARD_ITEMS, so any number of linked items may be
          // deleted.
          _cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    private Boolean MapperToObject(CardItemDTO Object, SqlDataReader Reader)
    {
      try
      {     
        Object.ID = Reader.GetInt64(Reader.GetOrdinal("CI_ID"));

        // A NULL template id becomes -1, the same marker MapperToBD turns back into SQL NULL, so
        // items without a template round-trip.
        if (!Reader.IsDBNull(Reader.GetOrdinal("CI_CARD_TEMPLATE_ID")))
        {
          Object.CardTempleteID = Reader.GetInt64(Reader.GetOrdinal("CI_CARD_TEMPLATE_ID"));
        }
        else
        {
          Object.CardTempleteID = -1;
        } 
  
        Object.CardType = (CardType)Reader.GetInt32(Reader.GetOrdinal("CI_CARD_TYPE"));  

        // A NULL item id leaves ItemId at its default of 0.
        if (!Reader.IsDBNull(Reader.GetOrdinal("CI_ITEM_ID")))
        {
          Object.ItemId = Reader.GetInt64(Reader.GetOrdinal("CI_ITEM_ID"));
        }

        Object.CreationDate = Reader.GetDateTime(Reader.GetOrdinal("CI_CREATION_DATE"));
        Object.LastUpdateDate = Reader.GetDateTime(Reader.GetOrdinal("CI_LAST_UPDATE_DATE"));

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    private Boolean MapperToBD(CardItemDTO Object, SqlCommand SqlCmd)
    {
      try
      {
        SqlCmd.Parameters.Clear();

        SqlCmd.Parameters.Add("@pCardTemplateId", SqlDbType.BigInt).Value = Object.CardTempleteID == -1 ? SqlInt64.Null : (SqlInt64)Object.CardTempleteID;
        SqlCmd.Parameters.Add("@pCardType", SqlDbType.BigInt).Value = Object.CardType;
        SqlCmd.Parameters.Add("@pItemId", SqlDbType.BigInt).Value = Object.ItemId;
        // The creation date is the WGDB.Now value. The update branch of the upsert ignores it, so
        // an existing item keeps its original creation date.
        SqlCmd.Parameters.Add("@pCreationDate", SqlDbType.DateTime).Value = WGDB.Now;
        // LastUpdateDate is written as the DTO holds it, not taken from WGDB.Now.
        SqlCmd.Parameters.Add("@pLastUpdateDate", SqlDbType.DateTime).Value = Object.LastUpdateDate;
        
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
