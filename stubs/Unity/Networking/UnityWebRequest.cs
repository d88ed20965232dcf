// Stand-in for Unity (UnityEngine.Networking): UnityWebRequest over HttpClient, with one cookie store for the whole process.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data)
        {
            sectionName = name;
            sectionData = Encoding.UTF8.GetBytes(data ?? "");
        }

        public string sectionName { get; }
        public byte[] sectionData { get; }
    }

    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData)
        {
            return false;
        }

        public void Dispose()
        {
        }
    }

    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; } = new byte[0];

        public string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        // Like Unity, cookies set by a server are kept for the whole process and sent back to it.
        private static readonly CookieContainer s_Cookies = new CookieContainer();
        private static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler
        {
            CookieContainer = s_Cookies,
            UseCookies = true
        });

        private readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();
        private List<IMultipartFormSection> m_Form;

        public string url;
        public string method;
        /// <summary>
        /// Never read here: certificates go through HttpClient's own validation, while Unity asks
        /// the assigned handler to accept them.
        /// </summary>
        public CertificateHandler certificateHandler;
        public DownloadHandler downloadHandler = new DownloadHandler();
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        /// <summary>
        /// Unlike Unity, where this constructor leaves downloadHandler null, every request here
        /// starts with a DownloadHandler that receives the body.
        /// </summary>
        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET");
        }

        /// <summary>
        /// A multipart/form-data POST of the sections (an empty body when there are none, as Unity sends).
        /// </summary>
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            UnityWebRequest request = new UnityWebRequest(uri, "POST");
            request.m_Form = multipartFormSections ?? new List<IMultipartFormSection>();
            return request;
        }

        public void SetRequestHeader(string name, string value)
        {
            m_RequestHeaders[name] = value;
        }

        /// <summary>
        /// The value set with SetRequestHeader, or "" when none was set.
        /// </summary>
        public string GetRequestHeader(string name)
        {
            string value;
            return m_RequestHeaders.TryGetValue(name, out value) ? value : "";
        }

        /// <summary>
        /// The response header, repeated values joined with ", "; null when the response has none.
        /// </summary>
        public string GetResponseHeader(string name)
        {
            foreach (KeyValuePair<string, string> kvp in m_ResponseHeaders)
            {
                if (string.Equals(kvp.Key, name, StringComparison.OrdinalIgnoreCase)) return kvp.Value;
            }
            return null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return m_ResponseHeaders;
        }

        /// <summary>
        /// Runs the request on a thread-pool task; the operation is done when the reply (or the failure) is in.
        /// An HTTP error status is a ProtocolError with a readable body; no reply at all is a ConnectionError.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // No guard against a second call here, so each call sends the request again, where
            // Unity throws InvalidOperationException for a request already sent.
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(async () =>
            {
                HttpRequestMessage message = null;
                try
                {
                    message = BuildMessage();
                    using (HttpResponseMessage response = await s_Client.SendAsync(message).ConfigureAwait(false))
                    {
                        downloadHandler.data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        responseCode = (long)response.StatusCode;
                        AddHeaders(response.Headers);
                        AddHeaders(response.Content.Headers);
                        if (response.IsSuccessStatusCode)
                        {
                            result = Result.Success;
                        }
                        else
                        {
                            result = Result.ProtocolError;
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = e.InnerException != null ? e.Message + " (" + e.InnerException.Message + ")" : e.Message;
                }
                finally
                {
                    message?.Dispose();
                    Thread.MemoryBarrier();
                    op.isDone = true;
                }
            });
            return op;
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose frees the native request and disposes its handlers.
        /// </summary>
        public void Dispose()
        {
        }

        private HttpRequestMessage BuildMessage()
        {
            // Unlike Unity, the URL first goes through StandIn.Rewrite, so a request to a .example
            // host may be sent to another server.
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), StandIn.Rewrite(url));
            if (m_Form != null)
            {
                // The body as Unity writes it: one form-data part per section, no body when there are none.
                string boundary = Guid.NewGuid().ToString("N");
                List<byte> body = new List<byte>();
                foreach (IMultipartFormSection section in m_Form)
                {
                    body.AddRange(Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + section.sectionName + "\"\r\n\r\n"));
                    body.AddRange(section.sectionData);
                    body.AddRange(Encoding.UTF8.GetBytes("\r\n"));
                }
                if (m_Form.Count > 0)
                {
                    body.AddRange(Encoding.UTF8.GetBytes("--" + boundary + "--\r\n"));
                }
                message.Content = new ByteArrayContent(body.ToArray());
                message.Content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
            }
            foreach (KeyValuePair<string, string> kvp in m_RequestHeaders)
            {
                if (!message.Headers.TryAddWithoutValidation(kvp.Key, kvp.Value) && message.Content != null)
                {
                    message.Content.Headers.TryAddWithoutValidation(kvp.Key, kvp.Value);
                }
            }
            return message;
        }

        private void AddHeaders(HttpHeaders headers)
        {
            foreach (KeyValuePair<string, IEnumerable<string>> h in headers)
            {
                m_ResponseHeaders[h.Key] = string.Join(", ", h.Value);
            }
        }
    }
}
