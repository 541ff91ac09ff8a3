// Stand-in for the Unity engine's WWW and WWWForm, so the game builds and runs headless on .NET: a real HTTP
// request made in the background with System.Net.Http, done when isDone turns true (a coroutine may yield it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();
        volatile bool done;
        string failure;
        byte[] body = new byte[0];

        public WWW(string url, WWWForm form)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(form.data) };
            foreach (var h in form.headers)
                if (!request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
            Start(request);
        }

        void Start(HttpRequestMessage request)
        {
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await client.SendAsync(request))
                    {
                        body = await response.Content.ReadAsByteArrayAsync();
                        int status = (int)response.StatusCode;
                        if (status >= 400) failure = status + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e) { failure = e.InnerException?.Message ?? e.Message; }
                finally { request.Dispose(); done = true; }
            });
        }

        public bool isDone { get { return done; } }
        // Unity 4 sets error for an HTTP status of 400 and above and still keeps the body.
        public string error { get { return done ? failure : null; } }
        /// <summary>
        /// This stub always decodes the body as UTF-8, whatever charset the response's Content-Type
        /// names, while Unity's text uses that charset when the response gives one.
        /// </summary>
        public string text { get { return done ? Encoding.UTF8.GetString(body) : ""; } }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
    }

    public class WWWForm
    {
        readonly List<(string name, byte[] value, string fileName, string mimeType)> fields = new List<(string, byte[], string, string)>();
        readonly string boundary = Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) { fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            fields.Add((fieldName, contents ?? new byte[0], fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
        }

        bool Multipart { get { return fields.Any(f => f.fileName != null); } }

        // With binary data the body is multipart/form-data, otherwise application/x-www-form-urlencoded.
        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "Content-Type", Multipart ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded" }
                };
            }
        }

        public byte[] data
        {
            get
            {
                if (!Multipart)
                    return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f =>
                        WWW.EscapeURL(f.name) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(f.value)))));
                var stream = new MemoryStream();
                void Write(string s) { byte[] b = Encoding.UTF8.GetBytes(s); stream.Write(b, 0, b.Length); }
                foreach (var f in fields)
                {
                    Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
                    if (f.fileName != null) Write("; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mimeType);
                    else Write("\r\nContent-Type: text/plain; charset=\"utf-8\"");
                    Write("\r\n\r\n");
                    stream.Write(f.value, 0, f.value.Length);
                    Write("\r\n");
                }
                Write("--" + boundary + "--\r\n");
                return stream.ToArray();
            }
        }
    }
}
