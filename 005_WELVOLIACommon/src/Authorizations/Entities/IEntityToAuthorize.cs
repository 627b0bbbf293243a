/*
 * Contract for an item needing authorization: the profile to check and the amount.
 */
namespace WELVOLIA.Common.Authorizations.Entities
{
  public interface IEntityToAuthorize
  {
    int ProfileId { get; set; }
    decimal Amount { get; set; }
  }
}
