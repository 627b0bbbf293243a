/*
 * Service contract that takes an authorization audit record together with an ISO code.
 */
using WELVOLIA.Common.Authorizations.Entities;
namespace WELVOLIA.Common.Authorizations.ServiceContracts
{
  public interface IAuthorizationAudit
  {
    void Audit(AuthorizationAudit audit, string isoCode);
  }
}
