/*
 * Carries one authorization audit record, stored as a row of authorization_audit: the requesting
 * user and profile, the authorizing user and profile, the amount, the limit range in force, the
 * time and the type.
 */
using System;
using WELVOLIA.Common.Authorizations.Constants;

namespace WELVOLIA.Common.Authorizations.Entities
{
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
    public decimal LimitMaxAmount { get; set; }
    public DateTime Created { get; set; }
    public AuthorizationType Type { get; set; }
  }
}
