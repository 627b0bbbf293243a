// AccountInfo: the account a play session step works on, as Trx_UpdateAccountBalance reads it from ACCOUNTS.
using System;

namespace WELVOLIA.Common.MultiPromos
{
  /// <summary>
  /// There is no constructor, so until they are set the numbers read zero, the flags read false,
  /// and the strings and both AccountBalance fields are null. Reading FinalBalance.TotalBalance or
  /// CancellableBalance before they are assigned throws a NullReferenceException.
  /// </summary>
  public class AccountInfo
  {
    public Int64 AccountId;
    public AccountType AcType;
    public Int32 BlockReason;
    public Boolean Blocked;
    public AccountBalance CancellableBalance;
    public Int64 CancellableOperationId;
    public Int64 CancellableTrxId;
    public Boolean CurrentPlaySessionBalanceMismatch;
    public Decimal CurrentPlaySessionCashInAmount;
    public Int64 CurrentPlaySessionId;
    public Decimal CurrentPlaySessionInitialBalance;
    public PlaySessionStatus CurrentPlaySessionStatus;
    public Int32 CurrentTerminalId;
    public String ErrorMessage;
    public AccountBalance FinalBalance;
    public Decimal FinalFunCredits;
    public Decimal FinalPoints;
    public Int32 HolderGender;
    public Int32 HolderLevel;
    public String HolderName;
  } // AccountInfo
}
