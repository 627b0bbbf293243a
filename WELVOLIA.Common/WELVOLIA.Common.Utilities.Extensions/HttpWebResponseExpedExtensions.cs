// ReadExped: the XML answer of the blacklist service read from its HTTP response (Customers.CallService);
// the body is read as HttpWebResponseExtensions.Read reads every service answer.
using System.Net;
using System.Xml;

namespace WELVOLIA.Common.Utilities.Extensions
{
  public static class HttpWebResponseExpedExtensions
  {
    public static XmlDocument ReadExped(this HttpWebResponse Response)
    {
      return Response.Read();
    } // ReadExped
  } // HttpWebResponseExpedExtensions
}
