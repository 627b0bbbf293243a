/*
 * Site request kinds. Because ACCOUNT_ACTIVATION takes the value one, every member shared with
 * OCLDatacenterRequest_Type is one higher here; for example ACCOUNT_LOCK is 4 here and 3 there.
 */
using System.Xml.Serialization;
using WELVOLIA.Common.Schema;

namespace WELVOLIA.Common.OCL.Definitions
{
    public enum OCLSiteRequest_Type
    {
        UNKNOWN                             = 0,
        ACCOUNT_ACTIVATION                  = 1,
        ACCOUNT_UPDATE_PIN                  = 2,
        ACCOUNT_UPDATE_PERSONAL_DATA        = 3,
        ACCOUNT_LOCK                        = 4,
        GET_PROVIDERS_BY_ACCOUNT            = 5,
    }
}
