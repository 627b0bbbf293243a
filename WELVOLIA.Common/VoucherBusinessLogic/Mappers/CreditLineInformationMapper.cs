/*
 * Copies a credit line's limit and spent amounts into the voucher-side CreditLineInformation;
 * nothing else on the credit line is carried.
 */
using WELVOLIA.Common.CreditLines;
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public class CreditLineInformationMapper : MapperBase<CreditLine, CreditLineInformation>
  {
    protected override CreditLineInformation OnMap(CreditLine creditLine)
    {
      return new CreditLineInformation
      {
        LimitAmount = creditLine.LimitAmount,
        SpentAmount = creditLine.SpentAmount
      };
    }
  }
}
