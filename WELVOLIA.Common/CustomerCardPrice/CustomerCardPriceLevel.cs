/*
 * Holds the card prices and card-replacement settings for one customer level, kept as general
 * parameters in the "Cashier" and "Cashier.PlayerCard" groups. The int constructor reads them,
 * trying a level-specific key such as "Level03.CardReplacementPrice" before a global key.
 * SaveCustomerCardDataLevel writes a given level's values back under this instance's Id inside one
 * database transaction. It refreshes the in-memory parameter dictionary only after that
 * transaction commits. CloneInternal rebuilds a copy through the default constructor, and Dispose
 * only sets a flag.
 */
using System;
using System.Reflection;
using Bralavia.Common;
using WELVOLIA.Common;
using System.Collections.Generic;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Constants.Legacy.CustomerCardPrice;
using CashDeskDrawConfig = Bralavia.Constants.Legacy.CashDeskDraws.Configurations;

namespace WELVOLIA.Common.CustomerCardPrice
{
  public class CustomerCardPriceLevel : ICustomerCardPriceLevel, IDisposable
  {
    /// <summary>
    /// Set by Dispose(bool), which is the only member here that reads it.
    /// </summary>
    private bool disposedValue;

    public int Id { get; set; }
    public Currency AnonymousCardPrice { get; set; }
    public Currency PersonalCardPrice { get; set; }
    public Currency CardReplacementPrice { get; set; }
    public int CardReplacementChargeAfterTimes { get; set; }
    public AnonymousCardDeposit CardRefundable { get; set; }
    public String CardConceptName { get; set; }
    public bool CardAmountToCompanyB { get; set; }
    public int CardReplacementPriceInPoints { get; set; }
    public Currency C2GOCardPrice { get; set; }
    public Currency C2GOCardReplacementPrice { get; set; }
    public bool PinRequired { get; set; }

    /// <summary>
    /// Gives every price zero, the refund mode None and the concept name an empty string, so a
    /// clone starts from known values before its initializer overwrites them.
    /// </summary>
    public CustomerCardPriceLevel()
    {
      Id = 0;
      AnonymousCardPrice = 0;
      PersonalCardPrice = 0;
      CardReplacementPrice = 0;
      CardReplacementChargeAfterTimes = 0;
      CardRefundable = AnonymousCardDeposit.None;
      CardConceptName = String.Empty;
      CardAmountToCompanyB = false;
      C2GOCardPrice = 0;
      C2GOCardReplacementPrice = 0;
      PinRequired = false;
    }

    public CustomerCardPriceLevel(int Id)
    {
      // Zero-padded level number used inside key names, so Id 3 gives "03" and the key
      // "Level03.CardReplacementPrice", while Id 12 gives "12".
      string LevelId = Id.ToString("00");

      try
      {
        this.Id = Id;
        AnonymousCardPrice = GeneralParam.GetCurrency("Cashier", "CardPrice", 0);
        PersonalCardPrice = GeneralParam.GetCurrency("Cashier", "PersonalCardPrice", 0);
        // The global PersonalCardReplacementPrice value, defaulting to 0, is what this level gets
        // when no "LevelNN" key exists.
        CardReplacementPrice = GeneralParam.GetCurrency("Cashier", "Level" + LevelId + ".CardReplacementPrice", GeneralParam.GetCurrency("Cashier", "PersonalCardReplacementPrice", 0));
        CardReplacementChargeAfterTimes = GeneralParam.GetInt32("Cashier", "Level" + LevelId + ".CardReplacement.ChargeAfterTimes", GeneralParam.GetInt32("Cashier", "PersonalCardReplacement.ChargeAfterTimes", 0));

        // Only level 0 reads the refund setting, so other levels keep the enum's default value
        // here.
        if (Id == 0)
        {
          CardRefundable = (AnonymousCardDeposit)GeneralParam.GetInt32("Cashier", "CardRefundable", (int)AnonymousCardDeposit.Yes, (int)AnonymousCardDeposit.None, (int)AnonymousCardDeposit.Yes);
        }

        CardConceptName = WELVOLIA.CommonA.Misc.GetCardPlayerConceptName();
        CardAmountToCompanyB = GeneralParam.GetBoolean("Cashier.PlayerCard", "AmountToCompanyB",false);

        // C2GO prices load only for levels above 0 and only while the open/close loop is enabled.
        // In every other case they stay unassigned by this constructor.
        if (Misc.IsOpenCloseLoopEnabled() && (Id > 0))
        {
          C2GOCardPrice = GeneralParam.GetCurrency("Cashier", "Level" + LevelId + ".C2GO.CardPrice", GeneralParam.GetCurrency("Cashier", "C2GO.PersonalCardPrice", 0));
          C2GOCardReplacementPrice = GeneralParam.GetCurrency("Cashier", "Level" + LevelId + ".C2GO.CardReplacementPrice", GeneralParam.GetCurrency("Cashier", "C2GO.PersonalCardReplacementPrice", 0));
        }

        // Unlike the replacement price, this key has no global fallback and reads false when it is
        // absent.
        PinRequired = GeneralParam.GetBoolean("Cashier", "Level" + LevelId + ".CardReplacement.RequestPin", false);
      }
      catch (Exception ex)
      {
        // The exception is logged and swallowed, so a failed read leaves the properties assigned
        // before it set and every later one unassigned.
        Log.Exception(ex);
      }
    }

    public ICustomerCardPriceLevel Clone()
    {
      return CloneInternal();
    }

    /// <summary>
    /// Save Card Data
    /// </summary>
    public bool SaveCustomerCardDataLevel(ICustomerCardPriceLevel CustomerCardData)
    {
      // Key names come from this instance's Id, while values come from CustomerCardData.
      // CustomerCardData's own Id appears only in the error log.
      String LevelId;
      // Reused as the parse target for every price below.
      Decimal _card_price_decimal = 0;
      List<String[]> updateList = new List<String[]>();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          LevelId = Id.ToString("00");

          // The anonymous card price is saved only for level 0 and the personal card price only
          // for level 1. Other levels write neither key.
          if (Id == 0)
          {
            // Round-trips the decimal through its current-culture string, then converts it to the
            // database number format. A parse failure skips this key without failing the save.
            if (Decimal.TryParse(CustomerCardData.AnonymousCardPrice.Decimal.ToString(), out _card_price_decimal))
            {
              updateList.Add(GeneralParam.AddToList("Cashier", "CardPrice", Format.LocalNumberToDBNumber(_card_price_decimal.ToString())));
            }
          }

          if (Id == 1)
          {
            if (Decimal.TryParse(CustomerCardData.PersonalCardPrice.Decimal.ToString(), out _card_price_decimal))
            {
              updateList.Add(GeneralParam.AddToList("Cashier", "PersonalCardPrice", Format.LocalNumberToDBNumber(_card_price_decimal.ToString())));
            }
          }

          if (Decimal.TryParse(CustomerCardData.CardReplacementPrice.Decimal.ToString(), out _card_price_decimal))
          {
            updateList.Add(GeneralParam.AddToList("Cashier", "Level" + LevelId + ".CardReplacementPrice", Format.LocalNumberToDBNumber(_card_price_decimal.ToString())));
          }

          // Written for every level, with no parsing step.
          updateList.Add(GeneralParam.AddToList("Cashier", "Level" + LevelId + ".CardReplacement.ChargeAfterTimes", CustomerCardData.CardReplacementChargeAfterTimes.ToString()));

          if (Id == 0)
          {
            updateList.Add(GeneralParam.AddToList("Cashier", "CardRefundable", ((Int32)CustomerCardData.CardRefundable).ToString()));
          }

          // A null concept name throws on ToString; the catch below handles it, and the method
          // returns false.
          updateList.Add(GeneralParam.AddToList("Cashier.PlayerCard", "ConceptName", CustomerCardData.CardConceptName.ToString()));
          // The bool is stored as "1" or "0".
          updateList.Add(GeneralParam.AddToList("Cashier.PlayerCard", "AmountToCompanyB", Convert.ToInt32(CustomerCardData.CardAmountToCompanyB).ToString()));
          
          // Uses the same condition as the constructor, so C2GO keys are written only where they
          // are also read.
          if (Misc.IsOpenCloseLoopEnabled() && (Id > 0))
          {
            if (Decimal.TryParse(CustomerCardData.C2GOCardPrice.Decimal.ToString(), out _card_price_decimal))
            {
              updateList.Add(GeneralParam.AddToList("Cashier", "Level" + LevelId + ".C2GO.CardPrice", Format.LocalNumberToDBNumber(_card_price_decimal.ToString())));
            }

            if (Decimal.TryParse(CustomerCardData.C2GOCardReplacementPrice.Decimal.ToString(), out _card_price_decimal))
            {
              updateList.Add(GeneralParam.AddToList("Cashier", "Level" + LevelId + ".C2GO.CardReplacementPrice", Format.LocalNumberToDBNumber(_card_price_decimal.ToString())));
            }
          }

          updateList.Add(GeneralParam.AddToList("Cashier", "Level" + LevelId + ".CardReplacement.RequestPin", CustomerCardData.PinRequired ? "1" : "0"));

          // Parameters are written in list order, and the first failure returns false before
          // Commit. In that case the dictionary below is left untouched.
          foreach (String[] _param in updateList)
          {
            if (!Bralavia.CommonExtended.GeneralParamService.GenerateGeneralParam(_param[(int)GeneralParam.COLUMN_NAME.GP_GROUP_KEY],
                                                               _param[(int)GeneralParam.COLUMN_NAME.GP_SUBJECT_KEY],
                                                               _param[(int)GeneralParam.COLUMN_NAME.GP_KEY_VALUE],
                                                               _db_trx.SqlTransaction,
                                                               Bralavia.CommonExtended.ParametersTypeForSite.Site))
            {
              return false;
            }
          }

          // A failed commit returns false below, and the cache is then not refreshed.
          if (_db_trx.Commit())
          {
            // Each dictionary key is group and subject joined by a dot, for example
            // "Cashier.Level03.CardReplacementPrice".
            foreach (String[] _param in updateList)
            {
              Bralavia.CommonExtended.GeneralParamService.UpdateParameterInDictionary(_param[(int)GeneralParam.COLUMN_NAME.GP_GROUP_KEY] + "." + _param[(int)GeneralParam.COLUMN_NAME.GP_SUBJECT_KEY], _param[(int)GeneralParam.COLUMN_NAME.GP_KEY_VALUE]);
            }
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(string.Format("{0} :: {1}. LevelId:{2}", MethodBase.GetCurrentMethod().Name, _ex.Message, CustomerCardData.Id.ToString()));
      }

      // Reached after a caught exception or a commit that did not succeed.
      return false;
    }

    /// <summary>
    /// Clone Delegate
    /// </summary>
    internal ICustomerCardPriceLevel CloneInternal()
    {
      // Copies the listed properties onto a freshly defaulted instance.
      return new CustomerCardPriceLevel()
      {
        Id = Id,
        AnonymousCardPrice = AnonymousCardPrice,
        PersonalCardPrice = PersonalCardPrice,
        CardReplacementPrice = CardReplacementPrice,
        CardReplacementChargeAfterTimes = CardReplacementChargeAfterTimes,
        CardRefundable = CardRefundable,
        CardConceptName = CardConceptName,
        CardAmountToCompanyB = CardAmountToCompanyB,
        C2GOCardPrice = C2GOCardPrice,
        C2GOCardReplacementPrice = C2GOCardReplacementPrice,
        PinRequired = PinRequired
      };
    }

    #region IDisposable Support
    /// <summary>
    /// Releases nothing and ignores disposing. Its only effect is to mark the object disposed once.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        disposedValue = true;
      }
    }

    /// <summary>
    /// Has no finalizer counterpart here and calls only Dispose(true).
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
    }
    #endregion

  }
}
