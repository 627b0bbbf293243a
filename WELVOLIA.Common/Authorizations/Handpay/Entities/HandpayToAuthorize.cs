/*
 * Handpay request to authorize: the requesting profile id and the amount.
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
