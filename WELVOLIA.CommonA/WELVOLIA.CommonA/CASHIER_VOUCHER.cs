using WELVOLIA.Common;

namespace WELVOLIA.CommonA
{
  // The cashier vouchers' settings by name: SEQUENCE gives the counter (SequenceId) a voucher numbers itself with
  // (the cash desk draw participation voucher and the buffet payment report).
  public static class CASHIER_VOUCHER
  {
    public static class SEQUENCE
    {
      public const SequenceId PARTICIPATION_DRAW = SequenceId.ParticipationDraw;
      public const SequenceId BUFET_PAY_VOUCHER_REPORT = SequenceId.BuffetPayVoucherReport;
    } // SEQUENCE
  } // CASHIER_VOUCHER
}
