/*
 * Contract that decides whether an entity's profile and amount are authorized for the given ISO
 * code.
 */
using WELVOLIA.Common.Authorizations.Entities;
namespace WELVOLIA.Common.Authorizations
{
  public interface ICustomAuthorization
  {    
    AuthorizationResult IsAuthorized(IEntityToAuthorize entity, string isoCode);
  }
}
