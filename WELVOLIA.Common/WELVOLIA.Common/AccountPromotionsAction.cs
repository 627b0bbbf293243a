namespace WELVOLIA.Common
{
  // What MultiPromos.Trx_AccountPromotionsAction does to the promotions of an account.
  public enum AccountPromotionsAction
  {
    Activation_Request = 0,
    AccountRedeem = 1,
    PointsDiscretionaryRedeem = 2,
    ACTIVATE_PROMOTIONS_BY_TYPE = 3,
  }
}
