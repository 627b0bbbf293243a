/*
 * Holds the result of a currency exchange: the incoming amount and its currency, the change rate
 * and number of decimals, the gross amount in the outgoing currency, the commission, a net amount
 * split in two parts, the NR2 amount, card price and commissions, and promotion data. Most amounts
 * live in Currency fields but are read and written as decimal. The ISO codes have no fields of
 * their own and are stored inside m_in_amount and m_gross_amount. Bank and TPV recharge details
 * sit in nested objects.
 */
using System;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  public class CurrencyExchangeResult
  {
    /// <summary>
    /// Both nested objects are created with the result, so callers can fill them at once; they
    /// become null only if a caller assigns null.
    /// </summary>
    BankTransactionData m_bank_transaction_data = new BankTransactionData();
    TPVRechargeData m_tpv_recharges_data = new TPVRechargeData();
    Currency m_in_amount;
    Currency m_gross_amount;
    Currency m_comission;
    Currency m_net_amount_split1;
    Currency m_net_amount_split2;
    Currency m_NR2_amount;
    Currency m_card_price;
    Currency m_card_comissions;
    decimal m_change_rate;
    int m_num_decimals;
    Boolean m_was_foreing_currency;
    Boolean m_are_promotions_enabled;
    CurrencyExchangeType m_in_type;
    CurrencyExchangeSubType m_subtype;
    Int64 m_account_promotion_id;
    decimal m_net_amount_devolution;

    #region Public members

    /// <summary>
    /// In amount
    /// </summary>
    public decimal InAmount
    {
      get
      {
        return this.m_in_amount;
      }
      set
      {
        // The code is read before the amount is overwritten so that an InCurrencyCode set earlier
        // survives a later change of the amount. Reversing these two steps would restore the code
        // of the new value instead.
        string _iso_code;
        _iso_code = m_in_amount.CurrencyIsoCode;

        this.m_in_amount = value;
        this.m_in_amount.CurrencyIsoCode = _iso_code;
      }
    }

    /// <summary>
    /// Account promotion id
    /// </summary>
    public Int64 AccountPromotionId
    {
      get
      {
        return this.m_account_promotion_id;
      }
      set
      {
        this.m_account_promotion_id = value;
      }
    }

    /// <summary>
    /// In Currency ISO code
    /// </summary>
    public string InCurrencyCode
    {
      get
      {
        return this.m_in_amount.CurrencyIsoCode;
      }
      set
      {
        // Writes into the Currency value that also holds InAmount, so code and amount always
        // travel together.
        this.m_in_amount.CurrencyIsoCode = value;
      }
    }

    /// <summary>
    /// Out Currency ISO code
    /// </summary>
    public string OutCurrencyCode
    {
      get
      {
        return this.m_gross_amount.CurrencyIsoCode;
      }
      set
      {
        // The outgoing code is stored on m_gross_amount, the same value GrossAmount reads.
        this.m_gross_amount.CurrencyIsoCode = value;
      }
    }

    /// <summary>
    /// Change Rate
    /// </summary>
    public decimal ChangeRate
    {
      get
      {
        return this.m_change_rate;
      }
      set
      {
        this.m_change_rate = value;
      }
    }

    /// <summary>
    /// Number of decimals
    /// </summary>
    public int Decimals
    {
      get
      {
        return this.m_num_decimals;
      }
      set
      {
        this.m_num_decimals = value;
      }
    }

    /// <summary>
    /// Was foreign currency
    /// </summary>
    public Boolean WasForeingCurrency
    {
      get
      {
        return this.m_was_foreing_currency;
      }
      set
      {
        this.m_was_foreing_currency = value;
      }
    }

    /// <summary>
    /// Gross amount
    /// </summary>
    public decimal GrossAmount
    {
      get
      {
        return m_gross_amount;
      }
      // Unlike InAmount, this setter does not carry the previous ISO code over; if OutCurrencyCode
      // must be kept, set it after GrossAmount.
      set
      {
        this.m_gross_amount = value;
      }
    }

    /// <summary>
    /// Comission
    /// </summary>
    public decimal Comission
    {
      get
      {
        return m_comission;
      }
      set
      {
        this.m_comission = value;
      }
    }

    /// <summary>
    /// Net amount
    /// </summary>
    public decimal NetAmount
    {
      get
      {
        // Derived, not stored: it is the sum of both splits and has no setter. For example, split1
        // 90 and split2 10 give 100.
        return m_net_amount_split1 + m_net_amount_split2;
      }
    }

    /// <summary>
    /// Net amount
    /// </summary>
    public decimal NetAmountSplit1
    {
      get
      {
        return m_net_amount_split1;
      }
      set
      {
        this.m_net_amount_split1 = value;
      }
    }

    /// <summary>
    /// Second part of the net amount; NetAmount adds it to NetAmountSplit1.
    /// </summary>
    public decimal NetAmountSplit2
    {
      get
      {
        return m_net_amount_split2;
      }
      set
      {
        this.m_net_amount_split2 = value;
      }
    }

    /// <summary>
    /// NR2 amount
    /// </summary>
    public decimal NR2Amount
    {
      get
      {
        return m_NR2_amount;
      }
      set
      {
        this.m_NR2_amount = value;
      }
    }

    /// <summary>
    /// Card price 
    /// </summary>
    public decimal CardPrice
    {
      get
      {
        return m_card_price;
      }
      set
      {
        this.m_card_price = value;
      }
    }

    /// <summary>
    /// Card comissions 
    /// </summary>
    public decimal CardComissions
    {
      get
      {
        return m_card_comissions;
      }
      set
      {
        this.m_card_comissions = value;
      }
    }

    /// <summary>
    /// Are promotions enabled
    /// </summary>
    public Boolean ArePromotionsEnabled
    {
      get
      {
        return this.m_are_promotions_enabled;
      }
      set
      {
        this.m_are_promotions_enabled = value;
      }
    }

    /// <summary>
    /// In Type: Currency/Chips
    /// </summary>
    public CurrencyExchangeType InType
    {
      get
      {
        return this.m_in_type;
      }
      set
      {
        this.m_in_type = value;
      }
    }

    /// <summary>
    /// Kept separately from BankTransactionData.Type; nothing here keeps the two in step.
    /// </summary>
    public CurrencyExchangeSubType SubType
    {
      get
      {
        return this.m_subtype;
      }
      set
      {
        this.m_subtype = value;
      }
    }

    /// <summary>
    /// Bank Data
    /// </summary>
    public BankTransactionData BankTransactionData
    {
      get
      {
        return m_bank_transaction_data;
      }
      set
      {
        m_bank_transaction_data = value;
      }
    }

    /// <summary>
    /// TPV Recharges Data
    /// </summary>
    public TPVRechargeData TPVRechargeData
    {
      get
      {
        return m_tpv_recharges_data;
      }
      set
      {
        m_tpv_recharges_data = value;
      }
    }

    /// <summary>
    ///  Net amount devolution
    /// </summary>
    public decimal NetAmountDevolution
    {
      get { return m_net_amount_devolution;}
      // Stored as a plain decimal, unlike the other amounts, so it holds no ISO code.
      set { m_net_amount_devolution = value;}
    }

    #endregion
  }
}
