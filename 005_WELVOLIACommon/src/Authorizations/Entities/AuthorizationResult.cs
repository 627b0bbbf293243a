/*
 * Reports whether an action is authorized and, if not, which profiles or users could authorize it.
 */
using System.Collections.Generic;

namespace WELVOLIA.Common.Authorizations.Entities
{
  public class AuthorizationResult
  {
    public bool Authorized { get; set; }
    public List<long> AuthorizedProfiles { get; set; }
    public List<long> AuthorizedUsers { get; set; }
  }
}
