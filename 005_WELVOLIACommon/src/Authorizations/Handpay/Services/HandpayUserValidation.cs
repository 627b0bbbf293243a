/*
 * Checks an amount against a profile's current handpay limit. A positive limit makes the amount
 * valid only up to and including the limit, which is reported in AmountLimit. A limit of 0 or
 * below, or no limit at all, accepts any amount. E.g. with a limit of 1000, 1000 passes and
 * 1000.01 fails.
 */
using WELVOLIA.Common.Authorizations.Entities;
using WELVOLIA.Common.Authorizations.Handpay.DataAccess;
using WELVOLIA.Common.Authorizations.ServiceContracts;

namespace WELVOLIA.Common.Authorizations.Handpay.Services
{
  public class HandpayUserValidation : IUserValidation
  {
    IHandpayAuthorizationDA handpayAuthorizationDA;

    public HandpayUserValidation()
    {
      handpayAuthorizationDA = new HandpayAuthorizationDA();
    }

    public UserValidation ValidAmount(long profileId, decimal amount)
    {
      decimal limitByProfile = handpayAuthorizationDA.GetLimitByProfile(profileId);

      UserValidation result = new UserValidation() { ProfileId = profileId ,Amount = amount};

      if (limitByProfile > 0.0M)
      {
        result.IsValid = amount <= limitByProfile ? true : false;
        result.AmountLimit = limitByProfile;
      }
      else
      {
        result.IsValid = true;
      }
      return result;
    }
  }
}
