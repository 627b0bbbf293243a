using System;

namespace WELVOLIA.Common.GamingHall
{
  public class GamingHallTerminalWithdrawMoney : GamingHallTerminal
  {
    #region Constructor

    /// <summary>
    /// This only stores the id. TotalExpected and CanWithdrawMoney stay at their defaults until a
    /// caller sets them.
    /// </summary>
    public GamingHallTerminalWithdrawMoney(Int32 TerminalId)
    {
      this.TerminalId = TerminalId;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Amount to generate final voucher
    /// </summary>
    public Currency TotalExpected { get; set; }

    /// <summary>
    /// Flag set the ok if there is money to withdraw
    /// </summary>
    public Boolean CanWithdrawMoney { get; set; }

    #endregion
  }
}
