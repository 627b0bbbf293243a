/*
 * Builds the T-SQL text of an EXEC call to sp_Insert_Notification_PendingFilter for an external
 * request service and an operation.
 */
using System;
using System.Text;

namespace WELVOLIA.Common
{
  public static partial class SharedExternalRequests
  {
    public static String GetSqlInsertNotificationAsPendingStoredProcedureCall(ExternalRequestServices srvName, String pOperationId, Boolean isNotificableOperation = false, Int32 handpayStatus = 0, Boolean pIsPlaySession = false, Boolean pIsGtPlaySession = false)
    {
      StringBuilder _sb = new StringBuilder();
      // Returns an empty string unless isNotificableOperation is true. Values are formatted
      // straight into the text: the service enum as its integer, pOperationId exactly as given,
      // and the booleans as True or False.
      if (isNotificableOperation)
      {
        _sb.AppendLine("EXEC sp_Insert_Notification_PendingFilter");
        _sb.AppendLine(String.Format("\t  @pServiceId\t= {0}", ((Int32)srvName).ToString()));
        _sb.AppendLine(String.Format("\t, @pOperationId\t= {0}", pOperationId));
        _sb.AppendLine(String.Format("\t, @pIsPlaySession\t= {0}", pIsPlaySession));
        _sb.AppendLine(String.Format("\t, @pIsGtPlaySession\t= {0};", pIsGtPlaySession));
      }
      return _sb.ToString();
    }
  }
}
