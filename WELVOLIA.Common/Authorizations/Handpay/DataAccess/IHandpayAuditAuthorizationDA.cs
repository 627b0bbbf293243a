/*
 * Data-access contract that takes one authorization audit record to create and returns nothing to
 * the caller.
 */
using WELVOLIA.Common.Authorizations.Entities;

namespace WELVOLIA.Common.Authorizations.Handpay.DataAccess
{
  public interface IHandpayAuditAuthorizationDA
  {
    void CreateHandpayAuditAuthorization(AuthorizationAudit audith);
  }
}
