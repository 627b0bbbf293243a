/*
 * Reads an HTTP response body as UTF-8 text, whatever charset it declares, and parses it into an
 * XmlDocument.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace WELVOLIA.Common.Utilities.Extensions
{
  public static class HttpWebResponseExtensions
  {
    public static XmlDocument Read(this HttpWebResponse Response)
    {
      XmlDocument XmlDocument;

      XmlDocument = new XmlDocument();
      // With no resolver, external DTDs and entities referenced by the response are not fetched.
      XmlDocument.XmlResolver = null;

      using (Stream Stream = Response.GetResponseStream())
      {
        using (StreamReader StreamReader = new StreamReader(Stream, Encoding.UTF8))
        {
          // Malformed XML throws XmlException to the caller; the streams are disposed, but the
          // response itself is left to the caller.
          XmlDocument.LoadXml(StreamReader.ReadToEnd());
        } // StreamReader
      } // Stream

      return XmlDocument;
    }
  }
}
