/*
 * Service contract mirroring two read methods of IHandpayAuthorizationDA, with identical
 * signatures.
 */
using System.Collections.Generic;
using System.Data;

namespace WELVOLIA.Common.Authorizations.ServiceContracts
{
  public interface IAuthorizedProfiles
  {
    List<long> GetAuthorizedProfilesByAmount(decimal amount);
    DataSet GetAllAuthorizedProfilesLimits(string profileName);
  }
}
