/*
 * Data-access contract that stores one AuthorizationAudit record per call for handpay
 * authorizations.
 */
using WELVOLIA.Common.Authorizations.Entities;

namespace WELVOLIA.Common.Authorizations.Handpay.DataAccess
{
  public interface IHandpayAuditAuthorizationDA
  {
    void CreateHandpayAuditAuthorization(AuthorizationAudit audith);
  }
}
