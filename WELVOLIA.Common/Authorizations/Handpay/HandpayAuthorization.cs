/*
 * Decides whether a profile may authorize a handpay amount by itself and, if not, which profiles
 * could.
 */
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
            this.userValidation = new HandpayUserValidation();
            this.authorizedProfiles = new HandpayAuthorizedProfiles();
        }

        /// <summary>
        /// Authorized is true when the profile's own limit covers the amount. Otherwise it is false
        /// and AuthorizedProfiles lists the profiles whose limits do. AuthorizedProfiles stays null
        /// when authorized, and AuthorizedUsers is never set here.
        /// </summary>
        public AuthorizationResult IsAuthorized(IEntityToAuthorize entity, string isoCode)
        {
            var result = new AuthorizationResult();

            if (this.userValidation.ValidAmount(entity.ProfileId, entity.Amount, isoCode).IsValid)
            {
                result.Authorized = true;
            }
            else
            {
                result.Authorized = false;
                result.AuthorizedProfiles = this.authorizedProfiles.GetAuthorizedProfilesByAmount(entity.Amount, isoCode);
            }

            return result;
        }
    }
}
