/*
 * Exposes the profile-limit queries and updates for handpay authorization by passing each call
 * straight to a HandpayAuthorizationDA created per instance, with no extra checks. Return values
 * and failure behaviour come from that data layer: the profile list and the limits grid come back
 * as read, and the two writes return false when nothing was written or an error was logged.
 */
using System.Collections.Generic;
using System.Data;
using WELVOLIA.Common.Authorizations.Handpay.DataAccess;
using WELVOLIA.Common.Authorizations.ServiceContracts;

namespace WELVOLIA.Common.Authorizations.Handpay.Services
{
  public class HandpayAuthorizedProfiles : IAuthorizedProfiles
  {
    IHandpayAuthorizationDA handpayAuthorizationDA;

    public HandpayAuthorizedProfiles()
    {
      handpayAuthorizationDA = new HandpayAuthorizationDA();
    }

    public List<long> GetAuthorizedProfilesByAmount(decimal amount)
    {
      return handpayAuthorizationDA.GetAuthorizedProfilesByAmount(amount);
    }

    public DataSet GetAllAuthorizedProfilesLimits(string profileName)
    {
      return handpayAuthorizationDA.GetAllAuthorizedProfilesLimits(profileName);
    }

    public bool UpdateProfileLimit(int id, decimal limitValue)
    {
      return handpayAuthorizationDA.UpdateProfileLimit(id, limitValue);
    }

    public bool AddProfileLimit(int profileId, decimal limitValue)
    {
      return handpayAuthorizationDA.AddProfileLimit(profileId, limitValue);
    }

  }
}
