/*
 * Holds the terminal state shared by the collect, refill and withdraw terminal classes: identity,
 * collection type, denominations per operation, last money collection data, status and reasons.
 * The cashier session sits in a private field that outside code can only read through
 * TerminalCashierSession. It is written through an internal setter, which
 * SetDataCashierInformation forwards to, so code outside the assembly can set it only through that
 * method.
 */
using System;
using System.Collections.Generic;


using System.Data.SqlClient;

using WELVOLIA.Common;
using Bralavia.Enums.TerminalConfiguration.Entities;
using Bralavia.Enums;

namespace WELVOLIA.Common.GamingHall
{
  public class GamingHallTerminal
  {
    #region Attributes

    private CashierSessionInfo m_terminal_cashier_session;

    #endregion

    #region Constructors

    public GamingHallTerminal()
    { }

    #endregion

    #region Properties
    
    // Made public to let collect machine form set the terminal ID
    public Int32 TerminalId { get; set; }
    public Int64 MoneyCollectionId { get; set; }
    public Int64 CashierSessionId { get; set; }
    public String TerminalName { get; set; }
    public String ProviderName { get; set; }
    public CollectionType CollectionType { get; set; }

    public TerminalDenominations DenominationsCollect { get; set; }
    public TerminalDenominations DenominationsRefill { get; set; }
    public TerminalDenominations DenominationsDispute { get; set; }


    // Last Money Collection data in TITO_MONEY_COLLECTIONS of SAS-HOST terminals like: (DateTime, CurrentMeters, ...)
    public MoneyCollectionInfo MoneyCollectionInfoCollect { get; set; }

    public MoneyCollectionInfo MoneyCollectionInfoRefill { get; set; }

    public TerminalStatus TerminalStatus { get; set; }
    public List<GamingHallTerminalReasons> Reasons { get; set; }


    public CashierSessionInfo TerminalCashierSession
    {
      get
      {
        return m_terminal_cashier_session;
      }
    }

    public DateTime? DateTime { get; set; }

    #endregion

    #region

    /// <summary>
    /// This write-only internal property lets the assembly replace the session while the public
    /// TerminalCashierSession stays read-only.
    /// </summary>
    internal CashierSessionInfo SetTerminalCashierSession
    {
      set
      {
        m_terminal_cashier_session = value;
      }
    }

    #endregion

    #region Public Methods

    public void SetDataCashierInformation(CashierSessionInfo cashierSessionInfo)
    {
      this.SetTerminalCashierSession = cashierSessionInfo;
    }

    #endregion
  }
}
