/*
 * Service contract that records one AuthorizationAudit entry per call and returns nothing.
 */
using WELVOLIA.Common.Authorizations.Entities;

namespace WELVOLIA.Common.Authorizations.ServiceContracts
{
  public interface IAuthorizationAudit
  {
    void Audit(AuthorizationAudit audit);
  }
}
