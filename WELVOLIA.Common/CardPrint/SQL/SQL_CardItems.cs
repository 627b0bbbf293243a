/*
 * Builds the T-SQL text for reading and writing CARD_ITEMS rows, which link card templates to the
 * items that use them. Each method only returns a string. The caller creates the command and binds
 * every @p parameter named in it, because SQL Server rejects a batch that references an undeclared
 * parameter even in a branch that does not run. The upsert finds its row by card type plus item
 * id, so repeated calls for the same type and item update one row instead of adding more. The
 * delete by template id pairs with the template delete in SQL_CardTemplates.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.Utilities.Extensions;
using WELVOLIA.Common.CardPrint.DTO;

namespace WELVOLIA.Common.CardPrint.SQL
{
  public class SQL_CardItems
  {
    public static String SQL_InsertOrUpdateItemCard()
    {
      StringBuilder _sql = new StringBuilder();


      _sql.AppendLine(" IF NOT EXISTS (SELECT 1 FROM CARD_ITEMS WHERE CI_CARD_TYPE = @pCardType AND CI_ITEM_ID = @pItemId)  ");
      _sql.AppendLine("    BEGIN                                                                                            ");
      _sql.AppendLine("       INSERT INTO   CARD_ITEMS	                                                                     ");
      _sql.AppendLine("                   ( CI_CARD_TEMPLATE_ID	                                                           ");
      _sql.AppendLine("                   , CI_CARD_TYPE			                                                               ");
      _sql.AppendLine("                   , CI_ITEM_ID			                                                                 ");
      _sql.AppendLine("                   , CI_CREATION_DATE		                                                             ");
      _sql.AppendLine("                   , CI_LAST_UPDATE_DATE )                                                           ");
      _sql.AppendLine("            VALUES					                                                                           ");
      _sql.AppendLine("                   ( @pCardTemplateId	                                                               ");
      _sql.AppendLine("                   , @pCardType			                                                                 ");
      _sql.AppendLine("                   , @pItemId			                                                                   ");
      _sql.AppendLine("                   , @pCreationDate		                                                               ");
      _sql.AppendLine("                   , @pLastUpdateDate )                                                              ");
      _sql.AppendLine("    END                                                                                              ");
      _sql.AppendLine(" ELSE                                                                                                ");
      _sql.AppendLine("    BEGIN                                                                                            ");
      // The update leaves CI_CREATION_DATE untouched, so a row keeps the date from its first
      // insert. The type and item cannot change here because they are the lookup key.
      _sql.AppendLine("      UPDATE   CARD_ITEMS                                                                            ");
      _sql.AppendLine("         SET   CI_CARD_TEMPLATE_ID = @pCardTemplateId                                                ");
      _sql.AppendLine("             , CI_LAST_UPDATE_DATE = @pLastUpdateDate                                                ");
      _sql.AppendLine("       WHERE   CI_CARD_TYPE = @pCardType                                                             ");
      _sql.AppendLine("         AND   CI_ITEM_ID = @pItemId                                                                 ");
      _sql.AppendLine(" END                                                                                                 ");

      return _sql.ToString();
    }

    /// <summary>
    /// Returns every row with no filter and no ORDER BY, so the row order is whatever the server
    /// yields. The columns come in the same order as the CardItemDTO properties.
    /// </summary>
    public static String SQL_GetAllCardItems()
    {
      StringBuilder _sql = new StringBuilder();

      _sql.AppendLine(" SELECT   CI_ID               ");
      _sql.AppendLine("        , CI_CARD_TEMPLATE_ID ");
      _sql.AppendLine("        , CI_CARD_TYPE        ");
      _sql.AppendLine("        , CI_ITEM_ID          ");
      _sql.AppendLine("        , CI_CREATION_DATE    ");
      _sql.AppendLine("        , CI_LAST_UPDATE_DATE ");
      _sql.AppendLine("   FROM   CARD_ITEMS          ");

      return _sql.ToString();
    }

    public static String SQL_GetIsAssignedTemplate()
    {
      StringBuilder _sql = new StringBuilder();

      // This branch runs when no row references the template at all.
      _sql.AppendLine(" IF NOT EXISTS (SELECT 1 FROM CARD_ITEMS WHERE CI_CARD_TEMPLATE_ID = @pTemplateId) ");
      _sql.AppendLine("    BEGIN                                                                          ");
      _sql.AppendLine("      SELECT @pNotAssigned                                                         ");
      _sql.AppendLine("    END                                                                            ");
      _sql.AppendLine(" ELSE                                                                              ");
      _sql.AppendLine("    BEGIN	                                                                         ");
      // This check runs before the non-default case, so a template that is both a staff or level
      // default and used by ordinary items reports the default marker. Example: rows (staff,
      // @pStaffDefault) and (staff, 42) for one template give @pAssignedInDefault.
      _sql.AppendLine("      IF EXISTS ( SELECT   1                                                       ");
      _sql.AppendLine("                    FROM   CARD_ITEMS                                              ");
      _sql.AppendLine("		                  WHERE   CI_CARD_TEMPLATE_ID = @pTemplateId                      ");
      _sql.AppendLine("		                  	AND ( (CI_CARD_TYPE = @pStaffType                             ");
      _sql.AppendLine("		                  	AND    CI_ITEM_ID   = @pStaffDefault )                        ");
      _sql.AppendLine("		                  	 OR (  CI_CARD_TYPE = @pLevelType                             ");
      _sql.AppendLine("		                  	AND    CI_ITEM_ID   = @pLevelDefault )                        ");
      _sql.AppendLine("		                  	 OR    CI_CARD_TYPE = @pOnlyEncode ))                         ");
      _sql.AppendLine("        BEGIN                                                                      ");
      _sql.AppendLine("          SELECT @pAssignedInDefault                                               ");
      _sql.AppendLine("        END                                                                        ");
      _sql.AppendLine("      ELSE                                                                         ");
      _sql.AppendLine("        BEGIN                                                                      ");
      // Reached only when the template has rows but none is a default or only-encode link. If all
      // those rows have a card type other than the three passed in, neither branch selects
      // anything and the batch returns no result set.
      _sql.AppendLine("      IF EXISTS ( SELECT   1                                                       ");
      _sql.AppendLine("                    FROM   CARD_ITEMS                                              ");
      _sql.AppendLine("		                  WHERE   CI_CARD_TEMPLATE_ID = @pTemplateId                      ");
      _sql.AppendLine("		                  	AND ( (CI_CARD_TYPE = @pStaffType                             ");
      _sql.AppendLine("		                  	AND    CI_ITEM_ID   <> @pStaffDefault )                       ");
      _sql.AppendLine("		                  	 OR (  CI_CARD_TYPE = @pLevelType                             ");
      _sql.AppendLine("		                  	AND    CI_ITEM_ID   <> @pLevelDefault )                       ");
      _sql.AppendLine("		                  	 OR    CI_CARD_TYPE = @pOnlyEncode ))                         ");
      _sql.AppendLine("            BEGIN                                                                  ");
      _sql.AppendLine("              SELECT @pAssignedInNoDefault                                         ");
      _sql.AppendLine("            END                                                                    ");
      _sql.AppendLine("        END                                                                        ");
      _sql.AppendLine("    END                                                                            ");

      return _sql.ToString();
    }

    /// <summary>
    /// Removes every item link to the template in one statement; when no rows match, the statement
    /// still succeeds.
    /// </summary>
    public static String SQL_DeleteItemCardFromTemplateID()
    {
      StringBuilder _sql = new StringBuilder();
      _sql.AppendLine(" DELETE                                           ");
      _sql.AppendLine("   FROM   CARD_ITEMS                              ");
      _sql.AppendLine("  WHERE   CI_CARD_TEMPLATE_ID = @pCardTemplateID  ");
      return _sql.ToString();
    }

  }
}
