// Stand-in for the v3 mail-send HTTP API (SendGrid's POST /v3/mail/send): a loopback listener that keeps each mail as a file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    /// <summary>
    /// Answers POST /v3/mail/send on loopback: 401 without a Bearer key, 400 with
    /// {"errors":[{"field","message"}]} when a required part of the JSON body is missing, otherwise
    /// 202 with an empty body after writing the body as a .json file to Folder.
    /// </summary>
    public sealed class MailApi
    {
        readonly HttpListener listener = new HttpListener();
        int count;

        public string Folder { get; }
        /// <summary>"http://127.0.0.1:port/"; the send address is BaseUrl + "v3/mail/send".</summary>
        public string BaseUrl { get; }

        /// <summary>Port 0 picks a free port.</summary>
        public MailApi(string folder, int port = 0)
        {
            Folder = folder;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
        }

        public void Start()
        {
            Directory.CreateDirectory(Folder);
            listener.Start();
            Serve();
        }

        public void Stop() => listener.Stop();

        async void Serve()
        {
            while (listener.IsListening)
            {
                try
                {
                    Answer(await listener.GetContextAsync());
                }
                catch (Exception)
                {
                    if (!listener.IsListening) return;
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string key = request.Headers["Authorization"] ?? "", error = null;
            int status = 202;
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/v3/mail/send")
            {
                status = 404;
                error = "path";
            }
            else if (!key.StartsWith("Bearer ") || key.Trim().Length == 6)
            {
                // Any key after "Bearer " gets through, unlike SendGrid, which answers 401 to a
                // key it does not know.
                status = 401;
                error = "authorization";
            }
            else
            {
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                JObject mail = null;
                try { mail = JObject.Parse(body); } catch (Newtonsoft.Json.JsonException) { }
                bool Has(string path) => mail.SelectTokens(path).Any(t => t.Type == JTokenType.String && ((string)t).Length > 0);
                // Only these five parts are checked, each just for a non-empty string; SendGrid
                // checks more, such as whether the addresses are well formed.
                error = mail == null ? "body" : !Has("personalizations[*].to[*].email") ? "personalizations"
                    : !Has("from.email") ? "from.email" : !Has("subject") ? "subject" : !Has("content[*].value") ? "content" : null;
                // Nothing is delivered: on success the body is only written to Folder, while
                // SendGrid queues the mail for sending.
                if (error != null)
                    status = 400;
                else
                    File.WriteAllText(Path.Combine(Folder, $"mail-{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{++count}.json"), body);
            }
            context.Response.StatusCode = status;
            if (error != null)
            {
                var bytes = Encoding.UTF8.GetBytes(new JObject { ["errors"] = new JArray(new JObject { ["field"] = error, ["message"] = error + " is missing or invalid" }) }.ToString(Newtonsoft.Json.Formatting.None));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }
    }
}
