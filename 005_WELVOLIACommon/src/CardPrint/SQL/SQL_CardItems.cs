/*
 * Builds the T-SQL text for CARD_ITEMS used by CardPrintBusinessLogic. The statements are an
 * upsert keyed on card type and item id, a full select, an assignment check for a template, and a
 * delete by template id. Each method returns a fresh string with named @p parameters, and the
 * caller must add every parameter the text names before executing it. No values are concatenated
 * into the text, so all input arrives through SqlParameter objects.
 */
using System;
using System.Text;

namespace WELVOLIA.Common.CardPrint.SQL
{
  public class SQL_CardItems
  {
    /// <summary>
    /// Insert or update a card item
    /// </summary>
    public static String SQL_InsertOrUpdateItemCard()
    {
      StringBuilder _sb = new StringBuilder();

      // The existence test uses card type and item id, not CI_ID, so saving the same pair a second
      // time updates the row the first save created instead of adding another.
      _sb.AppendLine(" IF NOT EXISTS (SELECT 1 FROM CARD_ITEMS WHERE CI_CARD_TYPE = @pCardType AND CI_ITEM_ID = @pItemId)  ");
      _sb.AppendLine("    BEGIN                                                                                            ");
      _sb.AppendLine("       INSERT INTO   CARD_ITEMS	                                                                     ");
      _sb.AppendLine("                   ( CI_CARD_TEMPLATE_ID	                                                           ");
      _sb.AppendLine("                   , CI_CARD_TYPE			                                                               ");
      _sb.AppendLine("                   , CI_ITEM_ID			                                                                 ");
      _sb.AppendLine("                   , CI_CREATION_DATE		                                                             ");
      _sb.AppendLine("                   , CI_LAST_UPDATE_DATE )                                                           ");
      _sb.AppendLine("            VALUES				                                                                           ");
      // @pCardTemplateId arrives as NULL when the item has no template, because MapperToBD maps -1
      // to SQL NULL.
      _sb.AppendLine("                   ( @pCardTemplateId	                                                               ");
      _sb.AppendLine("                   , @pCardType		                                                                 ");
      _sb.AppendLine("                   , @pItemId		                                                                   ");
      _sb.AppendLine("                   , @pCreationDate		                                                               ");
      _sb.AppendLine("                   , @pLastUpdateDate )                                                              ");
      _sb.AppendLine("    END                                                                                              ");
      _sb.AppendLine(" ELSE                                                                                                ");
      _sb.AppendLine("    BEGIN                                                                                            ");
      // The update changes only the template link and the last update date. @pCreationDate is not
      // used in this branch, so the original creation date stays.
      _sb.AppendLine("      UPDATE   CARD_ITEMS                                                                            ");
      _sb.AppendLine("         SET   CI_CARD_TEMPLATE_ID = @pCardTemplateId                                                ");
      _sb.AppendLine("             , CI_LAST_UPDATE_DATE = @pLastUpdateDate                                                ");
      _sb.AppendLine("       WHERE   CI_CARD_TYPE = @pCardType                                                             ");
      _sb.AppendLine("         AND   CI_ITEM_ID = @pItemId                                                                 ");
      _sb.AppendLine(" END                                                                                                 ");

      return _sb.ToString();
    }

    public static String SQL_GetAllCardItems()
    {
      StringBuilder _sb = new StringBuilder();

      // No WHERE or ORDER BY: every item is returned, in whatever order the server chooses.
      _sb.AppendLine(" SELECT   CI_ID               ");
      _sb.AppendLine("        , CI_CARD_TEMPLATE_ID ");
      _sb.AppendLine("        , CI_CARD_TYPE        ");
      _sb.AppendLine("        , CI_ITEM_ID          ");
      _sb.AppendLine("        , CI_CREATION_DATE    ");
      _sb.AppendLine("        , CI_LAST_UPDATE_DATE ");
      _sb.AppendLine("   FROM   CARD_ITEMS          ");

      return _sb.ToString();
    }
    public static String SQL_GetIsAssignedTemplate()
    {
      StringBuilder _sb = new StringBuilder();

      // Returns a single code taken from the caller's parameters, starting with @pNotAssigned when
      // no item uses the template at all.
      _sb.AppendLine(" IF NOT EXISTS (SELECT 1 FROM CARD_ITEMS WHERE CI_CARD_TEMPLATE_ID = @pTemplateId) ");
      _sb.AppendLine("    BEGIN                                                                          ");
      _sb.AppendLine("      SELECT @pNotAssigned                                                         ");
      _sb.AppendLine("    END                                                                            ");
      _sb.AppendLine(" ELSE                                                                              ");
      _sb.AppendLine("    BEGIN	                                                                         ");
      // This test runs before the next one. An item id equal to the default parameter, or any
      // only-encode item, counts as default. So a template linked both to a default item and to a
      // non-default one reports @pAssignedInDefault.
      _sb.AppendLine("      IF EXISTS ( SELECT   1                                                       ");
      _sb.AppendLine("                    FROM   CARD_ITEMS                                              ");
      _sb.AppendLine("		  		                 WHERE   CI_CARD_TEMPLATE_ID = @pTemplateId                      ");
      _sb.AppendLine("			  	                 AND ( (CI_CARD_TYPE = @pStaffType                             ");
      _sb.AppendLine("			  	                 AND    CI_ITEM_ID   = @pStaffDefault )                        ");
      _sb.AppendLine("			  	                  OR (  CI_CARD_TYPE = @pLevelType                             ");
      _sb.AppendLine("			  	                 AND    CI_ITEM_ID   = @pLevelDefault )                        ");
      _sb.AppendLine("			  	                  OR    CI_CARD_TYPE = @pOnlyEncode ))                         ");
      _sb.AppendLine("        BEGIN                                                                      ");
      // For example, with both defaults at 0, a template used by staff item 0 and level item 7
      // returns 2. The same template used only by level item 7 returns 3.
      _sb.AppendLine("          SELECT @pAssignedInDefault                                               ");
      _sb.AppendLine("        END                                                                        ");
      _sb.AppendLine("      ELSE                                                                         ");
      _sb.AppendLine("        BEGIN                                                                      ");
      // This test is reached only when linked items exist but none is a default. A staff or level
      // item with another item id gives @pAssignedInNoDefault.
      _sb.AppendLine("      IF EXISTS ( SELECT   1                                                       ");
      _sb.AppendLine("                    FROM   CARD_ITEMS                                              ");
      _sb.AppendLine("		  		                 WHERE   CI_CARD_TEMPLATE_ID = @pTemplateId                      ");
      _sb.AppendLine("			  	                 AND ( (CI_CARD_TYPE = @pStaffType                             ");
      _sb.AppendLine("			  	                 AND    CI_ITEM_ID   <> @pStaffDefault )                       ");
      _sb.AppendLine("			  	                  OR (  CI_CARD_TYPE = @pLevelType                             ");
      _sb.AppendLine("			  	                 AND    CI_ITEM_ID   <> @pLevelDefault )                       ");
      _sb.AppendLine("			  	                  OR    CI_CARD_TYPE = @pOnlyEncode ))                         ");
      _sb.AppendLine("            BEGIN                                                                  ");
      _sb.AppendLine("              SELECT @pAssignedInNoDefault                                         ");
      _sb.AppendLine("            END                                                                    ");
      // If neither test matches, for example when CI_ITEM_ID is NULL, no SELECT runs and the batch
      // returns no result row.
      _sb.AppendLine("        END                                                                        ");
      _sb.AppendLine("    END                                                                            ");

      return _sb.ToString();

    }

    /// <summary>
    /// Delete Card Items by Template Id
    /// </summary>
    public static String SQL_DeleteItemCardFromTemplateID()
    {
      StringBuilder _sb = new StringBuilder();

      // Removes every item linked to the template. Items whose template id is NULL never match and
      // stay.
      _sb.AppendLine(" DELETE                                           ");
      _sb.AppendLine("   FROM   CARD_ITEMS                              ");
      _sb.AppendLine("  WHERE   CI_CARD_TEMPLATE_ID = @pCardTemplateID  ");

      return _sb.ToString();
    }

  }
}
