// EndSessionOutput: the result of ending (or updating) a play session: status, message and the
// final balance of the session.
using System;
using System.Text;

namespace WELVOLIA.Common.MultiPromos
{
  public class EndSessionOutput
  {
    public EndSessionStatus StatusCode;
    public String Message;
    public StringBuilder ErrorMsg;
    public AccountBalance PlaySessionFinalBalance;

    public EndSessionOutput()
    {
      StatusCode = EndSessionStatus.Error;
      Message = String.Empty;
      ErrorMsg = new StringBuilder();
      PlaySessionFinalBalance = AccountBalance.Zero;
    } // EndSessionOutput

    public void SetError(EndSessionStatus Status, String Message)
    {
      StatusCode = Status;
      this.Message = Message;
      if (!String.IsNullOrEmpty(Message))
      {
        ErrorMsg.AppendLine(Message);
      }
    } // SetError

    public void SetSuccess()
    {
      StatusCode = EndSessionStatus.OK;
      Message = String.Empty;
    } // SetSuccess

    // A warning keeps the status and adds its text to the messages.
    public void Warning(String Text)
    {
      ErrorMsg.AppendLine(Text);
      Message = String.IsNullOrEmpty(Message) ? Text : Message + " " + Text;
    } // Warning
  } // EndSessionOutput
}
