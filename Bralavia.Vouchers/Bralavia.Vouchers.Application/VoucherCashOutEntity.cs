/*
 * Carries the cash out data of a redeem. Because it inherits VoucherInformation,
 * VoucherInformationBase and VoucherPrinter, it also holds the operation, mode, cashier, voucher
 * id and printer name, so one object feeds a whole voucher.
 */
using System.Collections.Generic;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application
{
  // Cash out data of a redeem voucher, copied from WELVOLIA.Common.VoucherCashOutEntity by its mapper.
  public class VoucherCashOutEntity : VoucherInformation
  {
    public long AccountId { get; set; }
    public Currency BalanceBeforeCashOut { get; set; }
    public string BarCodeExternal { get; set; }
    /// <summary>
    /// Same trio as CashPayment, CheckPayment and CheckCode of PayOrder; the class copies values in
    /// neither direction, so each place is set on its own.
    /// </summary>
    public Currency CashPayment { get; set; }
    public string CheckCode { get; set; }
    public Currency CheckPayment { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeCashRedeem CompanyA { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeCashRedeem CompanyB { get; set; }
    public int Country { get; set; }
    public long HandpayId { get; set; }
    public bool IsApplyTaxes { get; set; }
    public bool IsChipsPurchaseWithCashOut { get; set; }
    public bool IsGrossAmount { get; set; }
    /// <summary>
    /// Separate from IsTicketPayment; each flag is set on its own.
    /// </summary>
    public bool IsPaymentByTicket { get; set; }
    public bool IsTicketPayment { get; set; }
    public CASHIER_MOVEMENT MovementType { get; set; }
    public Bralavia.Vouchers.Application.PaymentOrder PayOrder { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits SplitInformation { get; set; }
    public ENUM_TAX_TYPE TaxType { get; set; }
    public long TicketId { get; set; }
    /// <summary>
    /// A single number kept beside the ValidationNumbers list; nothing keeps them in step.
    /// </summary>
    public long ValidationNumberTITO { get; set; }
    public List<VoucherValidationNumber> ValidationNumbers { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherCashOutEntity
}
