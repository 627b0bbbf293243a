/*
 * Contract for a pluggable check that returns an AuthorizationResult for an IEntityToAuthorize.
 */
using WELVOLIA.Common.Authorizations.Entities;

namespace WELVOLIA.Common.Authorizations
{
  public interface ICustomAuthorization
  {
    AuthorizationResult IsAuthorized(IEntityToAuthorize entity);
  }
}
