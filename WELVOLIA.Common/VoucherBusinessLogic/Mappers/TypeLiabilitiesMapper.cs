/*
 * Converts Cashier.TYPE_LIABILITIES into the nested application liabilities type. Each balance,
 * bucket, point and account count field is copied from snake_case to PascalCase with no change to
 * its value.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  using _Application = Bralavia.Vouchers.Application;

  public sealed class TypeLiabilitiesMapper
  {
    /// <summary>
    /// The other figures are copied whether HasData is set or not, so consumers of the result need
    /// to check HasData themselves.
    /// </summary>
    public _Application.TypeVoucherSessionStats.TYPE_LIABILITIES Map(Cashier.TYPE_LIABILITIES from)
    {
      return new _Application.TypeVoucherSessionStats.TYPE_LIABILITIES()
      {
        Datetime = from.datetime,
        HasData = from.has_data,
        ReBalance = from.re_balance,
        PromoReBalance = from.promo_re_balance,
        PromoNrBalance = from.promo_nr_balance,
        InSessionReToGm = from.in_session_re_to_gm,
        InSessionPromoReToGm = from.in_session_promo_re_to_gm,
        InSessionPromoNrToGm = from.in_session_promo_nr_to_gm,
        Points = from.points,
        NumAccounts = from.num_accounts,
        NumAccountsInSession = from.num_accounts_in_session,
        ReBuckets = from.re_buckets,
        NrBalance = from.nr_balance,
        NrBuckets = from.nr_buckets,
        ExPoints = from.ex_points,
        TierPoints = from.tier_points
      };
    }
  }
}
