/*
 * Builds the T-SQL text for CARD_TEMPLATES: id-and-name pairs sorted by name, an upsert, a delete
 * and a full single-template read. Each method returns a new string and binds nothing, so the
 * caller supplies @pCardTemplateID and the other parameters. A template row is found only by
 * CT_CARD_TEMPLATE_ID, and the full read returns its columns in the order of the CardTemlplateDTO
 * properties.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.CardPrint.DTO;

namespace WELVOLIA.Common.CardPrint.SQL
{
  public class SQL_CardTemplates
  {
    /// <summary>
    /// Leaves out CT_TEMPLATE, so filling a list does not pull every template's file bytes.
    /// </summary>
    public static String SQL_GetAllCardTemplatesForCombos()
    {
      StringBuilder _sql = new StringBuilder();

      _sql.AppendLine("   SELECT   CT_CARD_TEMPLATE_ID ");
      _sql.AppendLine("          , CT_NAME             ");
      _sql.AppendLine("     FROM   CARD_TEMPLATES      ");
      _sql.AppendLine(" ORDER BY   CT_NAME ASC          ");

      return _sql.ToString();
    }

    public static String SQL_InsertOrUpdateTemplate()
    {
      StringBuilder _sql = new StringBuilder();


      _sql.AppendLine(" IF NOT EXISTS (SELECT 1 FROM CARD_TEMPLATES WHERE CT_CARD_TEMPLATE_ID = @pCardTemplateID)  ");
      _sql.AppendLine("    BEGIN                                                                                   ");
      // The id column is not in the insert list, so its value comes from the table definition.
      // This batch does not select the new id back.
      _sql.AppendLine("       INSERT INTO   CARD_TEMPLATES                                                         ");
      _sql.AppendLine("                   ( CT_NAME                                                                ");
      _sql.AppendLine("                   , CT_FILE_EXTENSION                                                      ");
      _sql.AppendLine("                   , CT_TEMPLATE                                                            ");
      _sql.AppendLine("                   , CT_CREATION_DATE                                                       ");
      _sql.AppendLine("                   , CT_LAST_UPDATE_DATE )                                                  ");
      _sql.AppendLine("            VALUES                                                                          ");
      _sql.AppendLine("                   ( @pName                                                                 ");
      _sql.AppendLine("                   , @pFileExtension                                                        ");
      _sql.AppendLine("                   , @pCardTemplate                                                         ");
      _sql.AppendLine("                   , @pCreationDate                                                         ");
      _sql.AppendLine("                   , @pLastUpdateDate )                                                     ");
      _sql.AppendLine("    END                                                                                     ");
      _sql.AppendLine(" ELSE                                                                                       ");
      _sql.AppendLine("    BEGIN                                                                                   ");
      // Unlike the card item upsert, this overwrites CT_CREATION_DATE, so a caller updating a
      // template must pass the original creation date to keep it.
      _sql.AppendLine("      UPDATE   CARD_TEMPLATES                                                               ");
      _sql.AppendLine("         SET   CT_NAME = @pName                                                             ");
      _sql.AppendLine("             , CT_FILE_EXTENSION = @pFileExtension                                          ");
      _sql.AppendLine("             , CT_TEMPLATE = @pCardTemplate                                                 ");
      _sql.AppendLine("             , CT_CREATION_DATE = @pCreationDate                                            ");
      _sql.AppendLine("             , CT_LAST_UPDATE_DATE = @pLastUpdateDate                                       ");
      _sql.AppendLine("       WHERE   CT_CARD_TEMPLATE_ID = @pCardTemplateID                                       ");
      _sql.AppendLine("    END                                                                                     ");

      return _sql.ToString();
    }

    /// <summary>
    /// Deletes only the template row; its links in CARD_ITEMS are removed by
    /// SQL_DeleteItemCardFromTemplateID.
    /// </summary>
    public static String SQL_GetDeleteTemplate()
    {
      StringBuilder _sql = new StringBuilder();

      _sql.AppendLine(" DELETE                                           ");
      _sql.AppendLine("   FROM   CARD_TEMPLATES                          ");
      _sql.AppendLine("  WHERE   CT_CARD_TEMPLATE_ID = @pCardTemplateID  ");
      return _sql.ToString();
    }

    public static String SQL_GetCardTemplate()
    {
      StringBuilder _sql = new StringBuilder();
      _sql.AppendLine(" SELECT   CT_CARD_TEMPLATE_ID                    ");
      _sql.AppendLine("        , CT_NAME                                ");
      _sql.AppendLine("        , CT_FILE_EXTENSION                      ");
      _sql.AppendLine("        , CT_TEMPLATE                            ");
      _sql.AppendLine("        , CT_CREATION_DATE                       ");
      _sql.AppendLine("        , CT_LAST_UPDATE_DATE                    ");
      _sql.AppendLine("   FROM   CARD_TEMPLATES                         ");
      _sql.AppendLine("  WHERE   CT_CARD_TEMPLATE_ID = @pCardTemplateID ");

      return _sql.ToString();
    }
  }
}
