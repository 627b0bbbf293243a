/*
 * Converts the cashier split between this DTO and the cashier's TYPE_SPLITS in both directions
 * through two implicit operators, so either type can be assigned to the other. Each operator
 * copies the seven non-element fields itself and hands the three elements to a private helper that
 * copies all eighteen element fields. The constructor gives each element an empty
 * TypeSplitElementDto. The conversion to TYPE_SPLITS turns a null DTO or a null element into a
 * default one rather than throwing.
 */
using System;

namespace Bralavia.Taxes.Application.BusinessLayer.Split.Dtos
{
  // The split of cashier amounts between company A, company B and the split concept, with the voucher texts.
  public class TypeSplitsDto
  {
    public Boolean EnabledB { get; set; }
    public TypeSplitElementDto CompanyA { get; set; }
    public TypeSplitElementDto CompanyB { get; set; }
    public TypeSplitElementDto SplitConcept { get; set; }
    public Boolean PrizeCoupon { get; set; }
    public String PrizeCouponText { get; set; }
    public Boolean HidePromo { get; set; }
    public String TextPromo { get; set; }
    public Boolean PromoAndCoupon { get; set; }
    public String TextPromoAndCoupon { get; set; }

    /// <summary>
    /// Fresh elements let a directly built DTO be written through CompanyB.CashinPct and similar
    /// without null checks; both SplitBusinessLogic and the reverse operator replace them with
    /// their own.
    /// </summary>
    public TypeSplitsDto()
    {
      CompanyA = new TypeSplitElementDto();
      CompanyB = new TypeSplitElementDto();
      SplitConcept = new TypeSplitElementDto();
    } // TypeSplitsDto

    /// <summary>
    /// The same split as the cashier's TYPE_SPLITS, which the voucher builders read (VoucherBuilder reads
    /// VoucherCashOutEntity.SplitInformation as one). The rounding fields, which the DTO doesn't carry, stay off.
    /// </summary>
    public static implicit operator WELVOLIA.Common.TYPE_SPLITS(TypeSplitsDto Splits)
    {
      WELVOLIA.Common.TYPE_SPLITS _splits;

      _splits = new WELVOLIA.Common.TYPE_SPLITS();
      // Implicit conversions run with no visible call, so a null DTO yields a default TYPE_SPLITS
      // instead of an exception.
      if (Splits == null)
      {
        return _splits;
      }

      _splits.enabled_b = Splits.EnabledB;
      // ToSplitElement treats a null element the same way and gives a default TYPE_SPLIT_ELEMENT.
      _splits.company_a = ToSplitElement(Splits.CompanyA);
      _splits.company_b = ToSplitElement(Splits.CompanyB);
      _splits.split_concept = ToSplitElement(Splits.SplitConcept);
      _splits.prize_coupon = Splits.PrizeCoupon;
      _splits.prize_coupon_text = Splits.PrizeCouponText;
      _splits.hide_promo = Splits.HidePromo;
      _splits.text_promo = Splits.TextPromo;
      _splits.promo_and_coupon = Splits.PromoAndCoupon;
      _splits.text_promo_and_coupon = Splits.TextPromoAndCoupon;

      return _splits;
    } // operator TYPE_SPLITS

    /// <summary>
    /// The DTO of a cashier TYPE_SPLITS (VoucherCashOutEntityMapper maps the entity's split into the voucher DTO).
    /// </summary>
    public static implicit operator TypeSplitsDto(WELVOLIA.Common.TYPE_SPLITS Splits)
    {
      TypeSplitsDto _splits;

      // Starts from a new DTO whose constructor elements are then replaced by new DTOs built from
      // the source's elements, so edits to the result's elements leave the source untouched.
      _splits = new TypeSplitsDto();
      _splits.EnabledB = Splits.enabled_b;
      _splits.CompanyA = ToSplitElementDto(Splits.company_a);
      _splits.CompanyB = ToSplitElementDto(Splits.company_b);
      _splits.SplitConcept = ToSplitElementDto(Splits.split_concept);
      _splits.PrizeCoupon = Splits.prize_coupon;
      _splits.PrizeCouponText = Splits.prize_coupon_text;
      _splits.HidePromo = Splits.hide_promo;
      _splits.TextPromo = Splits.text_promo;
      _splits.PromoAndCoupon = Splits.promo_and_coupon;
      _splits.TextPromoAndCoupon = Splits.text_promo_and_coupon;

      return _splits;
    } // operator TypeSplitsDto

    /// <summary>
    /// Copies all eighteen element fields, so a round trip from DTO to TYPE_SPLIT_ELEMENT and back
    /// keeps every DTO value.
    /// </summary>
    private static TypeSplitElementDto ToSplitElementDto(WELVOLIA.Common.TYPE_SPLIT_ELEMENT Element)
    {
      TypeSplitElementDto _element;

      _element = new TypeSplitElementDto();
      _element.CompanyName = Element.company_name;
      _element.Name = Element.name;
      _element.CashinPct = Element.cashin_pct;
      _element.CancellationPct = Element.cancellation_pct;
      _element.DevolutionPct = Element.devolution_pct;
      _element.ChipsSalePct = Element.chips_sale_pct;
      _element.TaxName = Element.tax_name;
      _element.TaxPct = Element.tax_pct;
      _element.Header = Element.header;
      _element.Footer = Element.footer;
      _element.FooterCashin = Element.footer_cashin;
      _element.FooterDev = Element.footer_dev;
      _element.FooterCancel = Element.footer_cancel;
      _element.HideTotal = Element.hide_total;
      _element.HideCurrencySymbol = Element.hide_currency_symbol;
      _element.TotalInLetters = Element.total_in_letters;
      _element.CashInVoucherTitle = Element.cash_in_voucher_title;
      _element.CashOutVoucherTitle = Element.cash_out_voucher_title;

      return _element;
    } // ToSplitElementDto

    /// <summary>
    /// Mirrors ToSplitElementDto field for field. A field added to TypeSplitElementDto must be
    /// added to both helpers, or its value is lost in one direction.
    /// </summary>
    private static WELVOLIA.Common.TYPE_SPLIT_ELEMENT ToSplitElement(TypeSplitElementDto Element)
    {
      WELVOLIA.Common.TYPE_SPLIT_ELEMENT _element;

      _element = new WELVOLIA.Common.TYPE_SPLIT_ELEMENT();
      // Returns the element in its default state, matching the null DTO case above.
      if (Element == null)
      {
        return _element;
      }

      _element.company_name = Element.CompanyName;
      _element.name = Element.Name;
      _element.cashin_pct = Element.CashinPct;
      _element.cancellation_pct = Element.CancellationPct;
      _element.devolution_pct = Element.DevolutionPct;
      _element.chips_sale_pct = Element.ChipsSalePct;
      _element.tax_name = Element.TaxName;
      _element.tax_pct = Element.TaxPct;
      _element.header = Element.Header;
      _element.footer = Element.Footer;
      _element.footer_cashin = Element.FooterCashin;
      _element.footer_dev = Element.FooterDev;
      _element.footer_cancel = Element.FooterCancel;
      _element.hide_total = Element.HideTotal;
      _element.hide_currency_symbol = Element.HideCurrencySymbol;
      _element.total_in_letters = Element.TotalInLetters;
      _element.cash_in_voucher_title = Element.CashInVoucherTitle;
      _element.cash_out_voucher_title = Element.CashOutVoucherTitle;

      return _element;
    } // ToSplitElement
  } // TypeSplitsDto
}
