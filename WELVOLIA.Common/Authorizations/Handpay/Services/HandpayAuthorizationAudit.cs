/*
 * Completes and stores a handpay authorization audit entry.
 */
using WELVOLIA.Common.Authorizations.Entities;
using WELVOLIA.Common.Authorizations.Handpay.DataAccess;
using WELVOLIA.Common.Authorizations.ServiceContracts;
using Bralavia.Constants.Legacy;
using WELVOLIA.Common.Authorizations.Constants;
using System;

namespace WELVOLIA.Common.Authorizations.Handpay.Services
{
    public class HandpayAuthorizationAudit : IAuthorizationAudit
    {
        private IHandpayAuditAuthorizationDA handpayAuditAuthorizationDA;
        private IHandpayAuthorizationDA handpayAuthorizationDA;

        public HandpayAuthorizationAudit()
        {
            this.handpayAuditAuthorizationDA = new HandpayAuditAuthorizationDA();
            this.handpayAuthorizationDA = new HandpayAuthorizationDA();
        }
        /// <summary>
        /// Fills in the limit fields, the type and the timestamp on the caller's audit object
        /// before inserting it, so the caller's instance is changed. LimitMaxAmount is the
        /// profile's current limit in the currency chosen by isoCode, or 0 when none exists.
        /// Created is in UTC. Exceptions from either data-access call propagate.
        /// </summary>
        public void Audit(AuthorizationAudit audit, string isoCode)
        {
            audit.LimitMinAmount = 0;
            audit.LimitMaxAmount = handpayAuthorizationDA.GetLimitByProfile(audit.ProfileId, isoCode);
            audit.Type = AuthorizationType.Handpay;
            audit.Created = DateTime.UtcNow;

            this.handpayAuditAuthorizationDA.CreateHandpayAuditAuthorization(audit);
        }
    }
}
