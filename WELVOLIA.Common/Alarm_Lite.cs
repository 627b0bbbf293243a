/*
 * Declares the Alarm_Lite class, which has no members of its own.
 */
using System.Data.SqlClient;
using System.Xml.XPath;

namespace WELVOLIA.Common
{
    public class Alarm_Lite
    {

    }


}
