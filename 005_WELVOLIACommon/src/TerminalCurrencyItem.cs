/*
 * One line of a terminal currency for a cash direction, with display strings. When
 * UseDenominations is set, the amount is Quantity times Denomination. Otherwise the stored total
 * stands alone. Properties marked Browsable(false) are hidden from designers and bound grids,
 * which leaves the four string properties for display.
 */
using System;
using WELVOLIA.Common;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  [Serializable()]
  public class TerminalCurrencyItem
  {
    string m_iso_code;
    CurrencyExchangeType m_currency_exchange_type;
    Boolean m_use_denominations;
    Decimal m_total;

    private TerminalCurrencyItem()
    {
      //needed for serialization purposes
    }

    public TerminalCurrencyItem(String IsoCode, CurrencyExchangeType CurrencyExchangeType, Boolean UseDenominations)
    {
      m_iso_code               = IsoCode;
      m_currency_exchange_type = CurrencyExchangeType;
      m_use_denominations      = UseDenominations;
      
      // Without denominations the item is one lump amount, so its quantity starts at 1. An object
      // initializer that runs afterwards can still overwrite it.
      if (!m_use_denominations)
        Quantity = 1;
    }

    [System.ComponentModel.Browsable(false)]
    public Decimal Denomination { get; set; }

    [System.ComponentModel.Browsable(false)]
    public Boolean UseDenominations
    {
      get { return m_use_denominations; }
    }

    [System.ComponentModel.Browsable(false)]
    public String IsoCode
    {
      get { return m_iso_code; }
      set { m_iso_code = value;}
    }

    [System.ComponentModel.Browsable(false)]
    public Nullable<Int32> Quantity { get; set; }

    [System.ComponentModel.Browsable(false)]
    public CageCurrencyType CageCurrencyType { get; set; }

    [System.ComponentModel.Browsable(false)]
    public Decimal Total
    {
      get 
      {
        // For example, with denominations, Quantity 3 and Denomination 20 give 60, and a null
        // Quantity gives 0. Without denominations, whatever was last assigned is returned.
        if (!UseDenominations)
          return m_total;

        if(!Quantity.HasValue)
          return 0;

        return (Quantity.Value * Denomination);
      }
      set
      {
        // The setter always stores the value, but the getter returns it only when UseDenominations
        // is false.
        m_total = value;
      }
    }

    [System.ComponentModel.Browsable(false)]
    public TerminalCashDirection TerminalCashDirection { get; set; }

    [System.ComponentModel.Browsable(false)]
    public CurrencyExchangeType CurrencyExchangeType
    {
      get { return m_currency_exchange_type; }
      set { m_currency_exchange_type = value; }
    }

    [System.ComponentModel.Browsable(false)]
    public CurrencyIsoType CurrencyIsoType
    {
      // A new CurrencyIsoType is built on each read, so changes made to the returned object are
      // not kept in this item.
      get { return new CurrencyIsoType { IsoCode = m_iso_code, Type = m_currency_exchange_type }; }
    }

    public String DenominationStr
    {
      get
      {
        if (UseDenominations)
        {
          return Currency.Format(Denomination, "").Trim();
        }
        else
        {
          return "TOTAL";
        }
      }
    }

    public String CurrencyTypeStr
    {
      get
      {
        if (!UseDenominations)
        {
          return string.Empty;
        }
        else
        {
          if (CageCurrencyType == CageCurrencyType.Bill)
          {
            return Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_BILL");
          }
          else
          {
            // Any CageCurrencyType other than Bill is shown with the coin text.
            return Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_COIN");
          }
        }
      }
    }

    public String QuantityStr
    {
      get
      {
        if (!UseDenominations)
        {
          // Without denominations, the quantity column shows the formatted amount instead of a
          // count.
          return Currency.Format(m_total, "");
        }

        if (!Quantity.HasValue)
          return string.Empty;

        return this.Quantity.ToString();
      }
    }

    public String TotalStr
    {
      get
      {
        if (!UseDenominations)
        {
          return Currency.Format(m_total, "");
        }

        if (!Quantity.HasValue)
          return string.Empty;

        return Currency.Format(this.Total, "");
      }
    }
  }
}
