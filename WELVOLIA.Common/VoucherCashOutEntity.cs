/*
 * Gathers everything a voucher cash-out needs into one mutable object. Each public builder method
 * passes its own defaults to a single private initializer and then returns the same instance, so a
 * call can be chained or its result used directly. The initializer copies the cash, check and
 * check-code values out of the payment order at build time. When payment is by ticket and a
 * handpay id is given, it also reads that handpay inside the caller's SQL transaction to decide
 * whether amounts are gross. Calling a builder again overwrites the fields it assigns, but
 * IsGrossAmount keeps its old value unless the handpay lookup runs again.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using Bralavia.Handpays.Application.Controllers;
using Bralavia.Handpays.Application.Controllers.Interfaces;
using Bralavia.Logger;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;

namespace WELVOLIA.Common
{
  public partial class VoucherCashOutEntity
  {
    
    /// <summary>
    /// Created in the constructor and used only by the initializer's handpay lookup.
    /// </summary>
    private readonly IHandpaysController _handpaysController;

    public string[] VoucherAccountInfo { get; set; }
    public long AccountId { get; set; }
    public Currency BalanceBeforeCashOut { get; set; }
    public TYPE_SPLITS SplitInformation { get; set; }
    public TYPE_CASH_REDEEM CompanyA { get; set; }
    public TYPE_CASH_REDEEM CompanyB { get; set; }
    /// <summary>
    /// None of the builder methods here assign this or BarCodeExternal, so they keep whatever was
    /// set on the object directly.
    /// </summary>
    public CASHIER_MOVEMENT MovementType { get; set; }

    public Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode Mode { get; set; }
    public List<VoucherValidationNumber> ValidationNumbers { get; set; }
    
    public string BarCodeExternal { get; set; }
    /// <summary>
    /// Copied from PayOrder.CashPayment when the initializer runs, so a later change to that
    /// payment order's property is not reflected here.
    /// </summary>
    public Currency CashPayment { get; set; }
    public Currency CheckPayment { get; set; }
    public string CheckCode { get; set; }
    
    public OperationCode OperationCode { get; set; }
    public SqlTransaction SQLTransaction { get; set; }
    public bool IsChipsPurchaseWithCashOut { get; set; }
    public bool IsApplyTaxes { get; set; }
    public bool IsTicketPayment { get; set; }
    public int Country { get; set; }
    public ENUM_TAX_TYPE TaxType { get; set; }
    /// <summary>
    /// -1 means no handpay. Builders without a handpay argument pass -1, which skips the lookup.
    /// </summary>
    public long HandpayId { get; set; }
    /// <summary>
    /// Separate from IsTicketPayment: only this flag, together with HandpayId, decides whether the
    /// handpay lookup runs.
    /// </summary>
    public bool isPaymentByTicket { get; set; }
    public long ValidationNumberTITO { get; set; }
    public long TicketId { get; set; }
    public long OperationId { get; set; }
    public PaymentOrder PayOrder { get; set; }
    /// <summary>
    /// Set only by the handpay lookup. On a fresh instance it stays false whenever the lookup is
    /// skipped.
    /// </summary>
    public bool IsGrossAmount { get; set; }
 
    public VoucherCashOutEntity()
    {
      // Each instance builds its own controller around the shared logger.
      this._handpaysController = new HandpaysController(Log.GetLogger());
    }

    /// <summary>
    /// Forwards every argument to the initializer, including the caller's payment order, operation
    /// code, TITO validation number and ticket id. A null PayOrder therefore throws
    /// NullReferenceException when the initializer reads its payment fields.
    /// </summary>
    public VoucherCashOutEntity VoucherCashOutFromAccountRedeemCredit(string[] VoucherAccountInfo, long AccountId,
      int AccountLevel, Currency BalanceBeforeCashOut, TypeSplitsDto SplitInformation, TYPE_CASH_REDEEM CompanyA,
      TYPE_CASH_REDEEM CompanyB, long OperationId, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode Mode,
      List<VoucherValidationNumber> ValidationNumbers, PaymentOrder PayOrder, OperationCode OperationCode,
      SqlTransaction Trx, bool IsChipsPurchaseWithCashOut, bool IsApplyTaxes, bool IsTicketPayment,
      ENUM_TAX_TYPE TaxType, int Country, long HandPayId = -1, bool IsPaymentByTicket = false,
      long ValidationNumberTITO = 0, long PaymentTicketId = 0)
    {
      GetVoucherCashOutEntityDefault(VoucherAccountInfo, AccountId, BalanceBeforeCashOut, SplitInformation, CompanyA,
        CompanyB, OperationId, Mode, ValidationNumbers, PayOrder, OperationCode, Trx, IsChipsPurchaseWithCashOut,
        IsApplyTaxes, IsTicketPayment, TaxType, Country, HandPayId, IsPaymentByTicket, ValidationNumberTITO,
        PaymentTicketId);

      return this;
    }

    /// <summary>
    /// Uses an empty PaymentOrder, so cash, check and check code take that object's defaults. The
    /// operation code is NOT_SET and the TITO number and ticket id are 0, while Country, HandPayId
    /// and IsPaymentByTicket come from the caller.
    /// </summary>
    public VoucherCashOutEntity VoucherCashOutFromAmountInputHandPayNotNull(string[] VoucherAccountInfo,
      long AccountId, int AccountLevel, Currency BalanceBeforeCashOut, TypeSplitsDto SplitInformation,
      TYPE_CASH_REDEEM CompanyA, TYPE_CASH_REDEEM CompanyB, long OperationId, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode Mode,
      List<VoucherValidationNumber> ValidationNumbers, SqlTransaction Trx, bool IsChipsPurchaseWithCashOut,
      bool IsApplyTaxes, bool IsTicketPayment, ENUM_TAX_TYPE TaxType, int Country, long HandPayId = -1,
      bool IsPaymentByTicket = false)
    {
      PaymentOrder paymentOrder = new PaymentOrder();
      GetVoucherCashOutEntityDefault(VoucherAccountInfo, AccountId, BalanceBeforeCashOut, SplitInformation, CompanyA,
        CompanyB, OperationId, Mode, ValidationNumbers, paymentOrder, OperationCode.NOT_SET, Trx, IsChipsPurchaseWithCashOut,
        IsApplyTaxes, IsTicketPayment, TaxType, Country, HandPayId, IsPaymentByTicket, 0, 0);

      return this;
    }

    /// <summary>
    /// Forces Country to 0 and HandpayId to -1, so even with IsPaymentByTicket true the handpay
    /// lookup is skipped and IsGrossAmount is left unchanged.
    /// </summary>
    public VoucherCashOutEntity VoucherCashOutFromAmountInputHandPayIsNull(string[] VoucherAccountInfo, long AccountId, int AccountLevel, Currency BalanceBeforeCashOut, TypeSplitsDto SplitInformation, TYPE_CASH_REDEEM CompanyA, TYPE_CASH_REDEEM CompanyB, long OperationId, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode Mode, List<VoucherValidationNumber> ValidationNumbers, SqlTransaction Trx, bool IsChipsPurchaseWithCashOut, bool IsApplyTaxes, bool IsTicketPayment, ENUM_TAX_TYPE TaxType, bool IsPaymentByTicket)
    {
      PaymentOrder paymentOrder = new PaymentOrder();
      GetVoucherCashOutEntityDefault(VoucherAccountInfo, AccountId, BalanceBeforeCashOut, SplitInformation, CompanyA,
        CompanyB, OperationId, Mode, ValidationNumbers, paymentOrder, OperationCode.NOT_SET, Trx,
        IsChipsPurchaseWithCashOut, IsApplyTaxes, IsTicketPayment, TaxType,
        0, -1, IsPaymentByTicket, 0, 0);

      return this;
    }

    /// <summary>
    /// Like the handpay-less variant, but it also forces ticket payment off, so the lookup can
    /// never run from here.
    /// </summary>
    public VoucherCashOutEntity VoucherCashOutFromAmountInputPreviewVoucherTicketORCardRedeem(string[] VoucherAccountInfo, long AccountId, int AccountLevel, Currency BalanceBeforeCashOut, TypeSplitsDto SplitInformation, TYPE_CASH_REDEEM CompanyA, TYPE_CASH_REDEEM CompanyB, long OperationId, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode Mode, List<VoucherValidationNumber> ValidationNumbers, SqlTransaction Trx, bool IsChipsPurchaseWithCashOut, bool IsApplyTaxes, bool IsTicketPayment, ENUM_TAX_TYPE TaxType)
    {
      PaymentOrder paymentOrder = new PaymentOrder();
      GetVoucherCashOutEntityDefault(VoucherAccountInfo, AccountId, BalanceBeforeCashOut, SplitInformation, CompanyA,
        CompanyB, OperationId, Mode, ValidationNumbers, paymentOrder, OperationCode.NOT_SET, Trx,
        IsChipsPurchaseWithCashOut, IsApplyTaxes, IsTicketPayment, TaxType,
        0, -1, false, 0, 0);
      return this;
    }

    /// <summary>
    /// There is no TaxType parameter, so the TaxType passed on is this object's current property
    /// value, which is written back onto itself. Country is 0 and the handpay lookup is skipped.
    /// </summary>
    public VoucherCashOutEntity VoucherCashOutFromPrizePayOutPreviewVoucher(string[] VoucherAccountInfo, long AccountId, int AccountLevel, Currency BalanceBeforeCashOut, TypeSplitsDto SplitInformation, TYPE_CASH_REDEEM CompanyA, TYPE_CASH_REDEEM CompanyB, long OperationId, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode Mode, List<VoucherValidationNumber> ValidationNumbers, OperationCode OperationCode, SqlTransaction Trx, bool IsChipsPurchaseWithCashOut, bool IsApplyTaxes, bool IsTicketPayment)
    {
      PaymentOrder paymentOrder = new PaymentOrder();

      GetVoucherCashOutEntityDefault(VoucherAccountInfo, AccountId, BalanceBeforeCashOut, SplitInformation, CompanyA,
        CompanyB, OperationId, Mode, ValidationNumbers, paymentOrder, OperationCode, Trx,
        IsChipsPurchaseWithCashOut, IsApplyTaxes, IsTicketPayment, TaxType, 
        0, -1, false, 0, 0);

      return this;
    }

    #region PRIVATE METHOD
    /// <summary>
    /// Assigns every argument to its property first, then derives the payment fields from PayOrder,
    /// and only then may query the handpay.
    /// </summary>
    private void GetVoucherCashOutEntityDefault(
      string[] VoucherAccountInfo,
      long AccountId,
      Currency BalanceBeforeCashOut,
      TypeSplitsDto SplitInformation,
      TYPE_CASH_REDEEM CompanyA, 
      TYPE_CASH_REDEEM CompanyB, 
      long OperationId,
      Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode Mode,
      List<VoucherValidationNumber>ValidationNumbers, 
      PaymentOrder PayOrder, 
      OperationCode OperationCode,
      SqlTransaction Trx,
      bool IsChipsPurchaseWithCashOut,
      bool IsApplyTaxes,
      bool IsTicketPayment,
      ENUM_TAX_TYPE TaxType,
      int Country,
      long HandpayId,
      bool IsPaymentByTicket,
      long ValidationNumberTITO,
      long PaymentTicketId)

    {
      this.VoucherAccountInfo = VoucherAccountInfo;
      this.AccountId = AccountId;
      this.BalanceBeforeCashOut = BalanceBeforeCashOut;
      this.SplitInformation = SplitInformation;
      this.CompanyA = CompanyA;
      this.CompanyB = CompanyB;
      this.OperationId = OperationId;
      this.Mode = Mode;
      this.ValidationNumbers = ValidationNumbers;
      this.PayOrder = PayOrder;
      this.OperationCode = OperationCode;
      this.SQLTransaction = Trx;
      this.IsChipsPurchaseWithCashOut = IsChipsPurchaseWithCashOut;
      this.IsApplyTaxes = IsApplyTaxes;
      this.IsTicketPayment = IsTicketPayment;
      this.TaxType = TaxType;
      this.Country = Country;
      this.HandpayId = HandpayId;
      this.isPaymentByTicket = IsPaymentByTicket;
      this.ValidationNumberTITO = ValidationNumberTITO;
      this.TicketId = PaymentTicketId;
      this.CashPayment = PayOrder.CashPayment;
      this.CheckPayment = PayOrder.CheckPayment;
      this.CheckCode = PayOrder.CheckCode;
      // HandpayId > -1 means any id of 0 or above. For example, HandpayId 0 with ticket payment
      // runs the lookup, while the default -1 does not.
      if (IsPaymentByTicket && HandpayId > (-1))
      {
        // Runs on the caller's transaction Trx, the same one already stored in SQLTransaction
        // above.
        var resultDto = _handpaysController.HandpaysBusinessLogic.GetHandpayFromHandpayId(HandpayId, Trx);
        if (!resultDto.Success)
        {
        // A failed lookup aborts the build, but every field assigned above stays set on the
        // instance.
        throw new System.Exception(
          "VoucherCashOutEntity --> GetVoucherCashOutEntityDefault(): GetHandpayFromHandpayId operation was not successful");
        }
        var handpayDto = resultDto.DataOut;
        // The handpay's Type is cast to HANDPAY_TYPE, and HandPayCommon decides from it whether
        // the amount is gross.
        IsGrossAmount = HandPayCommon.IsInGrossAmount((HANDPAY_TYPE)handpayDto.Type);
      }
    } 
    #endregion
  }
}
