/*
 * Holds one authorization audit entry as plain settable properties with no logic. Callers fill the
 * identity and amount fields, and the handpay audit then derives the limit fields from ProfileId
 * before the record is stored.
 */
using System;
using Bralavia.Constants.Legacy;
using WELVOLIA.Common.Authorizations.Constants;

namespace WELVOLIA.Common.Authorizations.Entities
{
    /// <summary>
    /// One audit record. Type, Created and the limit fields are overwritten by
    /// HandpayAuthorizationAudit.Audit.
    /// </summary>
    public class AuthorizationAudit
    {
        public int Id { get; set; }
        public long Identifier { get; set; }
        public int UserId { get; set; }
        public string AuthorizerUserName { get; set; }
        public int ProfileId { get; set; }
        public int AuthorizerUserId { get; set; }
        public int AuthorizerProfileId { get; set; }
        public decimal Amount { get; set; }
        public decimal LimitMinAmount { get; set; }
        /// <summary>
        /// Set to 0 when the profile has no limit row, the same value that the profile queries
        /// treat as unlimited.
        /// </summary>
        public decimal LimitMaxAmount { get; set; }
        public DateTime Created { get; set; }
        public AuthorizationType Type { get; set; }
        public long OperationId { get; set; }
    }
}
