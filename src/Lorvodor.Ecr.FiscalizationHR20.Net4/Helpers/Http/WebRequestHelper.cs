/*
 * Sends one HTTP request per call through HttpWebRequest and returns the whole response body,
 * either as raw bytes or decoded as UTF-8 text. Each public method fixes the verb and the content
 * type, then hands off to Send. Send applies the headers, an optional client certificate and the
 * body, then buffers the response in memory. ReadString turns those bytes into a string. The
 * static constructor adds TLS 1.2 to the process-wide ServicePointManager settings before any of
 * these methods runs.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Helpers.Http
{
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

    /// <summary>
    /// HTTP helper used by the Net4 providers (HttpWebRequest, TLS 1.2).
    /// Returns the response body; a non-2xx answer leaves as the WebException of HttpWebRequest.GetResponse() with its Response intact.
    /// </summary>
    internal static class WebRequestHelper
    {
        /// <summary>
        /// In milliseconds, so 30 seconds; Send uses the same value for both the response timeout
        /// and the stream read/write timeout.
        /// </summary>
        private const int DefaultTimeout = 30000;

        static WebRequestHelper()
        {
            // The OR keeps the protocols already enabled and only adds TLS 1.2; the setting is
            // process-wide, so it also applies to other HttpWebRequest users in the AppDomain.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// A null json is sent as a zero-byte body, still as a POST with the JSON content type.
        /// </summary>
        public static string PostJson(string url, string json, int timeoutMilliseconds = DefaultTimeout)
        {
            return ReadString(Send("POST", url, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json ?? string.Empty), null, null, timeoutMilliseconds));
        }

        /// <summary>
        /// Unlike the other methods, this one returns the raw response bytes undecoded; a call
        /// whose third argument is only an int binds to the string-returning overload above, not to
        /// this one.
        /// </summary>
        public static byte[] PostJson(string url, string json, Dictionary<string, string> headers, int timeoutMilliseconds = DefaultTimeout)
        {
            return Send("POST", url, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json ?? string.Empty), headers, null, timeoutMilliseconds);
        }

        public static string PostJsonWithHeaders(string url, string json, Dictionary<string, string> headers, int timeoutMilliseconds = DefaultTimeout)
        {
            return ReadString(Send("POST", url, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json ?? string.Empty), headers, null, timeoutMilliseconds));
        }

        public static string GetWithHeaders(string url, Dictionary<string, string> headers, int timeoutMilliseconds = DefaultTimeout)
        {
            // The body is null, so Send sets no content type, and a Content-Type entry in headers
            // has no effect.
            return ReadString(Send("GET", url, null, null, headers, null, timeoutMilliseconds));
        }

        public static string PostByteArray(string url, byte[] body, Dictionary<string, string> headers, int timeoutMilliseconds = DefaultTimeout)
        {
            return ReadString(Send("POST", url, "application/octet-stream", body, headers, null, timeoutMilliseconds));
        }

        public static string PostSoapRequest(string url, string soapAction, string soapEnvelope, X509Certificate2 clientCertificate, int timeoutMilliseconds)
        {
            // The action is wrapped in literal double quotes, so urn:op goes out as "urn:op" with
            // the quotes included.
            var headers = new Dictionary<string, string> { { "SOAPAction", "\"" + soapAction + "\"" } };

            // The envelope is encoded as UTF-8 without a byte order mark; the certificate, when
            // given, is offered for TLS client authentication.
            return ReadString(Send("POST", url, "text/xml; charset=utf-8", new UTF8Encoding(false).GetBytes(soapEnvelope ?? string.Empty), headers, clientCertificate, timeoutMilliseconds));
        }

        private static byte[] Send(string method, string url, string contentType, byte[] body, Dictionary<string, string> headers, X509Certificate2 clientCertificate, int timeoutMilliseconds)
        {
            // A URL whose scheme yields a WebRequest subtype other than HttpWebRequest makes this
            // cast throw.
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // Timeout covers GetRequestStream and GetResponse; ReadWriteTimeout covers writing the
            // body and reading the response stream.
            request.Timeout = timeoutMilliseconds;
            request.ReadWriteTimeout = timeoutMilliseconds;

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // Accept and Content-Type are restricted headers on HttpWebRequest, and
                    // setting them through the Headers collection throws. They are therefore
                    // routed to the Accept property and to the local content type, and a
                    // Content-Type entry replaces the type the public method passed in.
                    if (string.Equals(header.Key, "Accept", System.StringComparison.OrdinalIgnoreCase))
                        request.Accept = header.Value;
                    else if (string.Equals(header.Key, "Content-Type", System.StringComparison.OrdinalIgnoreCase))
                        contentType = header.Value;
                    else
                        request.Headers[header.Key] = header.Value;
                }
            }

            if (clientCertificate != null)
                request.ClientCertificates.Add(clientCertificate);

            if (body != null)
            {
                // Content type and length are set only when there is a body; ContentLength must be
                // set before GetRequestStream, and the bytes written must match it. An empty array
                // still sends a zero-length body.
                request.ContentType = contentType;
                request.ContentLength = body.Length;
                using (var requestStream = request.GetRequestStream())
                {
                    requestStream.Write(body, 0, body.Length);
                }
            }

            // The response, its stream and the buffer are all disposed here, which releases the
            // connection before the bytes are returned.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            using (var memoryStream = new MemoryStream())
            {
                // With no response stream the result is an empty array, which ReadString turns
                // into an empty string.
                responseStream?.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        private static string ReadString(byte[] body)
        {
            // Null in gives null out; an empty array yields an empty string.
            if (body == null)
                return null;

            // StreamReader drops a UTF-8 byte order mark
            using (var reader = new StreamReader(new MemoryStream(body), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
