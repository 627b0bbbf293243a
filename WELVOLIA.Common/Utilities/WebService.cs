/*
 * Helpers for XML web calls: building a UTF-8 POST request whose body is an XmlDocument, and
 * serializing or deserializing objects with XmlSerializer without namespace declarations. The
 * StringWriter subclass reports UTF-8, so the XML declaration written into the string names utf-8
 * instead of the StringWriter default of utf-16.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Net;

namespace WELVOLIA.Common.Utilities
{
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding { get { return Encoding.UTF8; } }
    }

    public static class WebRequestHelper 
    {
        /// <summary>
        /// The body is written before the method returns, so the caller only needs to call
        /// GetResponse. Default credentials are sent, and a null Proxy bypasses any configured
        /// proxy.
        /// </summary>
        public static WebRequest CreateWebRequestPOST(string UriAddress, XmlDocument Document)
        {
            WebRequest _web_request;

            _web_request = WebRequest.Create(UriAddress);
            _web_request.Method = "POST";
            _web_request.ContentType = "text/xml; charset=UTF-8";
            _web_request.Credentials = CredentialCache.DefaultCredentials;
            _web_request.Proxy = null;

            SetRequestBody(_web_request, Document.InnerXml);

            return _web_request;
        }

        private static void SetRequestBody(WebRequest WebRequest, String Body)
        {
            byte[] _byte_array;
            
            _byte_array = Encoding.UTF8.GetBytes(Body);
            // ContentLength counts UTF-8 bytes, not characters, and must be set before the request
            // stream is opened; an "é" adds 2 to it.
            WebRequest.ContentLength = _byte_array.Length;

            using (Stream _req_stream = WebRequest.GetRequestStream())
            {
                _req_stream.Write(_byte_array, 0, _byte_array.Length);
            }
        }
    }

    public class XmlSerializationHelper
    {
        public static String Serialize<T>(T Obj)
        {
            XmlSerializer _xml_serializer;
            XmlSerializerNamespaces _xsn;

            _xml_serializer = new XmlSerializer(typeof(T));
            _xsn = new XmlSerializerNamespaces();

            using (StringWriter _sw = new Utf8StringWriter())
            {
                // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding
                // xmlns:xsi and xmlns:xsd to the root element.
                _xsn.Add("", "");
                _xml_serializer.Serialize(_sw, Obj, _xsn);
                return _sw.ToString();
            }
        }

        /// <summary>
        /// Unlike Serialize, this uses the runtime type of obj, writes indented output and omits
        /// the XML declaration.
        /// </summary>
        internal static String CleanSerialize<T>(T obj)
        {
            XmlSerializerNamespaces _xml_ns;
            XmlSerializer _serializer;
            XmlWriterSettings _xml_settings;
            StringBuilder _str_builder;

            _xml_ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            _serializer = new XmlSerializer(obj.GetType());

            _xml_settings = new XmlWriterSettings();
            _xml_settings.Indent = true;
            _xml_settings.OmitXmlDeclaration = true;

            using (StringWriter _sw = new StringWriter())
            {
                using (XmlWriter _xw = XmlWriter.Create(_sw, _xml_settings))
                {
                    _serializer.Serialize(_xw, obj, _xml_ns);

                    return _sw.ToString();
                }
            }
        }

        public static T Deserialize<T>(String Xml)
        {
            XmlSerializer _xml_serializer;

            _xml_serializer = new XmlSerializer(typeof(T));

            // The text is read back through a stream of its UTF-8 bytes.
            using (MemoryStream _ms = new MemoryStream(Encoding.UTF8.GetBytes(Xml)))
            {
                return (T)_xml_serializer.Deserialize(_ms);
            }
        }
    }
}
