/*
 * Extension that reads an entire HTTP response body as UTF-8 text and parses it into an
 * XmlDocument. XmlResolver is null, so external DTDs and entities are not fetched, and malformed
 * XML throws XmlException.
 */
using System;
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
      XmlDocument _result = new XmlDocument();
      _result.XmlResolver = null;

      using (Stream _response_stream = Response.GetResponseStream())
      {
        using (StreamReader _stream_reader = new StreamReader(_response_stream, Encoding.UTF8))
        {
          String _output = _stream_reader.ReadToEnd ();
          _result.LoadXml (_output);
        }
      }
      return _result;
    }
  }

}
