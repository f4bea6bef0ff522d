// Stand-in for Unity's web requests (UnityEngine.Networking): real HTTP through System.Net.Http on a background task.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public abstract class UploadHandler
    {
        internal byte[] data;
        public string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    /// <summary>Done when the response (or the failure) is in; yield it in a coroutine to wait.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    /// <summary>An HTTP request: GET unless made by Post; headers and the upload body are sent as given.</summary>
    public class UnityWebRequest
    {
        static readonly HttpClient Client = new HttpClient();
        readonly string url, method;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public UnityWebRequest(string url) : this(url, "GET") { }
        UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        /// <summary>A POST of the form-encoded text.</summary>
        public static UnityWebRequest Post(string uri, string postData) => new UnityWebRequest(uri, "POST")
        {
            uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData)) { contentType = "application/x-www-form-urlencoded" },
        };

        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        /// <summary>True for a response with a status of 400 or more.</summary>
        public bool isHttpError => responseCode >= 400;
        /// <summary>True when no response arrived (connection or protocol failure).</summary>
        public bool isNetworkError { get; private set; }

        public void SetRequestHeader(string name, string value) => headers.Add(new KeyValuePair<string, string>(name, value));

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(async () =>
            {
                try
                {
                    var request = new HttpRequestMessage(new HttpMethod(method), url);
                    foreach (var h in headers) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    if (uploadHandler != null)
                    {
                        request.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                        if (uploadHandler.contentType != null) request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
                    }
                    using HttpResponseMessage response = await Client.SendAsync(request);
                    responseCode = (long)response.StatusCode;
                }
                catch (Exception)
                {
                    isNetworkError = true;
                }
                op.isDone = true;
            });
            return op;
        }
    }
}
