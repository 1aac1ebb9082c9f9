// Stand-in for Unity's web access: UnityWebRequest, DownloadHandler(Texture), WWW, WWWForm (real HTTP through
// HttpClient, awaited by coroutines) and Ping (a real ICMP echo).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly string url, method;
        HttpContent content;
        Task task;
        public DownloadHandler downloadHandler = new DownloadHandler();
        public string error { get; private set; }
        long responseCode;
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return responseCode >= 400; } }
        public bool isDone { get { return task != null && task.IsCompleted; } }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET"); }
        public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, "POST") { content = formData.Content() }; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            task = Send();
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }
        async Task Send()
        {
            try
            {
                using (var request = new HttpRequestMessage(new HttpMethod(method), url) { Content = content })
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    responseCode = (long)response.StatusCode;
                    downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
        }
        public void Dispose() { }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest;
        public override bool isDone { get { return webRequest.isDone; } }
    }

    public class DownloadHandler
    {
        public byte[] data;
        public string text { get { return data == null ? "" : Encoding.UTF8.GetString(data); } }
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public static Texture2D GetContent(UnityWebRequest www)
        {
            var t = new Texture2D(2, 2);
            t.LoadImage(www.downloadHandler.data ?? new byte[0]);
            return t;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() }; }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        internal HttpContent Content() { return new FormUrlEncodedContent(fields); }
    }

    // a yield instruction that waits for its request
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;
        public WWW(string url) : this(UnityWebRequest.Get(url)) { }
        public WWW(string url, WWWForm form) : this(UnityWebRequest.Post(url, form)) { }
        WWW(UnityWebRequest request) { this.request = request; request.SendWebRequest(); }

        public override bool keepWaiting { get { return !request.isDone; } }
        public string error { get { return request.error; } }
        public void Dispose() { }
    }

    public sealed class Ping
    {
        readonly Task<PingReply> reply;
        public Ping(string address) { reply = new System.Net.NetworkInformation.Ping().SendPingAsync(address, 5000); }
        public bool isDone { get { return reply.IsCompleted; } }
        // milliseconds, -1 until an answer came
        public int time { get { return reply.IsCompletedSuccessfully && reply.Result.Status == IPStatus.Success ? (int)reply.Result.RoundtripTime : -1; } }
        public void DestroyPing() { }
    }
}
