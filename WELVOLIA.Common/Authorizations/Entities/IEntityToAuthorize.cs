/*
 * Contract for what an authorization check needs: a profile id and an amount.
 */
namespace WELVOLIA.Common.Authorizations.Entities
{
  public interface IEntityToAuthorize 
  {    
    int ProfileId { get; set; }
    decimal Amount { get; set; }
  }
}
