/*
 * Holds a cash desk status voucher's inputs: a subset of the overview data's members, with the
 * same names and types, plus splits. Reference members stay null and flags stay false until set.
 */
using Bralavia.Vouchers.Application;
using WELVOLIA.Common.Entrances.Enums;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cash desk status: what its factory fills in and its voucher reads.
  public class VoucherCashDeskStatusDto : VoucherInformation
  {
    public Bralavia.Vouchers.Application.TypeVoucherSessionStats.TypeVoucherSessionStats CashierSessionStats { get; set; }
    public bool HasToHideShortOrOverOnBankCardWithPinpadAndConciliation { get; set; }
    public bool IsBankCardCloseCashEnabled { get; set; }
    public bool IsCashierChipsSaleMode { get; set; }
    public ENUM_RECEPTION_MODE ReceptionMode { get; set; }
    /// <summary>
    /// The overview data calls its copy of this SplitData.
    /// </summary>
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits TypeSplits { get; set; }
    public Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.Withdrawal Withdrawal { get; set; }
  } // VoucherCashDeskStatusDto
}
