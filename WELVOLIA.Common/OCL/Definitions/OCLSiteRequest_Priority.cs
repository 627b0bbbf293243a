/*
 * Two request priority levels backed by int, with LOW at zero, which makes it the default.
 */
using WELVOLIA.Common.OCL.Interface;
using System.Data.SqlClient;
using System.Xml.Serialization;

namespace WELVOLIA.Common.OCL.Definitions
{
    public enum OCLSiteRequest_Priority : int
    {
        LOW                 = 0,
        HIGH                = 1,
    }
}
