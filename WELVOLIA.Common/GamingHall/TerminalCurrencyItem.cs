/*
 * Serializable row for one currency denomination in a terminal box, plus display strings.
 * UseDenominations is fixed by the constructor and chooses the mode. In denomination mode, Total
 * is Quantity times Denomination. Otherwise, Total is an amount stored through its setter, and
 * Quantity starts at 1. The string properties choose their output from this mode and from
 * CollectionType. Members marked Browsable(false) are hidden from designers and grids that honor
 * BrowsableAttribute, which leaves the string properties as the visible columns.
 */
using System;
using System.ComponentModel;
using Bralavia.CommonExtended;
using Bralavia.Enums.TerminalConfiguration.Entities;
using Bralavia.Enums;

namespace WELVOLIA.Common.GamingHall
{

  [Serializable]
  public class TerminalCurrencyItem
  {
    #region "Properties"

    [Browsable(false)]
    public Decimal Denomination { get; set; }

    [Browsable(false)]
    public Boolean UseDenominations
    {
      get { return m_use_denominations; }
    }

    [Browsable(false)]
    public String IsoCode
    {
      get { return m_iso_code; }
      set { m_iso_code = value; }
    }

    [Browsable(false)]
    public Decimal? Quantity { get; set; }

    [Browsable(false)]
    public CageCurrencyType CageCurrencyType { get; set; }

    [Browsable(false)]
    public Decimal Total
    {
      // In denomination mode, for example, a Quantity of 3 and a Denomination of 20 give 60, and a
      // null Quantity gives 0. In the other mode, the stored amount is returned and Quantity is
      // ignored.
      get
      {
        if (!UseDenominations)
        {
          return m_total;
        }

        return Quantity.HasValue == true ? Quantity.Value * Denomination : 0;
      }

      set { m_total = value; }
    }

    [Browsable(false)]
    public TerminalCashDirection TerminalCashDirection { get; set; }

    [Browsable(false)]
    public CurrencyExchangeType CurrencyExchangeType
    {
      get { return m_currency_exchange_type; }
      set { m_currency_exchange_type = value; }
    }

    [Browsable(false)]
    public CurrencyIsoType CurrencyIsoType
    {
      get
      {
        // A new CurrencyIsoType is built on every read from the current ISO code and exchange
        // type. Changing the returned object does not change this item.
        CurrencyIsoType _currency_iso_type = new CurrencyIsoType();
        _currency_iso_type.IsoCode = m_iso_code;
        _currency_iso_type.Type = m_currency_exchange_type;

        return _currency_iso_type;
      }
    }

    [Browsable(false)]
    public CollectionType CollectionType { get; set; }

    #endregion

    #region "String Properties"

    public String DenominationStr
    {
      get
      {
        if (UseDenominations)
        {
          // Shows the formatted denomination, trimmed. In total mode it shows the literal TOTAL
          // instead.
          return Currency.Format(Denomination, String.Empty).Trim();
        }

        return "TOTAL";
      }
    }

    public String CurrencyTypeSubtotalsStr
    {
      get
      {
        // Any type other than Bill is labeled as coins.
        if (CageCurrencyType == CageCurrencyType.Bill)
        {
          return Resource.String("STR_SUBTOTALS_BILLS");
        }

        return Resource.String("STR_SUBTOTALS_COINS");
      }
    }

    public String CurrencyTypeStr
    {
      get
      {
        // In total mode there is no per-type label, so the string is empty.
        if (!UseDenominations) { return String.Empty; }

        if (CageCurrencyType == CageCurrencyType.Bill)
        {
          return Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_BILL");
        }
        else
        {
          return Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_COIN");
        }
      }
    }

    public String QuantityStr
    {
      get
      {
        // In total mode the formatted stored total is shown in place of a quantity, except for
        // DECLARED_POST_COLLECTION, which falls through to the quantity text.
        if (!UseDenominations && CollectionType != CollectionType.DECLARED_POST_COLLECTION)
        {
          return Currency.Format(m_total, String.Empty); ;
        }

        if (Quantity == null)
        {
          return String.Empty;
        }

        return Quantity.ToString();
      }
    }

    public String TotalStr
    {
      get
      {
        // A null Quantity blanks the total before any mode check. This is why the constructor
        // gives total-mode items a Quantity of 1.
        if (Quantity == null)
        {
          return String.Empty;
        }

        if (!UseDenominations && CollectionType != CollectionType.DECLARED_POST_COLLECTION)
        {
          return Currency.Format(m_total, String.Empty);
        }

        // Here Total is computed from the mode, so in denomination mode it is Quantity times
        // Denomination.
        return Currency.Format(Total, String.Empty);
      }
    }
    #endregion

    #region "Constructor"

    /// <summary>
    ///  Constructor
    /// </summary>
    public TerminalCurrencyItem(String IsoCode, CurrencyExchangeType CurrencyExchangeType, Boolean UseDenominations)
    {
      // Setting the quantity to 1 in total mode keeps TotalStr from being empty for an item that
      // has no per-denomination count.
      Int32 _default_quantity = 1;

      m_iso_code = IsoCode;
      m_currency_exchange_type = CurrencyExchangeType;
      m_use_denominations = UseDenominations;

      if (!m_use_denominations)
      {
        Quantity = _default_quantity;
      }
    }

    private TerminalCurrencyItem() { }


    #endregion

    private Boolean m_use_denominations;

    private String m_iso_code;
    private CurrencyExchangeType m_currency_exchange_type;

    /// <summary>
    /// Read only when UseDenominations is false.
    /// </summary>
    private decimal m_total;
  }
}
