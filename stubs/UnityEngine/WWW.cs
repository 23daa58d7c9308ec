// Stand-in for the Unity engine's WWW and WWWForm: a GET or a form POST in the background over HttpClient (honouring HTTP_PROXY),
// file:// read from disk; error is null on success and the reason otherwise.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, HttpContent>> parts = new List<KeyValuePair<string, HttpContent>>();

        public void AddField(string fieldName, string value) { parts.Add(new KeyValuePair<string, HttpContent>(fieldName, new StringContent(value))); }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            ByteArrayContent c = new ByteArrayContent(contents);
            c.Headers.TryAddWithoutValidation("Content-Type", mimeType);
            c.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data") { Name = "\"" + fieldName + "\"", FileName = "\"" + fileName + "\"" };
            parts.Add(new KeyValuePair<string, HttpContent>(fieldName, c));
        }

    }

    public class WWW : IDisposable
    {
        volatile bool done;
        string errorText;
        byte[] data = new byte[0];
        Dictionary<string, string> headers = new Dictionary<string, string>();
        public string url { get; private set; }

        public WWW(string url) : this(url, (WWWForm)null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            Task.Run(() => Fetch(form));
        }

        public bool isDone { get { return done; } }

        /// <summary>
        /// Jumps from 0 to 1 when the fetch finishes. Unity's progress rises during the download.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }

        public string error { get { return done ? errorText : null; } }

        /// <summary>
        /// Before the fetch finishes, bytes and text return empty values here, rather than throwing
        /// as Unity does.
        /// </summary>
        public byte[] bytes { get { return done ? data : new byte[0]; } }

        public string text { get { return done ? Encoding.UTF8.GetString(data) : string.Empty; } }

        public Dictionary<string, string> responseHeaders { get { return done ? headers : new Dictionary<string, string>(); } }

        /// <summary>The downloaded image; a small error texture when it is not one, as Unity gives.</summary>
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(8, 8);
                t.LoadImage(bytes);
                return t;
            }
        }

        /// <summary>
        /// Does nothing, so the background fetch runs to its end. Unity's Dispose aborts a download
        /// still in progress.
        /// </summary>
        public void Dispose() { }

        void Fetch(WWWForm form)
        {
            try
            {
                if (string.IsNullOrEmpty(url)) throw new ArgumentException("Cannot connect to destination host");
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    data = File.ReadAllBytes(uri.LocalPath);
                    return;
                }
                string proxy = Environment.GetEnvironmentVariable("HTTP_PROXY") ?? Environment.GetEnvironmentVariable("http_proxy");
                HttpClientHandler handler = new HttpClientHandler();
                if (!string.IsNullOrEmpty(proxy)) { handler.Proxy = new WebProxy(proxy); handler.UseProxy = true; }
                else handler.UseProxy = false;
                using (HttpClient client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) })
                {
                    HttpResponseMessage response;
                    if (form == null) response = client.GetAsync(uri).Result;
                    else
                    {
                        MultipartFormDataContent content = new MultipartFormDataContent();
                        foreach (var part in form.parts) content.Add(part.Value, part.Key);
                        response = client.PostAsync(uri, content).Result;
                    }
                    Dictionary<string, string> h = new Dictionary<string, string>();
                    foreach (var kv in response.Headers.Concat(response.Content.Headers)) h[kv.Key.ToUpperInvariant()] = string.Join(",", kv.Value);
                    h["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    headers = h;
                    data = response.Content.ReadAsByteArrayAsync().Result;
                    if (!response.IsSuccessStatusCode) errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                Exception inner = e is AggregateException a ? a.GetBaseException() : e;
                errorText = inner.Message;
            }
            finally
            {
                done = true;
            }
        }
    }
}
