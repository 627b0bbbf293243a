/*
 * Extends the shared terminal with a refill result flag that outside code can only read and that
 * code in the same assembly sets through a write-only property.
 */
using System;

namespace WELVOLIA.Common.GamingHall
{
  public class GamingHallTerminalRefill : GamingHallTerminal
  {
    #region Attributes

    Boolean m_refill;

    #endregion

    #region Constructor

    public GamingHallTerminalRefill(Int32 TerminalId)
    {
      this.TerminalId = TerminalId;
    }

    #endregion
    
    #region Properties

    public Boolean IsRefilledOK { get { return m_refill; } }
    
    public Boolean CanWithdrawMoney { get; set; }

    #endregion

    #region Internal Methods

    internal Boolean SetRefillOK { set { m_refill = value; } }

    #endregion
  }
}
