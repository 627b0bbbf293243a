/*
 * Copies junket promotion and voucher printing data into JunketInformation: print flags, titles,
 * texts, flyer code and the promotion ID, which arrives as PromotionID and is stored as
 * PromotionId.
 */
using WELVOLIA.Common.Junkets;
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public class JunketInformationMapper : MapperBase<JunketsBusinessLogic, JunketInformation>
  {
    protected override JunketInformation OnMap(JunketsBusinessLogic junketInfo)
    {
      return new JunketInformation
      {
        PrintTextPromotion = junketInfo.PrintTextPromotion,
        PromotionId = junketInfo.PromotionID,
        TextPromotion = junketInfo.TextPromotion,
        TitleVoucher = junketInfo.TitleVoucher,
        FlyerCode = junketInfo.FlyerCode,
        TextVoucher = junketInfo.TextVoucher,
        PrintVoucher = junketInfo.PrintVoucher
      };
    }
  }
}
