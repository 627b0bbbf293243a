/*
 * Checks a handpay amount against the profile's current limit.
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

        /// <summary>
        /// A limit above 0 makes the amount valid when it does not exceed the limit, and
        /// AmountLimit records that limit. A limit of 0 or below, including a profile without limit
        /// rows, counts as unlimited and leaves AmountLimit null. Example: a limit of 1000 accepts
        /// 1000 and rejects 1000.01. UserId is not set and stays 0.
        /// </summary>
        public UserValidation ValidAmount(long profileId, decimal amount, string isoCode)
        {
            var limitProfile = handpayAuthorizationDA.GetLimitByProfile(profileId, isoCode);
            var result = new UserValidation()
            {
                ProfileId = profileId,
                Amount = amount
            };

            if (limitProfile > 0)
            {
                result.IsValid = amount <= limitProfile;
                result.AmountLimit = limitProfile;
            }
            else
            {
                result.IsValid = true;
            }

            return result;
        }
    }
}
