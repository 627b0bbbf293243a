/*
 * Carries the outcome of an authorization check: a flag plus lists of profile and user ids.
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
