namespace WELVOLIA.Common
{
  using System;
  using System.Data.SqlClient;
  using Bralavia.Logger;
  using Bralavia.Database;

  /// <summary>
  /// Voucher ticket-split settings for two companies, A and B.
  /// </summary>
  public struct TYPE_SPLITS
  {
    public Boolean enabled_b;
    public TYPE_SPLIT_ELEMENT company_a;
    public TYPE_SPLIT_ELEMENT company_b;
    public TYPE_SPLIT_ELEMENT split_concept;
    public Boolean prize_coupon;             // Expression "PRIZE COUPON" in spanish
    public String prize_coupon_text;         // X$ prize coupon
    public Boolean hide_promo;               // Hide the "PROMO" associated to the yellow "ticket" (Only Promo or Coupon is allowed in RetiroDirecto)
    public String text_promo;                // PROMO
    public Boolean promo_and_coupon;         // Print PROMO and PRIZE COUPON
    public String text_promo_and_coupon;     // PROMO & PRIZE COUPON
    /// <summary>
    /// When rounding_enabled is set, rounding_cents gives the cent step used for rounding.
    /// </summary>
    public Boolean rounding_enabled;         // Rounding
    public int rounding_cents;               // Rounding cents
  }

  /// <summary>
  /// Per-company ticket settings. The percentages are the shares of each operation kind that this
  /// company's ticket takes.
  /// </summary>
  public struct TYPE_SPLIT_ELEMENT
  {
    public String company_name;             // Company handling the operation
    public String name;                     // Company associated to the ticket
    public Decimal cashin_pct;              // Cash In Percentage
    public Decimal cancellation_pct;        // Cash over Account cancellation percentage
    public Decimal devolution_pct;          // Cash over Played cancellation percentage
    public String tax_name;                 // Tax Name
    public Decimal tax_pct;                 // Tax Percentage
    public String header;                   // Header Text
    public String footer;                   // Footer Text
    public String footer_cashin;            // Cash In Footer Text
    public String footer_dev;               // Devolution Footer Text
    public String footer_cancel;            // Cahs Over Playes Footer Text
    public Boolean hide_total;
    public Boolean hide_currency_symbol;
    public Boolean total_in_letters;
    public String cash_in_voucher_title;
    public String cash_out_voucher_title;
    public Decimal chips_sale_pct;          // Chips or pre-paid percentage
  }
}
