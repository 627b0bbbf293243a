/*
 * Builds the T-SQL text for CARD_TEMPLATES used by CardPrintBusinessLogic and
 * CardTemplatesBusinessLogic. The statements are a name list for combos, an upsert, a delete and a
 * single-template read, each keyed on or returning CT_CARD_TEMPLATE_ID. Each method builds a new
 * string on every call with @p parameters that the caller fills in before running it.
 */
using System;
using System.Text;

namespace WELVOLIA.Common.CardPrint.SQL
{
  public class SQL_CardTemplates
  {
    /// <summary>
    /// Get all Card Templates
    /// </summary>
    public static String SQL_GetAllCardTemplatesForCombos()
    {
      StringBuilder _sb = new StringBuilder();

      // Returns only ID and name, the two columns MapperToObjectForCombos reads, sorted by name
      // ascending.
      _sb.AppendLine("   SELECT   CT_CARD_TEMPLATE_ID ");
      _sb.AppendLine("          , CT_NAME             ");
      _sb.AppendLine("     FROM   CARD_TEMPLATES      ");
      _sb.AppendLine(" ORDER BY   CT_NAME ASC          ");

      return _sb.ToString();
    }

    /// <summary>
    /// Insert or update a Card Template
    /// </summary>
    public static String SQL_InsertOrUpdateTemplate()
    {
      StringBuilder _sb = new StringBuilder();

      // An ID with no row, such as -1 from a new DTO, takes the insert branch. That branch omits
      // CT_CARD_TEMPLATE_ID, so the new row's ID is set by the table rather than by
      // @pCardTemplateID.
      _sb.AppendLine(" IF NOT EXISTS (SELECT 1 FROM CARD_TEMPLATES WHERE CT_CARD_TEMPLATE_ID = @pCardTemplateID)  ");
      _sb.AppendLine("    BEGIN                                                                                   ");
      _sb.AppendLine("       INSERT INTO   CARD_TEMPLATES                                                         ");
      _sb.AppendLine("                   ( CT_NAME                                                                ");
      _sb.AppendLine("                   , CT_FILE_EXTENSION                                                      ");
      _sb.AppendLine("                   , CT_TEMPLATE                                                            ");
      _sb.AppendLine("                   , CT_CREATION_DATE                                                       ");
      _sb.AppendLine("                   , CT_LAST_UPDATE_DATE )                                                  ");
      _sb.AppendLine("            VALUES				                                                                    ");
      _sb.AppendLine("                   ( @pName	                                                                ");
      _sb.AppendLine("                   , @pFileExtension			                                                    ");
      _sb.AppendLine("                   , @pCardTemplate			                                                    ");
      _sb.AppendLine("                   , @pCreationDate			                                                    ");
      _sb.AppendLine("                   , @pLastUpdateDate )                                                     ");
      _sb.AppendLine("    END                                                                                     ");
      _sb.AppendLine(" ELSE                                                                                       ");
      _sb.AppendLine("    BEGIN                                                                                   ");
      // The update rewrites every column including CT_CREATION_DATE, which MapperToBD sets to
      // WGDB.Now.
      _sb.AppendLine("      UPDATE   CARD_TEMPLATES                                                               ");
      _sb.AppendLine("         SET   CT_NAME = @pName                                                             ");
      _sb.AppendLine("             , CT_FILE_EXTENSION = @pFileExtension                                          ");
      _sb.AppendLine("             , CT_TEMPLATE = @pCardTemplate                                                 ");
      _sb.AppendLine("             , CT_CREATION_DATE = @pCreationDate                                            ");
      _sb.AppendLine("             , CT_LAST_UPDATE_DATE = @pLastUpdateDate                                       ");
      _sb.AppendLine("       WHERE   CT_CARD_TEMPLATE_ID = @pCardTemplateID                                       ");
      _sb.AppendLine("    END                                                                                     ");

      return _sb.ToString();
    }

    /// <summary>
    /// Delete Card Template by Template Id
    /// </summary>
    public static String SQL_GetDeleteTemplate()
    {
      StringBuilder _sb = new StringBuilder();

      // This statement does not touch CARD_ITEMS. DeleteCardTemplateAndRelatedItems removes the
      // linked items first when both must go.
      _sb.AppendLine(" DELETE                                           ");
      _sb.AppendLine("   FROM   CARD_TEMPLATES                          ");
      _sb.AppendLine("  WHERE   CT_CARD_TEMPLATE_ID = @pCardTemplateID  ");

      return _sb.ToString();
    }

    /// <summary>
    /// Get Card Template
    /// </summary>
    public static String SQL_GetCardTemplate()
    {
      StringBuilder _sb = new StringBuilder();

      // The column names must match those MapperToObject reads; their order doesn't matter because
      // the reader looks each one up with GetOrdinal.
      _sb.AppendLine(" SELECT   CT_CARD_TEMPLATE_ID                    ");
      _sb.AppendLine("        , CT_NAME                                ");
      _sb.AppendLine("        , CT_FILE_EXTENSION                      ");
      _sb.AppendLine("        , CT_TEMPLATE                            ");
      _sb.AppendLine("        , CT_CREATION_DATE                       ");
      _sb.AppendLine("        , CT_LAST_UPDATE_DATE                    ");
      _sb.AppendLine("   FROM   CARD_TEMPLATES                         ");
      _sb.AppendLine("  WHERE   CT_CARD_TEMPLATE_ID = @pCardTemplateID ");

      return _sb.ToString();
    }

  }
}
