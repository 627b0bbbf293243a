// StartSessionOutput: the result of starting a card play session: status, message, session and
// the balances it starts with.
using System;

namespace WELVOLIA.Common.MultiPromos
{
  public class StartSessionOutput
  {
    public StartSessionStatus StatusCode;
    public String Message;
    public Int64 PlaySessionId;
    public Boolean IsNewPlaySession;
    public String HolderName;
    public AccountBalance IniBalance;
    public AccountBalance FinBalance;
    public AccountBalance PlayableBalance;
    public AccountBalance TotalToGMBalance;
    public Decimal Points;

    public StartSessionOutput()
    {
      StatusCode = StartSessionStatus.Error;
      Message = String.Empty;
      IniBalance = AccountBalance.Zero;
      FinBalance = AccountBalance.Zero;
      PlayableBalance = AccountBalance.Zero;
      TotalToGMBalance = AccountBalance.Zero;
    } // StartSessionOutput

    public void SetError(StartSessionStatus Status, String Message)
    {
      StatusCode = Status;
      this.Message = Message;
    } // SetError

    public void SetSuccess()
    {
      StatusCode = StartSessionStatus.OK;
      Message = String.Empty;
    } // SetSuccess
  } // StartSessionOutput
}
