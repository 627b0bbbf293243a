// SharedExternalRequests (part): the form of the pending notification call that the handpay authorization
// (Handpays) appends to its HANDPAYS statement, naming the handpay status and what the notification returns.
using System;
using System.Text;

namespace WELVOLIA.Common
{
  public static partial class SharedExternalRequests
  {
    //------------------------------------------------------------------------------
    // PURPOSE: The call of sp_Insert_Notification_PendingFilter for the operation (the form above builds it),
    //          with the status the notification comes from, whether it is a cancellation, whether a result
    //          row is created for it and whether the call returns the new notification's id.
    //          The status comes before the flags so that this form differs from the one above, whose types match.
    //
    public static String GetSqlInsertNotificationAsPendingStoredProcedureCall(ExternalRequestServices srvName,
                                                                              String pOperationId,
                                                                              Int32 origin_external_request_status_detail_id,
                                                                              Boolean return_notification_id,
                                                                              Boolean create_notification_result,
                                                                              Boolean as_cancelled)
    {
      StringBuilder _sb;

      _sb = new StringBuilder(GetSqlInsertNotificationAsPendingStoredProcedureCall(srvName, pOperationId, true).TrimEnd().TrimEnd(';'));
      _sb.AppendLine();
      _sb.AppendLine(String.Format("\t, @pOriginExternalRequestStatusDetailId\t= {0}", origin_external_request_status_detail_id));
      _sb.AppendLine(String.Format("\t, @pCreateNotificationResult\t= {0}", create_notification_result ? 1 : 0));
      _sb.AppendLine(String.Format("\t, @pAsCancelled\t= {0}", as_cancelled ? 1 : 0));
      _sb.AppendLine(String.Format("\t, @pReturnNotificationId\t= {0};", return_notification_id ? 1 : 0));

      return _sb.ToString();
    } // GetSqlInsertNotificationAsPendingStoredProcedureCall
  } // SharedExternalRequests
}
