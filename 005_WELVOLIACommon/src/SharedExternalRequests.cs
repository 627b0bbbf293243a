/*
 * Builds the text of a T-SQL EXEC statement that calls the stored procedure inserting a pending
 * notification. The result is returned as a string, so a caller can embed it in a larger batch.
 */
namespace WELVOLIA.Common
{
  using Dynamic;
  using System;
  using System.Text;
  using System.Windows.Forms;
  using System.Data.SqlClient;

  public static class SharedExternalRequests
  {
    #region Methods
    /// <summary>
    /// Given the input operation service enum,
    /// gets the string representing the stored procedure call
    /// </summary>
    /// <param name="srvName"></param>
    /// <param name="pOperationId"></param>
    /// <param name="isNotificableOperation"></param>
    /// <param name="handpayStatus"></param>
    /// <param name="pIsPlaySession"></param>
    /// <returns></returns>
    public static String GetSqlInsertNotificationAsPendingStoredProcedureCall(ExternalRequestServices srvName,
                                                                              String pOperationId,
                                                                              Boolean isNotificableOperation = false,
                                                                              Int32 handpayStatus = 0,
                                                                              Boolean pIsPlaySession = false)
    {
      var _insertSentence = new StringBuilder();
      // When isNotificableOperation is false nothing is appended and an empty string is returned,
      // so callers can concatenate the result either way.
      if (isNotificableOperation)
      {
        _insertSentence.AppendLine("EXEC sp_Insert_Notification_PendingFilter");
        // The service enum is written as its integer value; for example, a member whose value is 3
        // yields "@pServiceId = 3".
        _insertSentence.AppendLine(String.Format("\t  @pServiceId\t= {0}", ((Int32)srvName).ToString()));
        // The operation id text is written into the statement exactly as given.
        _insertSentence.AppendLine(String.Format("\t, @pOperationId\t= {0}", pOperationId));
        // The trailing semicolon ends the EXEC, so other statements can follow in the same batch.
        _insertSentence.AppendLine(String.Format("\t, @pIsPlaySession\t= {0};", pIsPlaySession));
      }
      return _insertSentence.ToString();
    } // GetSqlInsertNotificationAsPendingStoredProcedureCall
    #endregion Methods
  }
}
