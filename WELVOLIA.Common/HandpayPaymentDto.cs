/*
 * Gathers everything one handpay payment needs into public fields, filled by one call to Map. Map
 * copies the handpay and the caller's flags and seeds the amount fields from the handpay amount.
 * It then builds the register-or-cancel parameters and resolves the card data, and that step can
 * write the account id back into those parameters. The lists, the payment order and the calculated
 * amounts start empty, and the other fields start null, zero or false.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.MultiPromos;
using static WELVOLIA.Common.Handpays;
using WELVOLIA.CommonA;
using Bralavia.Enums;

namespace WELVOLIA.Common
{ 
  public class HandpayPaymentDto
  {
    public HandPayCommon handpay;
    public bool paymentCancelled;
    public bool isPaymentByTicket;
    public bool isApplyTax;
    public DateTime handpayDate;
    public WORK_ME_HOW showMeHow;
    public long operationId;
    public bool isInternalRequest;
    public HPAmountsCalculated hpAmountsCalculated;
    public CardData relatedCardData;
    public bool checkRedeem;
    public Currency amount;
    public Currency everyTaxesEnbled;
    public WithholdData withhold;
    public PaymentOrder paymentOrder;
    public Currency amountToSubstract;
    public HandpayRegisterOrCancelParameters handpayRegisterOrCancelParameters;
    public bool isGrossAmount;
    public WELVOLIA.Common.VoucherValidationNumber voucherValidationNumber;
    public long playSessionId;
    public CardData cardData;
    public long titoHandPayAccountId;
    public AccountBalance handpayBalance;
    public ArrayList partialTicketList;
    public ArrayList partialVoucherList;
    public ArrayList voucherList;
    public CashierSessionInfo cashierSessionInfo;
    public long voucherIdLps;

    /// <summary>
    /// Overwrites every field below except voucherIdLps, so calling it again resets the object. The
    /// register-or-cancel parameters must be built before SetCardData, because SetCardData stores
    /// the account id into them. Handpay must not be null, since its Card and Amount are read
    /// directly.
    /// </summary>
    public void Map(
      HandPayCommon Handpay,
      DateTime HandpayDate,
      bool IsApplyTaxes,
      WORK_ME_HOW ShowMeHow,
      bool PaymentCancelled,
      long OperationId,
      bool isInternalRequest,
      bool isPaymentByTicket,
      long TitoHandPayAccountId,
      CashierSessionInfo CashierSessionInfo,
      IDbTransaction Trx
      )
    {
      handpay = Handpay;
      handpayDate = HandpayDate;
      isApplyTax = IsApplyTaxes;
      showMeHow = ShowMeHow;
      paymentCancelled = PaymentCancelled;
      operationId = OperationId;
      this.isInternalRequest = isInternalRequest;
      this.isPaymentByTicket = isPaymentByTicket;
      hpAmountsCalculated = new HPAmountsCalculated();
      relatedCardData = Handpay.Card;
      checkRedeem = false;
      amount = Handpay.Amount;
      // amount and everyTaxesEnbled both start as Handpay.Amount, and nothing here takes tax off
      // either one.
      everyTaxesEnbled = Handpay.Amount;
      withhold = null;
      paymentOrder = new PaymentOrder();
      amountToSubstract = 0;
      handpayRegisterOrCancelParameters = HandPayRegisterOrCancelParameters(Handpay, HandpayDate, ShowMeHow, isPaymentByTicket, IsApplyTaxes, Handpay.Amount, Handpay.Card);
      isGrossAmount = true;
      voucherValidationNumber = null;
      playSessionId = 0;
      // The CardData returned here also decides whether AccountId gets set on the parameters built
      // just above.
      cardData = SetCardData(Handpay, handpayRegisterOrCancelParameters, TitoHandPayAccountId, Trx);
      titoHandPayAccountId = TitoHandPayAccountId;
      // The full handpay amount goes in the first argument, with zeros in the other two.
      handpayBalance = new AccountBalance(Handpay.Amount, 0, 0);
      partialTicketList = new ArrayList();
      partialVoucherList = new ArrayList();
      voucherList = new ArrayList();
      cashierSessionInfo = CashierSessionInfo;
    }

    /// <summary>
    /// CancelHandpay is always false here; the date, amount, card, tax flag, WORK_ME_HOW mode,
    /// payment-ticket flag and past-payment flag come from the arguments and the handpay.
    /// Map(Handpay) runs after the initializer, so any of these values that it also sets from the
    /// handpay wins.
    /// </summary>
    private HandpayRegisterOrCancelParameters HandPayRegisterOrCancelParameters(HandPayCommon Handpay, DateTime HandpayDate, WORK_ME_HOW ShowMeHow, bool IsPaymentByTicket, bool IsApplyTax, Currency Amount, CardData RelatedCard)
    {
      var hpRegisterOrCancelParam = new HandpayRegisterOrCancelParameters
      {
        CancelHandpay = false,
        HandpayDate = HandpayDate,
        HandpayAmount = Amount,
        CardData = RelatedCard,
        IsApplyTaxes = IsApplyTax,
        WorkMeHow = ShowMeHow,
        IsPayWithPaymentTicket = IsPaymentByTicket,
        PastPayment = Handpay.PastPayment
      };

      hpRegisterOrCancelParam.Map(Handpay);
      return hpRegisterOrCancelParam;
    }

    private long GetTicketFromHandPay(HandPayCommon Handpay, bool isPaymentByTicket, bool _is_gross_amount, WELVOLIA.Common.VoucherValidationNumber VoucherValidationNumber)
    {
      long _ticket_id = 0;

      if (isPaymentByTicket && PaymentTicket.GetPaymentTicketMode() != PaymentTicket.PaymentTicketMode.PrintOnlyVoucher)
      {
        if (Handpay.TaxAmount == 0)
        {
          isGrossAmount = false;
        }
        else
        {
          isGrossAmount = HandPayCommon.IsInGrossAmount(Handpay.Type);
        }

        voucherValidationNumber = HandPayCommon.GetTicketAmountFromHandpay(Handpay.Amount, Handpay.TaxAmount, Handpay.Type);
      }

      return _ticket_id;
    }

    /// <summary>
    /// Reuses the handpay's own card only when that card has player tracking for exactly
    /// TitoHandPayAccountId. For example, card account 1001 with TitoHandPayAccountId 1001 is
    /// reused, while 2002 gets a fresh CardData filled from the database for 2002 inside the
    /// caller's transaction. For the cast to succeed, Transaction must be a SqlTransaction or null.
    /// </summary>
    private CardData SetCardData(HandPayCommon Handpay, HandpayRegisterOrCancelParameters registerOrCancelParameters, long TitoHandPayAccountId, IDbTransaction Transaction)
    {
      CardData cardData;

      if (Handpay.Card != null
          && Handpay.Card.PlayerTracking != null
          && Handpay.Card.PlayerTracking.AccountId.Equals(TitoHandPayAccountId))
      {
        cardData = Handpay.Card;
      }
      else
      {
        cardData = new CardData();
        CardData.DB_CardGetAllData(TitoHandPayAccountId, cardData, (SqlTransaction)Transaction);
        
      }

      // A virtual card leaves AccountId on the parameters as it was; any other card ties the
      // parameters to TitoHandPayAccountId.
      if (!cardData.IsVirtualCard)
      {
        registerOrCancelParameters.AccountId = TitoHandPayAccountId;
      }

      return cardData;
    }

  }
}
