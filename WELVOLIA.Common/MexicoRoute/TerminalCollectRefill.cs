/*
 * Two classes hold one terminal's collection state for the collect and refill flow.
 * MexicoRouteTerminalCollect keeps fields that its caller sets and wraps one TerminalCollectRefill
 * for the same terminal id. Reading its TerminalCollectRefill property pushes those fields into
 * the wrapped object each time, and setting the property stores a shallow clone only if the
 * terminal ids match. TerminalCollectRefill carries names, denominations and meters, plus per-step
 * outcome flags and cashier and money collection info that only code in the same assembly can set,
 * through write-only internal setters.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using WELVOLIA.Common.CashierSessions;
using WELVOLIA.Common.MultiPromos;
using WELVOLIA.Common.GamingHall;

namespace WELVOLIA.Common.MexicoRoute
{
  public class MexicoRouteTerminalCollect
  {
    private Int32 m_terminal_id;
    private TerminalCollectRefill m_terminal_collect_refill;

    public MexicoRouteTerminalCollect(Int32 TerminalId)
    {
      m_terminal_id = TerminalId;
      // The wrapped object exists from construction on. The setter can only replace it with a
      // clone, and a null value fails on value.TerminalId, so it is never null.
      m_terminal_collect_refill = new TerminalCollectRefill(TerminalId);
    }

    public MCGridStatus StatusGrid { get; set; }
    public DateTime? DateTime { get; set; }
    public String ProviderName { get; set; }
    public String TerminalName { get; set; }
    public TITO_MONEY_COLLECTION_STATUS? StatusMoneyCollectionCollected { get; set; }

    // Money collection.
    public TerminalDenominations DenominationsCollect { get; set; }
    public TerminalDenominations DenominationsBefore { get; set; }
    public Int32 TerminalId { get { return m_terminal_id; } }
    public Int64 MoneyCollectionId { get; set; }
    public Int64 CashierSessionId { get; set; }

    public DateTime? LastUpdated { get; set; }

    public String NewMeters { get; set; }

    /// <summary>
    /// Falls back to the wrapped object's CurrentMeters when NewMeters is null or empty. For
    /// example, NewMeters "" returns the last stored meters.
    /// </summary>
    public String EditableMeters
    {
      get
      {
        if (String.IsNullOrEmpty(NewMeters))
        {
          return this.m_terminal_collect_refill.CurrentMeters;
        }

        return NewMeters;
      }
    }

    public TerminalCollectRefill TerminalCollectRefill
    {
      get
      {
        // Copies the fields on every read and overwrites what the wrapped object held.
        // DenominationsBefore becomes its DenominationsRefill. MoneyCollectionId converts to a
        // non-null Int64?. When NewMeters is empty, CurrentMeters is written back with its own
        // value.
        this.m_terminal_collect_refill.TerminalName = this.TerminalName;
        this.m_terminal_collect_refill.MoneyCollectionId = this.MoneyCollectionId;
        this.m_terminal_collect_refill.ProviderName = this.ProviderName;
        this.m_terminal_collect_refill.DenominationsCollect = this.DenominationsCollect;
        this.m_terminal_collect_refill.DenominationsRefill = this.DenominationsBefore;
        this.m_terminal_collect_refill.CurrentMeters = this.EditableMeters;

        return this.m_terminal_collect_refill;
      }

      set
      {
        if (this.m_terminal_id == value.TerminalId)
        {
          // MemberwiseClone is shallow, so the stored clone shares its denominations, session and
          // money collection info objects with value.
          this.m_terminal_collect_refill = (TerminalCollectRefill)value.Clone();

          // The collected status is copied only when the clone carries collect info. Otherwise the
          // previous StatusMoneyCollectionCollected is kept.
          if (this.m_terminal_collect_refill.MoneyCollectionInfoCollect != null)
          {
            this.StatusMoneyCollectionCollected = m_terminal_collect_refill.MoneyCollectionInfoCollect.Status;
          }
        }
        else
        {
          // A terminal id mismatch throws and leaves the current wrapped object unchanged.
          throw new Exception("Invalid call to GamingHallTerminalCollectRefill.TerminalCollectRefill, you cannot set this property for another TerminalId");
        }
      }
    }
  }

  public class TerminalCollectRefill
  {
    private Int32 m_terminal_id;

    private Boolean m_collect;
    private Boolean m_refill;
    private Boolean m_change_stacker;

    private CashierSessionInfo m_terminal_cashier_session_collect;
    private MoneyCollectionInfo m_money_collection_info_collect;

    private CashierSessionInfo m_terminal_cashier_session_refill;
    private MoneyCollectionInfo m_money_collection_info_refill;

    public TerminalCollectRefill(Int32 TerminalId)
    {
      this.m_terminal_id = TerminalId;
      // Only the collect info starts non-null. The cashier session infos and the refill info stay
      // null until their internal setters assign them.
      this.m_money_collection_info_collect = new MoneyCollectionInfo();
    }

    public Int32 TerminalId { get { return this.m_terminal_id; } }
    public String TerminalName { get; set; }
    public String ProviderName { get; set; }
    public Int64? MoneyCollectionId { get; set; }

    // Money collection.
    public TerminalDenominations DenominationsCollect { get; set; }
    // Money Terminal Refill
    public TerminalDenominations DenominationsRefill { get; set; }

    //
    // Messages
    //
    public Boolean IsCollectedOK { get { return m_collect; } }
    public Boolean IsRefilledOK { get { return m_refill; } }
    public Boolean IsStackerChangedOK { get { return m_change_stacker; } }

    //
    // Cashier info
    //
    public CashierSessionInfo CashierSessionCollect { get { return m_terminal_cashier_session_collect; } }
    public MoneyCollectionInfo MoneyCollectionInfoCollect { get { return m_money_collection_info_collect; } }

    //
    // Cashier info refill
    //
    public CashierSessionInfo CashierSessionRefill { get { return m_terminal_cashier_session_refill; } }
    public MoneyCollectionInfo MoneyCollectionInfoRefill { get { return m_money_collection_info_refill; } }

    //
    // Last meters
    //
    public String CurrentMeters { get; set; }

    /// <summary>
    /// The three outcome flags start false and change only through these internal setters.
    /// </summary>
    internal Boolean SetCollectOK
    {
      set
      {
        m_collect = value;
      }
    }

    internal Boolean SetRefillOK
    {
      set
      {
        m_refill = value;
      }
    }

    internal Boolean SetChangeStackerOK
    {
      set
      {
        m_change_stacker = value;
      }
    }

    internal CashierSessionInfo SetCashierSessionCollect
    {
      set
      {
        this.m_terminal_cashier_session_collect = value;
      }
    }

    internal CashierSessionInfo SetCashierSessionRefill
    {
      set
      {
        this.m_terminal_cashier_session_refill = value;
      }
    }

    internal MoneyCollectionInfo SetMoneyCollectionInfoCollect
    {
      set
      {
        this.m_money_collection_info_collect = value;
      }
    }

    internal MoneyCollectionInfo SetMoneyCollectionInfoRefill
    {
      set
      {
        this.m_money_collection_info_refill = value;
      }
    }

    /// <summary>
    /// Returns Object, so callers must cast, as the setter in MexicoRouteTerminalCollect does.
    /// </summary>
    public Object Clone()
    {
      return this.MemberwiseClone();
    }
  }
}
