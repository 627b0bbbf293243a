/*
 * Holds the denominations of one terminal box in one currency, with the box type, ISO code and
 * exchange type fixed at construction and the item list settable afterwards. Every total, count
 * and emptiness check reads through DenominationsWithQuantity, so items whose Quantity is null are
 * ignored everywhere. The list is set directly or loaded from the database through
 * LoadDenominationsCollected.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.CommonExtended;
using Bralavia.Enums;

namespace WELVOLIA.Common.GamingHall
{
  public partial class TerminalDenominations : ICloneable
  {
    #region Members

    private TerminalBoxType m_terminal_box_type;
    private string m_iso_code;
    private CurrencyExchangeType m_currency_exchange_type;

    #endregion

    #region Constructors

    public TerminalDenominations(TerminalBoxType TerminalBoxType, string IsoCode, CurrencyExchangeType CurrencyExchangeType)
    {
      this.m_terminal_box_type = TerminalBoxType;
      this.m_iso_code = IsoCode;
      this.m_currency_exchange_type = CurrencyExchangeType;
    }

    #endregion

    #region Properties

    public List<TerminalCurrencyItem> Denominations { get; set; }

    /// <summary>
    /// Builds a new list on each read that holds the same item objects; a null Denominations list
    /// is treated as empty instead of throwing.
    /// </summary>
    public List<TerminalCurrencyItem> DenominationsWithQuantity
    {
      get
      {
        List<TerminalCurrencyItem> _den_out;

        _den_out = new List<TerminalCurrencyItem>();

        foreach (TerminalCurrencyItem _den in this.Denominations ?? new List<TerminalCurrencyItem>())
        {
          if (_den.Quantity.HasValue)
          {
            _den_out.Add(_den);
          }
        }

        return _den_out;
      }
    }

    public CurrencyIsoType CurrencyIsoType
    {
      get
      {
        return new CurrencyIsoType()
        {
          IsoCode = this.m_iso_code,
          Type = this.m_currency_exchange_type
        };
      }
    }

    public string IsoCode
    {
      get
      {
        return this.m_iso_code;
      }
    }

    /// <summary>
    /// Sums each kept item's Total: an item with Quantity 3 and Total 60 plus one with a null
    /// Quantity gives 60.
    /// </summary>
    public Decimal Total
    {
      get
      {
        Decimal _total;

        _total = 0;

        foreach (TerminalCurrencyItem _den in this.DenominationsWithQuantity)
        {
          _total += _den.Total;
        }

        return _total;
      }
    }

    /// <summary>
    /// Adds up quantities as Decimal and returns 0 for a null or empty list.
    /// </summary>
    public Decimal Count
    {
      get
      {
        Decimal _count;

        _count = 0;

        foreach (TerminalCurrencyItem _den in this.DenominationsWithQuantity)
        {
          _count += _den.Quantity.Value;
        }

        return _count;
      }
    }

    public Currency TotalCurrency
    {
      get
      {
        Currency _total;

        // The decimal is converted to Currency on assignment, then stamped with this instance's
        // ISO code.
        _total = this.Total;
        _total.CurrencyIsoCode = this.m_iso_code;

        return _total;
      }
    }

    public TerminalBoxType TerminalBoxType
    {
      get
      {
        return this.m_terminal_box_type;
      }
    }

    /// <summary>
    /// Also true when Denominations is null or when no item has a quantity.
    /// </summary>
    public bool IsEmpty
    {
      get
      {
        return this.DenominationsWithQuantity.Count == 0;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Same filtering as Total, narrowed further to items of the given cage currency type.
    /// </summary>
    public decimal GetTotalByType(CageCurrencyType CageCurrencyType)
    {
      Decimal _total;

      _total = 0;

      foreach (TerminalCurrencyItem _den in this.DenominationsWithQuantity)
      {
        if (_den.CageCurrencyType == CageCurrencyType)
        {
          _total += _den.Total;
        }
      }

      return _total;
    }

    public decimal GetCountByType(CageCurrencyType CageCurrencyType)
    {
      Decimal _count;

      _count = 0;

      foreach (TerminalCurrencyItem _den in this.DenominationsWithQuantity)
      {
        if (_den.CageCurrencyType == CageCurrencyType)
        {
          _count += _den.Quantity.Value;
        }
      }

      return _count;
    }

    /// <summary>
    /// Shallow copy: the clone shares the same Denominations list and items, so a change to an item
    /// through either copy shows in both.
    /// </summary>
    public object Clone()
    {
      return base.MemberwiseClone();
    }

    /// <summary>
    /// Replaces the whole list. This overload uses the DAO form that opens its own DB_TRX. Because
    /// the DAO logs and swallows read errors, a failure leaves an empty or partial list rather than
    /// an exception.
    /// </summary>
    public void LoadDenominationsCollected(long Money_collection_Id)
    {
        TerminalDenominationsDAO _td_dao = new TerminalDenominationsDAO();

        this.Denominations = _td_dao.GetDenominationsCollected(Money_collection_Id);
    }

    public void LoadDenominationsCollected(long Money_collection_Id, SqlTransaction Trx)
    {
      TerminalDenominationsDAO _td_dao = new TerminalDenominationsDAO();
      this.Denominations = _td_dao.GetDenominationsCollected(Money_collection_Id, Trx);
    }


    #endregion
  }

}
