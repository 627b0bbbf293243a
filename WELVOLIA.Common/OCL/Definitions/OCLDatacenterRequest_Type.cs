/*
 * Datacenter request kinds. Members with the same name as in OCLSiteRequest_Type have different
 * values, for example ACCOUNT_UPDATE_PIN is 1 here and 2 there, so convert between the two by name
 * and not by number.
 */
using System.Xml.Serialization;
using WELVOLIA.Common.OCL.Interface;
using WELVOLIA.Common.Schema;

namespace WELVOLIA.Common.OCL.Definitions
{
    public enum OCLDatacenterRequest_Type
    {
        UNKNOWN                             = 0,
        ACCOUNT_UPDATE_PIN                  = 1,
        ACCOUNT_UPDATE_PERSONAL_DATA        = 2,
        ACCOUNT_LOCK                        = 3,
        ACCOUNT_RECHARGE                    = 4,
        ACCOUNT_WITHDRAWAL                  = 5,
    }
}
