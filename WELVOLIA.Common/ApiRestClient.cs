/*
 * Sends HTTP requests to a configured endpoint and turns each reply into an ApiRestClientResponse.
 * Send appends a formatted path to the endpoint and, for PUT and POST, writes the dictionary as a
 * flat JSON object. When the status description reads "OK", it pulls "Success" and "Value" out of
 * the body with Parse. SendText posts raw bytes and extracts the text between msn and code tags.
 * Exceptions inside either method are logged, prefixed with the log indicator, and returned as a
 * response whose Status is "Exception".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
    public class ApiRestClient
    {
        private readonly string _endpoint;
        /// <summary>
        /// Prefix for every logged error; the one-argument constructor leaves it null, which string
        /// concatenation treats as empty.
        /// </summary>
        private readonly string _log_message_indicator;

        public ApiRestClient(string endpoint, string log_message_indicator)
        {
            _endpoint = endpoint;
            _log_message_indicator = log_message_indicator;
        }

        public ApiRestClient(string endpoint)
        {
            _endpoint = endpoint;
        }

        public ApiRestClientResponse Send(Dictionary<string, string> data, ApiRestClientHttpMethod method, string path, params object[] args)
        {
            try
            {
                var json = "";

                WebRequest webRequest = WebRequest.Create(string.Format(string.Format("{0}{1}", _endpoint, path), args));

                // The enum member name is used verbatim as the HTTP verb.
                webRequest.Method = method.ToString();

                // Detecct if need send data
                if ((webRequest.Method == ApiRestClientHttpMethod.PUT.ToString()) || (webRequest.Method == ApiRestClientHttpMethod.POST.ToString()))
                {
                    // Only PUT and POST read data, so other methods may pass null for it.
                    var sb = new StringBuilder();
                    sb.Append("{");

                    // JsonConvert.ToString quotes and escapes both key and value, so every value
                    // is sent as a JSON string.
                    foreach (KeyValuePair<string, string> entry in data)
                        sb.AppendFormat(" {0}: {1}, ", Newtonsoft.Json.JsonConvert.ToString(entry.Key), Newtonsoft.Json.JsonConvert.ToString(entry.Value));

                    // Drops the trailing ", ": one pair gives { "a": "1" }, and an empty
                    // dictionary gives { }.
                    if (data.Count > 0) sb.Length -= 2;

                    sb.Append(" }");

                    json = sb.ToString();

                    // Create body data as bytes
                    var byteArray = Encoding.UTF8.GetBytes(json);

                    // 2. Setting Web Request content type
                    webRequest.ContentType = "application/json";
                    // Length is the UTF-8 byte count, not the character count, and must be set
                    // before the request stream is opened.
                    webRequest.ContentLength = byteArray.Length;

                    // 3. WriteData
                    using (Stream postStream = webRequest.GetRequestStream())
                    {
                        postStream.Write(byteArray, 0, byteArray.Length);
                    }
                }

                // 4. Read response
                using (WebResponse webResponse = webRequest.GetResponse())
                {
                    var success = false;
                    var data_ = "";

                    // Success depends on the status description text rather than the numeric code;
                    // other statuses return Success false and empty Data.
                    if (((HttpWebResponse)webResponse).StatusDescription == "OK")
                    {
                        using (Stream stream = webResponse.GetResponseStream())
                        {
                            StreamReader reader = new StreamReader(stream);
                            var result = reader.ReadToEnd();
                            Dictionary<string, string> dictionaryResult = Parse(result);

                            // TryParse leaves success false when the value is not a boolean; Parse
                            // has already stripped the quotes, so "true" parses.
                            if (dictionaryResult.ContainsKey("Success")) bool.TryParse(dictionaryResult["Success"], out success);
                            // Parse scans the whole body, nested keys included, so this is the
                            // first "Value" matched; later ones become Value1, Value2 and so on.
                            if (dictionaryResult.ContainsKey("Value")) data_ = dictionaryResult["Value"];
                        }
                    }

                    // Return result
                    return new ApiRestClientResponse
                    {
                        Success = success,
                        Status = ((HttpWebResponse)webResponse).StatusDescription,
                        Data = data_
                    };
                }
            }
            catch (Exception ex)
            {
                Log.Error(_log_message_indicator + ex);
                // Exceptions from creating, writing or reading the request all end here, with the
                // exception message in Data.
                return new ApiRestClientResponse { Success = false, Status = "Exception", Data = ex.Message };
            }
        }

        /// <summary>
        /// Posts to the bare endpoint without a path; only POST writes the bytes, and every other
        /// method sends no body.
        /// </summary>
        public ApiRestClientResponse SendText(byte[] byteArray, ApiRestClientHttpMethod method)
        {
            try
            {
                var responseBody = string.Empty;

                WebRequest webRequest = WebRequest.Create(_endpoint);
                webRequest.Method = method.ToString();

                if (webRequest.Method == ApiRestClientHttpMethod.POST.ToString())
                {
                    // 2. Setting Web Request content type
                    webRequest.ContentType = "application/json";
                    webRequest.ContentLength = byteArray.Length;

                    // 3. WriteData
                    using (Stream postStream = webRequest.GetRequestStream())
                    {
                        postStream.Write(byteArray, 0, byteArray.Length);
                    }
                }

                // 4. Read response
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    var success = false;
                    var status = string.Empty;
                    // status collects the msn text and is returned as Data; data_ collects the
                    // code text and is returned as ResponseCode.
                    var data_ = string.Empty;

                    if (webResponse.StatusDescription == "OK")
                    {
                        try
                        {
                            using (Stream stream = webResponse.GetResponseStream())
                            {
                                StreamReader reader = new StreamReader(stream);
                                responseBody = reader.ReadToEnd();
                                // Success turns true as soon as the body is read, whether or not
                                // either tag is found.
                                success = true;

                                // IndexOf returns -1 for a missing tag, giving startIndex 4, which
                                // fails the check below; "<msn>ok</msn>" gives start 5, end 7,
                                // length 2 and yields "ok".
                                int startIndex = responseBody.IndexOf("<msn>") + "<msn>".Length;
                                int endIndex = responseBody.IndexOf("</msn>");
                                if (startIndex >= "<msn>".Length && endIndex >= startIndex)
                                {
                                    var length = endIndex - startIndex;
                                    status = responseBody.Substring(startIndex, length);
                                }

                                startIndex = responseBody.IndexOf("<code>") + "<code>".Length;
                                endIndex = responseBody.IndexOf("</code>");
                                if (startIndex >= "<code>".Length && endIndex >= startIndex)
                                {
                                    var length = endIndex - startIndex;
                                    data_ = responseBody.Substring(startIndex, length);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure here is logged with the URL and any body read so far, and
                            // the response is still returned with whatever was set.
                            var message = _log_message_indicator + ex.ToString() + " - Api URL: " + _endpoint;
                            if(!string.IsNullOrEmpty(responseBody))
                                message = message + " - Response: " + responseBody;
                            Log.Error(message);
                        }
                    }

                    // Return result
                    return new ApiRestClientResponse
                    {
                        Success = success,
                        Status = webResponse.StatusDescription,
                        Data = status,
                        ResponseBody = responseBody,
                        ResponseCode = data_,
                        StatusCode = webResponse.StatusCode
                    };
                }
            }
            catch (Exception ex)
            {
                Log.Error(_log_message_indicator + ex + " - Api URL: " + _endpoint);
                // The outer catch reports NotFound whatever the actual cause.
                return new ApiRestClientResponse { Success = false, Status = "Exception", Data = ex.Message, StatusCode = HttpStatusCode.NotFound };
            }
        }

        public Dictionary<string, string> Parse(string input)
        {
            var resultDict = new Dictionary<string, string>();
            try
            {
                // pattern to parse a json -- Format "key": "value"
                var regex = new Regex("\"(\\w+)\"\\s*:\\s*(\"(?:[^\"\\\\]|\\\\.)*\"|\\[[^\\]]*\\]|[^,}\\r\\n]*)");

                var matches = regex.Matches(input);
                foreach (Match m in matches)
                {
                    // All double quotes and CR/LF are removed from key and value, while
                    // backslashes from escapes stay in place.
                    var keyRaw = m.Groups[1].Value?.Trim()?.Replace("\"", null)?.Replace("\r", null)?.Replace("\n", null);
                    var value = m.Groups[2].Value?.Trim()?.Replace("\"", null)?.Replace("\r", null)?.Replace("\n", null);

                    // A quoted value ending in a comma, such as "x,", becomes x.
                    if (!string.IsNullOrEmpty(value) && value.EndsWith(","))
                        value = value.Substring(0, value.Length - 1);
                    // Repeated keys get numeric suffixes instead of making Add throw.
                    resultDict.Add(getAvailableKey(resultDict, keyRaw, keyRaw), value);
                }
            }
            catch (Exception ex)
            {
                // On failure the pairs collected so far are still returned.
                Log.Error(_log_message_indicator + ex);
            }
            return resultDict;
        }

        /// <summary>
        /// Recursively tries keyRaw, keyRaw1, keyRaw2 and so on: a third "id" finds "id" and "id1"
        /// taken and returns "id2". A real "id1" arriving after a duplicate "id" becomes "id11".
        /// </summary>
        private string getAvailableKey(Dictionary<string, string> resultDict, string keyRaw, string keyCandidate, int keySuffix = 0)
        {
            if (resultDict.ContainsKey(keyCandidate))
            {
                keySuffix++;
                keyCandidate = string.Format("{0}{1}", keyRaw, keySuffix);
                return getAvailableKey(resultDict, keyRaw, keyCandidate, keySuffix);
            }
            else
                return keyCandidate;
        }
    }

    /// <summary>
    /// Send fills only Success, Status and Data; SendText also sets ResponseBody, ResponseCode and
    /// StatusCode.
    /// </summary>
    public class ApiRestClientResponse
    {
        public bool Success { get; set; }
        public string Status { get; set; }
        public string Data { get; set; }
        public string ResponseBody { get; set; }
        public string ResponseCode { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
