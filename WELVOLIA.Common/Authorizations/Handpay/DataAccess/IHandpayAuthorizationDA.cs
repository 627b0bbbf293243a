/*
 * Data-access contract for amount limits per profile. The read queries take an ISO code or a
 * profile name. The two write methods take an int id and two limit values, and report through a
 * bool.
 */
using System.Collections.Generic;
using System.Data;

namespace WELVOLIA.Common.Authorizations.Handpay.DataAccess
{
  public interface IHandpayAuthorizationDA
  {
    List<long> GetAuthorizedProfilesByAmount(decimal amount, string isoCode);
    decimal GetLimitByProfile(long profileId, string isoCode);
    DataSet GetAllAuthorizedProfilesLimits(string profileName);
    bool UpdateProfileLimit(int id, decimal limitValue, decimal limitValue2);
    bool AddProfileLimit(int profileId, decimal limitValue, decimal limitValue2);
  }
}
