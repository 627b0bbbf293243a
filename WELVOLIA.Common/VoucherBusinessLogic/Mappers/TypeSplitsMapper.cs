/*
 * Converts a split configuration DTO from the taxes layer into the voucher application's
 * TypeSplits. The public Map copies the flags and texts. It calls the private overload three
 * times, for CompanyA, CompanyB and SplitConcept, to copy each element's headers, footers, titles,
 * tax and display settings.
 */
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using _Application = Bralavia.Vouchers.Application.Structs.CommonDefinitions;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public class TypeSplitsMapper
  {
    /// <summary>
    /// Picked over the private overload by parameter type. origin and its three elements are all
    /// dereferenced, so none of them may be null.
    /// </summary>
    public _Application.TypeSplits Map(TypeSplitsDto origin)
    {
      return new _Application.TypeSplits
      {
        EnabledB = origin.EnabledB,
        PrizeCoupon = origin.PrizeCoupon,
        TextPromo = origin.TextPromo,
        PromoAndCoupon = origin.PromoAndCoupon,
        TextPromoAndCoupon = origin.TextPromoAndCoupon,
        HidePromo = origin.HidePromo,
        PrizeCouponText = origin.PrizeCouponText,
        CompanyA = Map(origin.CompanyA),
        CompanyB = Map(origin.CompanyB),
        SplitConcept = Map(origin.SplitConcept)
      };
    }

    /// <summary>
    /// FooterCashin on the source becomes FooterCashIn on the target; every other member name
    /// matches.
    /// </summary>
    private _Application.TypeSplitElement Map(TypeSplitElementDto splitElementFrom)
    {
      return new _Application.TypeSplitElement
      {
        Header = splitElementFrom.Header,
        Footer = splitElementFrom.Footer,
        FooterCashIn = splitElementFrom.FooterCashin,
        FooterDev = splitElementFrom.FooterDev,
        HideCurrencySymbol = splitElementFrom.HideCurrencySymbol,
        TaxPct = splitElementFrom.TaxPct,
        TaxName = splitElementFrom.TaxName,
        Name = splitElementFrom.Name,
        TotalInLetters = splitElementFrom.TotalInLetters,
        HideTotal = splitElementFrom.HideTotal,
        CashInVoucherTitle = splitElementFrom.CashInVoucherTitle,
        CashOutVoucherTitle = splitElementFrom.CashOutVoucherTitle,
        FooterCancel = splitElementFrom.FooterCancel
      };
    }
  }
}
