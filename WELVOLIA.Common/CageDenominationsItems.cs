/*
 * Holds per-currency cage totals in a dictionary keyed by ISO code and currency type, with coin
 * entries folded into the bill entry for the same ISO code. Each insert and lookup builds a
 * CageDenominationKey, so both CageCurrencyType and CurrencyExchangeType callers reach the same
 * slot. CurrencyExchangeType values are first converted through FeatureChips.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WELVOLIA.Common;
using Bralavia.Enums;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common
{
  public class CageDenominationsItems
  {
    public class CageDenominationsDictionary : Dictionary<CageDenominationKey, CageDenominationsItem>
    {

      public void Add(CageDenominationKey Key, CageDenominationsItem Value)
      {
        base.Add(Key, Value);
      }

      /// <summary>
      /// Unlike the indexer setter, Add throws ArgumentException when the folded key already
      /// exists, so adding Coin and then Bill for one ISO code fails on the second call.
      /// </summary>
      public void Add(string ISOCode, CageCurrencyType Type, CageDenominationsItem Value)
      {
        base.Add(new CageDenominationKey(ISOCode, Type), Value);
      }

      /// <summary>
      /// Example: after Add("USD", Coin, item), both this["USD", Coin] and this["USD", Bill] return
      /// item, because the key is stored as ("USD", Bill).
      /// </summary>
      public CageDenominationsItem this[string ISOCode, CageCurrencyType Type]
      {
        get
        {
          if (Type == CageCurrencyType.Coin)
            Type = CageCurrencyType.Bill;
          return base[new CageDenominationKey(ISOCode, Type)];
        }
        set
        {
          if (Type == CageCurrencyType.Coin)
            Type = CageCurrencyType.Bill;
          base[new CageDenominationKey(ISOCode, Type)] = value;
        }
      }

      public bool ContainsKey(string ISOCode, CageCurrencyType Type)
      {
        if (Type == CageCurrencyType.Coin)
          Type = CageCurrencyType.Bill;
        return base.ContainsKey(new CageDenominationKey(ISOCode, Type));
      }

      public bool ContainsKey(string ISOCode, CurrencyExchangeType Type)
      {
        // Any exception raised while converting the type or looking up the key yields false.
        try
        {
          return base.ContainsKey(new CageDenominationKey(ISOCode, FeatureChips.ConvertToCageCurrencyType(Type)));
        }
        catch
        {
          return false;
        }
      }

      public CageDenominationsItem GetValue(string ISOCode, CageCurrencyType Type)
      {
        if (Type == CageCurrencyType.Coin)
          Type = CageCurrencyType.Bill;
        return base[new CageDenominationKey(ISOCode, Type)];
      }

      public CageDenominationsItem this[string ISOCode, CurrencyExchangeType Type]
      {
        get
        {
          // A missing key and a failed conversion both surface as the same generic exception, and
          // the original exception is discarded.
          try
          {
            return base[new CageDenominationKey(ISOCode, FeatureChips.ConvertToCageCurrencyType(Type))];
          }
          catch
          {
            throw new Exception("Type not found");
          }
        }
        set
        {
          try
          {
            base[new CageDenominationKey(ISOCode, FeatureChips.ConvertToCageCurrencyType(Type))] = value;
          }
          catch
          {
            throw new Exception("Type not found");
          }
        }
      }
    }

    public struct CageDenominationKey
    {
      public string ISOCode;
      public CageCurrencyType Type;

      public CageDenominationKey(string ISOCode, CageCurrencyType Type)
      {
        if (Type == CageCurrencyType.Coin)
          Type = CageCurrencyType.Bill;
        this.ISOCode = ISOCode;
        this.Type = Type;
      }
      /// <summary>
      /// Stores whatever the conversion returns, without the Coin-to-Bill folding done by the other
      /// constructor.
      /// </summary>
      public CageDenominationKey(string ISOCode, CurrencyExchangeType Type)
      {
        this.ISOCode = ISOCode;
        this.Type = FeatureChips.ConvertToCageCurrencyType(Type);
      }

    }

    /// <summary>
    /// Because this is a struct, reading it from the dictionary yields a copy. Changed totals take
    /// effect only when the copy is written back through an indexer, while ItemAmounts still refers
    /// to the same DataTable.
    /// </summary>
    public struct CageDenominationsItem
    {
      public DataTable ItemAmounts;
      public Int32 TotalUnits;
      public Decimal TotalAmount;
      public Decimal TotalTips;
      public Decimal TotalTaxes;
      public Boolean AllowedFillOut;
      public Boolean HasTicketsTito;
    }
  }
}
