using System;
using System.Collections;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Structs;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics
{
  // Builds vouchers from the voucher information the factories fill, through the cashier's
  // WELVOLIA.Common.VoucherBuilder.
  public static class VoucherBuilder
  {
    // Cash out receipt of a play session; VoucherId is the saved voucher's id (-1 in preview or on failure).
    public static Boolean GetVoucherCashOutReceipt(ArrayList VoucherList,
                                                   VoucherCashOutReceiptDto VoucherInformation,
                                                   SqlTransaction SQLTransaction,
                                                   ref Int64 VoucherId)
    {
      Int64 _voucher_id;
      Boolean _result;

      _result = WELVOLIA.Common.VoucherBuilder.GetVoucherCashOutReceipt(VoucherList, VoucherInformation.CashOutReceipt, VoucherInformation.OperationId,
                                                                         VoucherInformation.Mode, SQLTransaction, out _voucher_id);
      VoucherId = _voucher_id;

      return _result;
    } // GetVoucherCashOutReceipt

    // Vouchers of the promotions lost by a redeem or a cancellation.
    public static Boolean PromoLost(VoucherBuilderPromoLostDto VoucherInformation, SqlTransaction SQLTransaction, out ArrayList VoucherList)
    {
      return WELVOLIA.Common.VoucherBuilder.PromoLost(VoucherInformation.VoucherAccountInfo,
                                                      VoucherInformation.AccountId,
                                                      ToTypeSplits(VoucherInformation.TypeSplits),
                                                      VoucherInformation.SingleTicket,
                                                      VoucherInformation.Promotions,
                                                      VoucherInformation.IsReward,
                                                      VoucherInformation.OperationId,
                                                      VoucherInformation.Mode,
                                                      VoucherInformation.OperationCode,
                                                      VoucherInformation.PromotionalTitoTicket,
                                                      SQLTransaction,
                                                      out VoucherList);
    } // PromoLost

    // The cashier's split settings from the voucher library's split shape (what TypeSplitsMapper copies).
    public static TYPE_SPLITS ToTypeSplits(CommonDefinitions.TypeSplits Splits)
    {
      TYPE_SPLITS _splits;

      _splits = new TYPE_SPLITS();
      if (Splits == null)
      {
        return _splits;
      }

      _splits.enabled_b = Splits.EnabledB;
      _splits.prize_coupon = Splits.PrizeCoupon;
      _splits.prize_coupon_text = Splits.PrizeCouponText;
      _splits.hide_promo = Splits.HidePromo;
      _splits.text_promo = Splits.TextPromo;
      _splits.promo_and_coupon = Splits.PromoAndCoupon;
      _splits.text_promo_and_coupon = Splits.TextPromoAndCoupon;
      _splits.company_a = ToTypeSplitElement(Splits.CompanyA);
      _splits.company_b = ToTypeSplitElement(Splits.CompanyB);
      _splits.split_concept = ToTypeSplitElement(Splits.SplitConcept);

      return _splits;
    } // ToTypeSplits

    private static TYPE_SPLIT_ELEMENT ToTypeSplitElement(CommonDefinitions.TypeSplitElement Element)
    {
      TYPE_SPLIT_ELEMENT _element;

      _element = new TYPE_SPLIT_ELEMENT();
      if (Element == null)
      {
        return _element;
      }

      _element.name = Element.Name;
      _element.tax_name = Element.TaxName;
      _element.tax_pct = Element.TaxPct;
      _element.header = Element.Header;
      _element.footer = Element.Footer;
      _element.footer_cashin = Element.FooterCashIn;
      _element.footer_dev = Element.FooterDev;
      _element.footer_cancel = Element.FooterCancel;
      _element.hide_total = Element.HideTotal;
      _element.hide_currency_symbol = Element.HideCurrencySymbol;
      _element.total_in_letters = Element.TotalInLetters;
      _element.cash_in_voucher_title = Element.CashInVoucherTitle;
      _element.cash_out_voucher_title = Element.CashOutVoucherTitle;

      return _element;
    } // ToTypeSplitElement
  } // VoucherBuilder
}
