/*
 * Records an authorization in the audit table. Audit fills in the fields the caller does not: a
 * minimum limit of 0, a maximum equal to the requesting profile's current limit (0 when it has
 * none), HANDPAY as the type and the current UTC time. It then inserts the row, changing the
 * passed object in place.
 */
using System;
using WELVOLIA.Common.Authorizations.Constants;
using WELVOLIA.Common.Authorizations.Entities;
using WELVOLIA.Common.Authorizations.Handpay.DataAccess;
using WELVOLIA.Common.Authorizations.ServiceContracts;

namespace WELVOLIA.Common.Authorizations.Handpay.Services
{
  public class HandpayAuthorizationAudit :IAuthorizationAudit
  {
    IHandpayAuditAuthorizationDA handpayAuditAuthorizationDA;
    IHandpayAuthorizationDA handpayAuthorizationDA;

    public HandpayAuthorizationAudit()
    {
      handpayAuditAuthorizationDA = new HandpayAuditAuthorizationDA();
      handpayAuthorizationDA = new HandpayAuthorizationDA();
    }



    public void Audit(AuthorizationAudit audit)
    {
      audit.LimitMinAmount = 0.0M;
      audit.LimitMaxAmount = handpayAuthorizationDA.GetLimitByProfile(audit.ProfileId);
      audit.Type = AuthorizationType.HANDPAY;
      audit.Created = DateTime.UtcNow;
      handpayAuditAuthorizationDA.CreateHandpayAuditAuthorization(audit);
    }
  }
}
