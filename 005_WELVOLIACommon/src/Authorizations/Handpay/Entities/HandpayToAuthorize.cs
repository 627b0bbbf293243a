/*
 * Input to authorization: the requesting profile and the amount to check.
 */
using WELVOLIA.Common.Authorizations.Entities;

namespace WELVOLIA.Common.Authorizations.Handpay.Entities
{
  public class HandpayToAuthorize : IEntityToAuthorize
  {
    public int ProfileId { get; set; }

    public decimal Amount { get; set; }
  }
}
