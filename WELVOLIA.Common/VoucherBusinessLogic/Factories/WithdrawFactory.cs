/*
 * Copies a withdrawal into a new
 * Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.Withdrawal, one member per property.
 * Each call builds a new object from the values Withdrawal holds at that moment. Dt is taken from
 * the _dt member, while every other property comes from the member of the same name.
 */
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using WELVOLIA.Common.VoucherBusinessLogic.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public class WithdrawFactory
  {
    public Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.Withdrawal Create()
    {
      return new Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.Withdrawal
      {
        Type = Withdrawal.Type,
        Count = Withdrawal.Count,
        CountDelivered = Withdrawal.CountDelivered,
        AmountTotal = Withdrawal.AmountTotal,
        DtPinpad = Withdrawal.DtPinpad,
        Dt = Withdrawal._dt,
        Reconciliated = Withdrawal.Reconciliated,
        ToRecon = Withdrawal.ToRecon,
        CountDeliveredCutOff = Withdrawal.CountDeliveredCutOff,
        CountNoDeliveredCutOff = Withdrawal.CountNoDeliveredCutOff
      };
    }
  }
}
