/*
 * Holds one set of account balances, buckets, points and account counts. TypeVoucherSessionStats
 * keeps two of these sets, as LiabilitiesFrom and LiabilitiesTo.
 */
namespace Bralavia.Vouchers.Application.TypeVoucherSessionStats
{
  // Cashier session totals as the voucher code reads them (TYPE_LIABILITIES).
  public class TYPE_LIABILITIES
  {
    public System.DateTime Datetime { get; set; }
    public decimal ExPoints { get; set; }
    /// <summary>
    /// An instance nobody filled reads HasData as false, Datetime as DateTime.MinValue and every
    /// amount as zero. NumAccounts and NumAccountsInSession are decimal, not int.
    /// </summary>
    public bool HasData { get; set; }
    public decimal InSessionPromoNrToGm { get; set; }
    public decimal InSessionPromoReToGm { get; set; }
    public decimal InSessionReToGm { get; set; }
    public decimal NrBalance { get; set; }
    public decimal NrBuckets { get; set; }
    public decimal NumAccounts { get; set; }
    public decimal NumAccountsInSession { get; set; }
    public decimal Points { get; set; }
    public decimal PromoNrBalance { get; set; }
    public decimal PromoReBalance { get; set; }
    public decimal ReBalance { get; set; }
    public decimal ReBuckets { get; set; }
    public decimal TierPoints { get; set; }
  } // TYPE_LIABILITIES
}
