// Stand-in for the HTTP request library the game uses (HTTP.Request and its Response), written
// from how the game calls it: Send() runs the request in the background with HttpClient and the
// game polls isDone, so no frame loop is needed.
using System;
using System.Collections;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP
{
    public class Request
    {
        static readonly HttpClient client = new HttpClient();

        readonly string method;
        readonly string url;
        readonly byte[] bytes;
        readonly IDictionary headers;

        public volatile bool isDone;
        public Response response;
        public Exception exception;

        public Request(string method, string url) : this(method, url, null) { }

        // The body is sent as given, with no Content-Type.
        public Request(string method, string url, byte[] bytes)
        {
            this.method = method;
            this.url = url;
            this.bytes = bytes;
        }

        // A POST of the form's data with the form's headers (its Content-Type among them).
        public Request(string url, WWWForm form)
        {
            method = "POST";
            this.url = url;
            bytes = form.data;
            headers = form.headers;
        }

        public void Send()
        {
            isDone = false;
            response = null;
            exception = null;
            Task.Run(async () =>
            {
                try
                {
                    HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method), url);
                    if (bytes != null || headers != null)
                        msg.Content = new ByteArrayContent(bytes ?? new byte[0]);
                    if (headers != null)
                    {
                        foreach (DictionaryEntry h in headers)
                        {
                            string name = h.Key.ToString(), value = h.Value == null ? "" : h.Value.ToString();
                            if (!msg.Headers.TryAddWithoutValidation(name, value))
                                msg.Content.Headers.TryAddWithoutValidation(name, value);
                        }
                        if (msg.Content.Headers.ContentType == null)
                            msg.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                    }
                    using (HttpResponseMessage res = await client.SendAsync(msg))
                        response = new Response(await res.Content.ReadAsByteArrayAsync());
                }
                catch (Exception e)
                {
                    exception = e;
                }
                isDone = true;
            });
        }
    }

    public class Response
    {
        readonly byte[] bytes;

        public Response(byte[] bytes) { this.bytes = bytes; }

        public string Text { get { return Encoding.UTF8.GetString(bytes); } }
    }
}
