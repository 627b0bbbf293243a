/*
 * Decides whether a profile may approve a handpay amount on its own. IsAuthorized asks
 * HandpayUserValidation to check the amount against the profile's limit. When the check passes,
 * the result only sets Authorized and leaves AuthorizedProfiles null; otherwise it also lists the
 * profiles whose current limit covers the amount. AuthorizedUsers is never filled here.
 */
using WELVOLIA.Common.Authorizations.Constants;
using WELVOLIA.Common.Authorizations.Entities;
using WELVOLIA.Common.Authorizations.Handpay.Services;
using WELVOLIA.Common.Authorizations.ServiceContracts;

namespace WELVOLIA.Common.Authorizations.Handpay
{
  public class HandpayAuthorization : ICustomAuthorization
  {
    
    private IUserValidation userValidation;
    private IAuthorizedProfiles authorizedProfiles;
    
    public HandpayAuthorization()
    {
      userValidation = new HandpayUserValidation();
      authorizedProfiles = new HandpayAuthorizedProfiles();
    }

    public AuthorizationResult IsAuthorized(IEntityToAuthorize entity)
    {
      AuthorizationResult result = new AuthorizationResult();
      if (userValidation.ValidAmount(entity.ProfileId, entity.Amount).IsValid)
      {
        result.Authorized = true;
      }
      else
      {
        result.Authorized = false;
        result.AuthorizedProfiles = authorizedProfiles.GetAuthorizedProfilesByAmount(entity.Amount);
      }
      return result;
    }
  }
}
