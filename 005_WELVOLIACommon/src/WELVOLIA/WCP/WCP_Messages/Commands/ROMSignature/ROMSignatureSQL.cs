/*
 * Builds the T-SQL text that ROMSignatureDAO runs against the SOFTWARE_VALIDATIONS and TERMINALS
 * tables. Each static method returns a new string whose @p parameters are bound by the DAO's
 * MapperToBD; none of them touches the database itself. The two validation SELECTs share one
 * column order, which the DAO's ordinal constants rely on.
 */
using System;
using System.Text;

namespace WELVOLIA.WCP.WCP_Messages.Commands.ROMSignature
{
  public class ROMSignatureSQL
  {   
    /// <summary>
    /// Fetches one validation by id. Column positions must stay in step with the SQL_COLUMN_SVAL_
    /// constants in ROMSignatureDAO; the trailing SVAL_ELAPSED is not read there.
    /// </summary>
    public static String GetSQLSoftwareValidationById()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   SVAL_VALIDATION_ID                                                                    ");
      _sb.AppendLine("        , SVAL_INSERTED                                                                         ");
      _sb.AppendLine("        , SVAL_TERMINAL_ID                                                                      ");
      _sb.AppendLine("        , SVAL_METHOD                                                                           ");
      // A NULL seed comes back as '0', which lets the DAO cast the column to String without a NULL
      // check.
      _sb.AppendLine("        , isnull (SVAL_SEED, '0') as SVAL_SEED                                                  ");
      _sb.AppendLine("        , SVAL_EXPECTED_SIGNATURE                                                               ");
      _sb.AppendLine("        , SVAL_STATUS                                                                           ");
      _sb.AppendLine("        , SVAL_LAST_REQUEST                                                                     ");
      _sb.AppendLine("        , SVAL_RECEIVED_STATUS                                                                  ");
      _sb.AppendLine("        , SVAL_RECEIVED_SIGNATURE                                                               ");
      _sb.AppendLine("        , SVAL_RECEIVED_DATETIME                                                                ");
      // Seconds since the last request, or since insertion if no request was recorded; a row last
      // requested 90 seconds ago yields 90.
      _sb.AppendLine("        , DATEDIFF (SECOND, isnull (SVAL_LAST_REQUEST, SVAL_INSERTED),  GETDATE()) SVAL_ELAPSED ");
      _sb.AppendLine("   FROM   SOFTWARE_VALIDATIONS                                                                  ");
      _sb.AppendLine("  WHERE   SVAL_VALIDATION_ID = @pValidationId");
      
      return _sb.ToString();
    }

    /// <summary>
    /// Picks the newest validation of a terminal: with ids 7 and 12 for the same terminal, DESC
    /// ordering with TOP 1 returns 12. Returns no row when the terminal has no validation.
    /// </summary>
    public static String GetSQLSoftwareValidationId()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("    SELECT   TOP 1 SVAL_VALIDATION_ID        ");
      _sb.AppendLine("      FROM   SOFTWARE_VALIDATIONS            ");
      _sb.AppendLine("     WHERE   SVAL_TERMINAL_ID = @pTerminalId ");
      _sb.AppendLine("  ORDER BY   SVAL_VALIDATION_ID DESC         ");
      return _sb.ToString();
    }

    public static String GetSQLSoftwareValidations()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   SVAL_VALIDATION_ID                                                                    ");
      _sb.AppendLine("        , SVAL_INSERTED                                                                         ");
      _sb.AppendLine("        , SVAL_TERMINAL_ID                                                                      ");
      _sb.AppendLine("        , SVAL_METHOD                                                                           ");
      _sb.AppendLine("        , isnull (SVAL_SEED, '0') as SVAL_SEED                                                  ");
      _sb.AppendLine("        , SVAL_EXPECTED_SIGNATURE                                                               ");
      _sb.AppendLine("        , SVAL_STATUS                                                                           ");
      _sb.AppendLine("        , SVAL_LAST_REQUEST                                                                     ");
      _sb.AppendLine("        , SVAL_RECEIVED_STATUS                                                                  ");
      _sb.AppendLine("        , SVAL_RECEIVED_SIGNATURE                                                               ");
      _sb.AppendLine("        , SVAL_RECEIVED_DATETIME                                                                ");
      _sb.AppendLine("        , DATEDIFF (SECOND, isnull (SVAL_LAST_REQUEST, SVAL_INSERTED),  GETDATE()) SVAL_ELAPSED ");
      _sb.AppendLine("   FROM   SOFTWARE_VALIDATIONS                                                                  ");
      _sb.AppendLine("  WHERE   SVAL_STATUS = @pStatus                                                                ");

      return _sb.ToString();
    }

    /// <summary>
    /// Overwrites a validation's seed, expected signature, status and received fields, and stamps
    /// SVAL_LAST_REQUEST with the server time.
    /// </summary>
    public static String UpdateSQLSoftwareValidation()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   SOFTWARE_VALIDATIONS                                                           ");
      _sb.AppendLine("    SET   SVAL_SEED               = @pSeed                                               ");
      _sb.AppendLine("        , SVAL_EXPECTED_SIGNATURE = @pSignature                                          ");
      _sb.AppendLine("        , SVAL_STATUS             = @pStatus                                             ");
      _sb.AppendLine("        , SVAL_LAST_REQUEST       = GETDATE()                                            ");
      _sb.AppendLine("        , SVAL_RECEIVED_STATUS    = @pReceivedStatus                                     ");
      _sb.AppendLine("        , SVAL_RECEIVED_SIGNATURE = @pReceivedSignature                                  ");
      // SET expressions see the row's values from before the update, so SVAL_RECEIVED_SIGNATURE
      // here is the old stored signature. The received time is kept when that old signature equals
      // the new expected one, or when the new status is the timeout status; otherwise it becomes
      // now. A NULL on either side of the signature comparison is not equal, so it also takes
      // GETDATE() unless the status is the timeout.
      _sb.AppendLine("        , SVAL_RECEIVED_DATETIME  = case when SVAL_RECEIVED_SIGNATURE = @pSignature      ");
      _sb.AppendLine("                                           OR @pStatus                = @pStatusTimeOut  ");
      _sb.AppendLine("                                         then SVAL_RECEIVED_DATETIME else GETDATE() end  ");
      _sb.AppendLine("  WHERE   SVAL_VALIDATION_ID      = @pValidationId                                       ");
      
      return _sb.ToString();
    }

    /// <summary>
    /// Mirrors a validation's method, seed, signature and status onto the terminal's
    /// TE_AUTHENTICATION_ columns; the DAO sends a NULL method and an empty signature as DBNull.
    /// </summary>
    public static String UpdateSQLTerminals()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   TERMINALS                                               ");
      _sb.AppendLine("    SET   TE_AUTHENTICATION_METHOD = @pAuthenticationMethod       ");
      _sb.AppendLine("        , TE_AUTHENTICATION_SEED = @pAuthenticationSeed           ");
      _sb.AppendLine("        , TE_AUTHENTICATION_SIGNATURE = @pAuthenticationSignature ");
      _sb.AppendLine("        , TE_AUTHENTICATION_STATUS = @pAuthenticationStatus       ");
      _sb.AppendLine("  WHERE   TE_TERMINAL_ID = @pTerminalId                           ");

      return _sb.ToString();
    }

    public static String InsertSQLSoftwareValidationInfo()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" INSERT INTO   SOFTWARE_VALIDATIONS                         ");
      _sb.AppendLine("             ( SVAL_INSERTED                                ");
      _sb.AppendLine("             , SVAL_TERMINAL_ID                             ");
      _sb.AppendLine("             , SVAL_STATUS                                  ");
      _sb.AppendLine("             , SVAL_METHOD                                  ");
      _sb.AppendLine("             , SVAL_SEED                                    ");
      _sb.AppendLine("             , SVAL_EXPECTED_SIGNATURE                      ");
      _sb.AppendLine("             , SVAL_LAST_REQUEST)                           ");
      _sb.AppendLine("      SELECT   GETDATE()                                    ");
      _sb.AppendLine("             , @pTerminalId                                 ");
      _sb.AppendLine("             , @pStatus                                     ");
      _sb.AppendLine("             , @pMethod                                     ");
      _sb.AppendLine("             , ISNULL(TE_AUTHENTICATION_SEED, @pRandomSeed) ");
      _sb.AppendLine("             , TE_AUTHENTICATION_SIGNATURE                  ");
      _sb.AppendLine("             , GETDATE()                                    ");
      _sb.AppendLine("        FROM   TERMINALS                                    ");
      _sb.AppendLine("       WHERE   TE_TERMINAL_ID = @pTerminalId                ");
      _sb.AppendLine("                                                            ");
      // SCOPE_IDENTITY() gives the last identity value inserted in this scope and is returned
      // through the output parameter @pUniqueId.
      _sb.AppendLine("         SET   @pUniqueId = SCOPE_IDENTITY()                ");

      return _sb.ToString();
    }
    
    /// <summary>
    /// Returns the terminal's seed as the single column read by MapperSeed, and no row when the
    /// terminal is unknown.
    /// </summary>
    public static String GetSQLTerminalSeed()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("      SELECT   TE_AUTHENTICATION_SEED        ");
      _sb.AppendLine("        FROM   TERMINALS                     ");
      _sb.AppendLine("       WHERE   TE_TERMINAL_ID = @pTerminalId ");

      return _sb.ToString();
    }

    /// <summary>
    /// Sets only the seed column of one terminal; the other TE_AUTHENTICATION_ columns are left
    /// unchanged.
    /// </summary>
    public static String UpdateSQLTerminalSeed()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("      UPDATE   TERMINALS                ");
      _sb.AppendLine("        SET    TE_AUTHENTICATION_SEED = @pRandomSeed ");
      _sb.AppendLine("       WHERE   TE_TERMINAL_ID = @pTerminalId         ");

      return _sb.ToString();
    }

    
  }
}
