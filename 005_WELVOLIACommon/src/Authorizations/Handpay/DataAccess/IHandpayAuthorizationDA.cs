/*
 * Data-access contract for per-profile handpay limits: lookups by amount, by profile or by profile
 * name, plus update and add calls that return success as bool.
 */
using System.Collections.Generic;
using System.Data;

namespace WELVOLIA.Common.Authorizations.Handpay.DataAccess
{
  public interface IHandpayAuthorizationDA
  {
    List<long> GetAuthorizedProfilesByAmount(decimal amount);
    decimal GetLimitByProfile(long profileId);
    DataSet GetAllAuthorizedProfilesLimits(string profileName);
    bool UpdateProfileLimit(int id, decimal limitValue);
    bool AddProfileLimit(int profileId, decimal limitValue);
  }
}
