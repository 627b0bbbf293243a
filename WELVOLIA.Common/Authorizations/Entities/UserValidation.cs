/*
 * Result of checking an amount against a profile's limit: the amount, the limit applied, and
 * whether it passed.
 */
namespace WELVOLIA.Common.Authorizations.Entities
{
    public class UserValidation
    {
        public long UserId { get; set; }
        public long ProfileId { get; set; }
        public decimal Amount { get; set; }
        public decimal? AmountLimit { get; set; }
        public bool IsValid { get; set; }
    }
}
