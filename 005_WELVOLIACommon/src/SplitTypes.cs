/*
 * Structs that describe how amounts divide between company_a and company_b, with voucher text for
 * each. TYPE_SPLITS holds three TYPE_SPLIT_ELEMENT values by value, so copying it copies all
 * three. Percentages are Decimal fields.
 */
using System;

namespace WELVOLIA.Common
{
  public struct TYPE_SPLITS
  {
    public Boolean enabled_b;
    public TYPE_SPLIT_ELEMENT company_a;
    public TYPE_SPLIT_ELEMENT company_b;
    public TYPE_SPLIT_ELEMENT split_concept;
    public Boolean prize_coupon;
    public String prize_coupon_text;
    public Boolean hide_promo;
    public String text_promo;
    public Boolean promo_and_coupon;
    public String text_promo_and_coupon;
    /// <summary>
    /// rounding_cents is an Int32 kept next to the rounding_enabled flag; nothing here limits its
    /// range.
    /// </summary>
    public Boolean rounding_enabled;
    public Int32 rounding_cents;
  }

  public struct TYPE_SPLIT_ELEMENT
  {
    public String company_name;
    public String name;
    public Decimal cashin_pct;
    public Decimal cancellation_pct;
    public Decimal devolution_pct;
    public String tax_name;
    public Decimal tax_pct;
    public String header;
    public String footer;
    public String footer_cashin;
    public String footer_dev;
    public String footer_cancel;
    public Boolean hide_total;
    public Boolean hide_currency_symbol;
    public Boolean total_in_letters;
    public String cash_in_voucher_title;
    public String cash_out_voucher_title;
    public Decimal chips_sale_pct;
  }
}
