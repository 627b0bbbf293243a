/*
 * Holds one cashier terminal money row, with session, terminal, denomination, quantity and money
 * collection id, as filled by CashierTerminalMoneyDAO.
 */
using System;

namespace WELVOLIA.Common.MexicoRoute
{
  public class CashierTerminalMoneyInfo
  {

    #region PROPERTIES

    public Int64  SessionId            { get; set; }
    public Int32  TerminaId            { get; set; }
    public Decimal  Denomination         { get; set; }
    public int    Quantity             { get; set; }
    public Int64  MoneyCollectionId    { get; set; }
    #endregion

  }
}
