/*
 * Builds the parameterised T-SQL text that the ROM signature data access class runs against the
 * SOFTWARE_VALIDATIONS and TERMINALS tables. Each method returns a fresh string and binds nothing
 * itself, so callers create a SqlCommand from the text and must add every @p parameter it names
 * before running it. The two full SELECTs return their columns in one fixed order, because the
 * reader maps them by position rather than by name. The INSERT copies the seed and signature from
 * the terminal row, so a terminal's seed is normally stored before a validation row is created.
 */
using System;
using System.Text;


namespace WELVOLIA.WCP.WCP_Messages.Commands.ROMSignature
{  
  public class ROMSignatureSQL
  {
    /// <summary>
    /// Returns one validation row by its id, or no row if the id is absent. Its twelve columns are
    /// read through the index constants in the data access class, so adding or moving a column
    /// shifts every later index.
    /// </summary>
    public static String GetSQLSoftwareValidationById()
    {
      StringBuilder _sb = new StringBuilder();
      
      _sb.AppendLine(" SELECT   SVAL_VALIDATION_ID                                                                    "); // index = 0
      _sb.AppendLine("        , SVAL_INSERTED                                                                         "); // index = 1
      _sb.AppendLine("        , SVAL_TERMINAL_ID                                                                      "); // index = 2
      _sb.AppendLine("        , SVAL_METHOD                                                                           "); // index = 3
      // ISNULL turns a missing seed into the string '0', so the seed column never reaches the
      // reader as NULL and can be cast straight to a string.
      _sb.AppendLine("        , isnull (SVAL_SEED, '0') as SVAL_SEED                                                  "); // index = 4
      _sb.AppendLine("        , SVAL_EXPECTED_SIGNATURE                                                               "); // index = 5
      _sb.AppendLine("        , SVAL_STATUS                                                                           "); // index = 6
      _sb.AppendLine("        , SVAL_LAST_REQUEST                                                                     "); // index = 7
      _sb.AppendLine("        , SVAL_RECEIVED_STATUS                                                                  "); // index = 8
      _sb.AppendLine("        , SVAL_RECEIVED_SIGNATURE                                                               "); // index = 9
      _sb.AppendLine("        , SVAL_RECEIVED_DATETIME                                                                "); // index = 10
      // Gives the seconds since the last request, falling back to the insert time when no request
      // has been recorded. For example, a row inserted 90 seconds ago with no last request gives
      // 90.
      _sb.AppendLine("        , DATEDIFF (SECOND, isnull (SVAL_LAST_REQUEST, SVAL_INSERTED),  GETDATE()) SVAL_ELAPSED "); // index = 11
      _sb.AppendLine("   FROM   SOFTWARE_VALIDATIONS                                                                  ");
      _sb.AppendLine("  WHERE   SVAL_VALIDATION_ID = @pValidationId");

      return _sb.ToString();
    } // GetSQLSoftwareValidationById

    /// <summary>
    /// TOP 1 with a descending id sort picks the highest validation id for the terminal; a terminal
    /// with no validation rows returns nothing.
    /// </summary>
    public static String GetSQLSoftwareValidationId()
    {
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("    SELECT   TOP 1 SVAL_VALIDATION_ID        ");
      _sb.AppendLine("      FROM   SOFTWARE_VALIDATIONS            ");
      _sb.AppendLine("     WHERE   SVAL_TERMINAL_ID = @pTerminalId ");
      _sb.AppendLine("  ORDER BY   SVAL_VALIDATION_ID DESC         ");

      return _sb.ToString();
    } // GetSQLSoftwareValidationId

    /// <summary>
    /// Returns the same columns in the same order as the by-id query, so one positional mapping
    /// serves both. The filter is a status value bound by the caller instead of an id, so any
    /// number of rows may come back.
    /// </summary>
    public static String GetSQLSoftwareValidations()
    {
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine(" SELECT   SVAL_VALIDATION_ID                                                                    "); // index = 0
      _sb.AppendLine("        , SVAL_INSERTED                                                                         "); // index = 1
      _sb.AppendLine("        , SVAL_TERMINAL_ID                                                                      "); // index = 2
      _sb.AppendLine("        , SVAL_METHOD                                                                           "); // index = 3
      _sb.AppendLine("        , isnull (SVAL_SEED, '0') as SVAL_SEED                                                  "); // index = 4
      _sb.AppendLine("        , SVAL_EXPECTED_SIGNATURE                                                               "); // index = 5
      _sb.AppendLine("        , SVAL_STATUS                                                                           "); // index = 6
      _sb.AppendLine("        , SVAL_LAST_REQUEST                                                                     "); // index = 7
      _sb.AppendLine("        , SVAL_RECEIVED_STATUS                                                                  "); // index = 8
      _sb.AppendLine("        , SVAL_RECEIVED_SIGNATURE                                                               "); // index = 9
      _sb.AppendLine("        , SVAL_RECEIVED_DATETIME                                                                "); // index = 10
      _sb.AppendLine("        , DATEDIFF (SECOND, isnull (SVAL_LAST_REQUEST, SVAL_INSERTED),  GETDATE()) SVAL_ELAPSED "); // index = 11
      _sb.AppendLine("   FROM   SOFTWARE_VALIDATIONS                                                                  ");
      _sb.AppendLine("  WHERE   SVAL_STATUS = @pStatus                                                                ");
      return _sb.ToString();
    }

    /// <summary>
    /// Overwrites the seed, expected signature, status and received values of one validation, and
    /// stamps the last request with the server time.
    /// </summary>
    public static String UpdateSQLSoftwareValidation()
    {
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine(" UPDATE   SOFTWARE_VALIDATIONS                                                           ");
      _sb.AppendLine("    SET   SVAL_SEED               = @pSeed                                               ");
      _sb.AppendLine("        , SVAL_EXPECTED_SIGNATURE = @pSignature                                          ");
      _sb.AppendLine("        , SVAL_STATUS             = @pStatus                                             ");
      _sb.AppendLine("        , SVAL_LAST_REQUEST       = GETDATE()                                            ");
      _sb.AppendLine("        , SVAL_RECEIVED_STATUS    = @pReceivedStatus                                     ");
      _sb.AppendLine("        , SVAL_RECEIVED_SIGNATURE = @pReceivedSignature                                  ");
      // In a SQL Server UPDATE the right-hand expressions see the row as it was before the
      // statement, so this compares the previously stored received signature with the new expected
      // one. The receive time is kept when they already match or when the new status equals the
      // timeout status; otherwise it becomes the current time. A NULL @pSignature or a NULL stored
      // signature makes the first test unknown, so only the timeout test can then keep the old
      // time.
      _sb.AppendLine("        , SVAL_RECEIVED_DATETIME  = case when SVAL_RECEIVED_SIGNATURE = @pSignature      ");
      _sb.AppendLine("                                           OR @pStatus                = @pStatusTimeOut  ");
      _sb.AppendLine("                                         then SVAL_RECEIVED_DATETIME else GETDATE() end  ");
      _sb.AppendLine("  WHERE   SVAL_VALIDATION_ID      = @pValidationId                                       ");

      return _sb.ToString();
    } // UpdateSQLSoftwareValidation()

    /// <summary>
    /// Writes the authentication method, seed, signature and status onto one terminal row. If the
    /// id matches no terminal, nothing changes and no error is raised.
    /// </summary>
    public static String UpdateSQLTerminals()
    {
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine(" UPDATE   TERMINALS                                               ");
      _sb.AppendLine("    SET   TE_AUTHENTICATION_METHOD = @pAuthenticationMethod       ");
      _sb.AppendLine("        , TE_AUTHENTICATION_SEED = @pAuthenticationSeed           ");
      _sb.AppendLine("        , TE_AUTHENTICATION_SIGNATURE = @pAuthenticationSignature ");
      _sb.AppendLine("        , TE_AUTHENTICATION_STATUS = @pAuthenticationStatus       ");
      _sb.AppendLine("  WHERE   TE_TERMINAL_ID = @pTerminalId                           ");

      return _sb.ToString();
    }

    /// <summary>
    /// INSERT ... SELECT takes its values from the matching TERMINALS row, so when the terminal id
    /// does not exist no validation row is created.
    /// </summary>
    public static String InsertSQLSoftwareValidationInfo()
    {
      StringBuilder _sb = new StringBuilder();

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
      // The terminal's stored seed wins; the random seed parameter is used only when that column
      // is NULL.
      _sb.AppendLine("             , ISNULL(TE_AUTHENTICATION_SEED, @pRandomSeed) ");
      // The expected signature is copied from whatever signature the terminal currently holds,
      // which may be NULL.
      _sb.AppendLine("             , TE_AUTHENTICATION_SIGNATURE                  ");
      _sb.AppendLine("             , GETDATE()                                    ");
      _sb.AppendLine("        FROM   TERMINALS                                    ");
      _sb.AppendLine("       WHERE   TE_TERMINAL_ID = @pTerminalId                ");

      _sb.AppendLine("                                                            ");
      // Hands the identity value produced by the INSERT above back to the caller through the
      // output parameter.
      _sb.AppendLine("         SET   @pUniqueId = SCOPE_IDENTITY()                ");

      return _sb.ToString();
    } // InsertSQLSoftwareValidationInfo

    /// <summary>
    /// Reads the seed column alone, so the reader finds it at position 0.
    /// </summary>
    public static String GetSQLTerminalSeed()
    {
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("      SELECT   TE_AUTHENTICATION_SEED        ");
      _sb.AppendLine("        FROM   TERMINALS                     ");
      _sb.AppendLine("       WHERE   TE_TERMINAL_ID = @pTerminalId ");

      return _sb.ToString();
    }

    /// <summary>
    /// Sets the terminal's seed; it is run before the INSERT so that the INSERT's ISNULL finds this
    /// value.
    /// </summary>
    public static string UpdateSQLTerminalSeed()
    {
     StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("      UPDATE   TERMINALS                ");
      _sb.AppendLine("        SET    TE_AUTHENTICATION_SEED = @pRandomSeed ");
      _sb.AppendLine("       WHERE   TE_TERMINAL_ID = @pTerminalId         ");

      return _sb.ToString();
    }
  }
}
