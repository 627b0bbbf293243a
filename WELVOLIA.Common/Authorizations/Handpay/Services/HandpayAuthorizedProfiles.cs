/*
 * Thin service layer that forwards each call unchanged to a HandpayAuthorizationDA created in the
 * constructor. Error handling therefore follows the data-access methods. The profile lookup
 * rethrows after logging, while the listing, update and add methods swallow errors and return the
 * DataSet as it stands or false.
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
        public List<long> GetAuthorizedProfilesByAmount(decimal amount, string isoCode)
        {
            return handpayAuthorizationDA.GetAuthorizedProfilesByAmount(amount, isoCode);
        }

        public DataSet GetAllAuthorizedProfilesLimits(string profileName)
        {
            return handpayAuthorizationDA.GetAllAuthorizedProfilesLimits(profileName);
        }

        /// <summary>
        /// The id here is an authorization_limits row id (al_id), not a profile id, unlike
        /// profileId in AddProfileLimit.
        /// </summary>
        public bool UpdateProfileLimit(int id, decimal limitValue, decimal limitValue2)
        {
            return handpayAuthorizationDA.UpdateProfileLimit(id, limitValue, limitValue2);
        }

        public bool AddProfileLimit(int profileId, decimal limitValue, decimal limitValue2)
        {
            return handpayAuthorizationDA.AddProfileLimit(profileId, limitValue, limitValue2);
        }
    }
}
