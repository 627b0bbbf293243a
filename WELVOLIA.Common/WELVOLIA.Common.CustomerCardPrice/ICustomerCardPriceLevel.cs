// ICustomerCardPriceLevel: the card prices and card replacement rules of one customer level, as
// their callers read, copy and save them.
using System;
using Bralavia.Constants.Legacy.CustomerCardPrice;

namespace WELVOLIA.Common.CustomerCardPrice
{
  public interface ICustomerCardPriceLevel : IDisposable
  {
    Int32 Id { get; set; }
    Currency AnonymousCardPrice { get; set; }
    Currency PersonalCardPrice { get; set; }
    Currency CardReplacementPrice { get; set; }
    Int32 CardReplacementChargeAfterTimes { get; set; }
    AnonymousCardDeposit CardRefundable { get; set; }
    String CardConceptName { get; set; }
    Boolean CardAmountToCompanyB { get; set; }
    Int32 CardReplacementPriceInPoints { get; set; }
    Currency C2GOCardPrice { get; set; }
    Currency C2GOCardReplacementPrice { get; set; }
    Boolean PinRequired { get; set; }

    ICustomerCardPriceLevel Clone();

    Boolean SaveCustomerCardDataLevel(ICustomerCardPriceLevel CustomerCardData);
  } // ICustomerCardPriceLevel
}
