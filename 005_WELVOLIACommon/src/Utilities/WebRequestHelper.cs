using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace WELVOLIA.Common.Utilities
{
  public static class WebRequestHelper
  {
    #region Methods

    #region " HttWebRequest "

    /// <summary>
    /// The body is written while building, so the caller only has to get the response.
    /// </summary>
    public static WebRequest CreateWebRequestPOST(string UriAddress, XmlDocument Document)
    {
      // Create a request using a URL that can receive a post.
      WebRequest WebRequest = WebRequest.Create(UriAddress);

      // Set the Method property of the request to POST.
      WebRequest.Method = "POST";

      // Set the ContentType property of the WebRequest.
      WebRequest.ContentType = "text/xml; charset=UTF-8";

      // Set the Credentials property
      WebRequest.Credentials = CredentialCache.DefaultCredentials;

      // Sets the Proxy property of a WebRequest or WebClient instance to null to override the default proxy settings with no proxy.
      WebRequest.Proxy = null;

      SetRequestBody(WebRequest, Document.InnerXml);

      return WebRequest;
    }
    #endregion

    #region HttpWebRequest

    // PURPOSE: Set request body.
    //  PARAMS:
    //      - INPUT:
    //            - WebRequest
    //            - Body
    // RETURNS:
    //
    private static void SetRequestBody(WebRequest WebRequest, string Body)
    {
      // Create POST data as a Byte array
      Byte[] temp = Encoding.UTF8.GetBytes(Body);

      // ContentLength is the UTF-8 byte count, not the character count, and must be set before the
      // stream is opened.
      WebRequest.ContentLength = temp.Length;

      // Get the request stream.
      using (Stream RequestStream = WebRequest.GetRequestStream())
      {
        // Write the data to the request stream.
        RequestStream.Write(temp, 0, temp.Length);
      } // RequestStream
    }

    #endregion

    #region HttpWebResponse

    #endregion

    #endregion
  } // WebRequestHelper
}
