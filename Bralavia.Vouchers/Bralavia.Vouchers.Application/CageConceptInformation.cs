/*
 * Carries one cage concept's settings between pieces of voucher code and has no logic. Until set,
 * reference members are null and numbers and flags are zero or false, and nothing validates or
 * links the values.
 */
using WELVOLIA.Common;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;

namespace Bralavia.Vouchers.Application
{
  // Voucher model: cage concept information, as the voucher code fills and reads it.
  public class CageConceptInformation
  {
    public Bralavia.Constants.Legacy.CageMeters.CageSourceTargetCashierAction CashierAction { get; set; }
    public long ConceptId { get; set; }
    public string Description { get; set; }
    public string Name { get; set; }
    public bool OnlyNationalCurrency { get; set; }
    public OperationCode OperationCode { get; set; }
    public decimal PriceFactor { get; set; }
    /// <summary>
    /// Same type that GetSequenceValue takes to draw a number.
    /// </summary>
    public WELVOLIA.Common.SequenceId SequenceId { get; set; }
    public decimal UnitPrice { get; set; }
    public CashierVoucherType VoucherType { get; set; }
  } // CageConceptInformation
}
