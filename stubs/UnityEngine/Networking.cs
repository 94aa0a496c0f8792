// Stand-in for the Unity engine (not the engine itself): web requests over real HTTP and forms.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] data = Array.Empty<byte>();
        public string text => Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly HttpMethod method;
        readonly HttpContent body;

        internal UnityWebRequest(string url, HttpMethod method, HttpContent body = null)
        {
            this.url = url;
            this.method = method;
            this.body = body;
        }

        public string url { get; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Post(string uri, WWWForm form) => new UnityWebRequest(uri, HttpMethod.Post, new FormUrlEncodedContent(form.fields));

        // Done once the answer is in; a failed connection or a null, empty or malformed URL is a network error.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    using var request = new HttpRequestMessage(method, new Uri(url)) { Content = body };
                    using var response = await client.SendAsync(request);
                    downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                    if ((int)response.StatusCode >= 400)
                    {
                        isHttpError = true;
                        error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                    }
                }
                catch (Exception e)
                {
                    isNetworkError = true;
                    error = e.Message;
                }
                op.done = true;
            });
            return op;
        }

        /// <summary>
        /// This does nothing here, while Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// The audio type is ignored and the answer stays raw bytes, while Unity's GetAudioClip
        /// decodes it into an AudioClip through DownloadHandlerAudioClip.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, HttpMethod.Get);
    }

    public static class UnityWebRequestTexture
    {
        /// <summary>
        /// Only raw bytes come back here, while Unity's GetTexture uses DownloadHandlerTexture to
        /// build a Texture2D.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, HttpMethod.Get);
    }
}
