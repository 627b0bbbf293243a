/*
 * Service-level contract for profile limits that repeats the two read queries of the handpay
 * data-access contract, without its write methods.
 */
using System.Collections.Generic;
using System.Data;

namespace WELVOLIA.Common.Authorizations.ServiceContracts
{
  public interface IAuthorizedProfiles
  {    
    List<long> GetAuthorizedProfilesByAmount(decimal amount, string isoCode);
    DataSet GetAllAuthorizedProfilesLimits(string profileName);
  }
}
