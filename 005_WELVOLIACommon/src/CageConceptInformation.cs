/*
 * Plain data holder for one cage concept: identity, pricing (UnitPrice and PriceFactor),
 * national-currency restriction, cashier action, and the sequence, operation and voucher types
 * tied to it.
 */
using System;

namespace WELVOLIA.Common
{
  public class CageConceptInformation
  {
    public Int64 ConceptId;
    public String Name;
    public String Description;
    public Decimal UnitPrice;
    public Bralavia.Constants.Legacy.CageMeters.CageSourceTargetCashierAction CashierAction;
    public Boolean OnlyNationalCurrency;
    public Decimal PriceFactor;
    public SequenceId SequenceId;
    public OperationCode OperationCode;
    public CashierVoucherType VoucherType;
  }
}
