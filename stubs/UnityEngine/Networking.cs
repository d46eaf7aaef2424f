// Stand-in for UnityEngine.Networking.UnityWebRequest and DownloadHandler: a real HTTP GET through HttpClient, completed on the player loop.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static partial class Engine
    {
        public static string WebHosts = "";

        internal static void Post(Action a)
        {
            context.Post(_ => a(), null);
        }
    }
}

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest
    {
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        public string url { get; set; }
        // Seconds; 0 waits without end.
        public int timeout { get; set; }
        public Result result { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public float downloadProgress { get; private set; }
        public DownloadHandler downloadHandler { get; private set; } = new DownloadHandler();

        public Uri uri
        {
            get { return new Uri(url); }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            Task.Run(Fetch).ContinueWith(t => Engine.Post(operation.Complete));
            return operation;
        }

        async Task Fetch()
        {
            try
            {
                using (var cancel = new CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : Timeout.InfiniteTimeSpan))
                using (HttpResponseMessage response = await client.GetAsync(MapHost(url), HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    responseCode = (long)response.StatusCode;
                    long total = response.Content.Headers.ContentLength ?? 0;
                    var data = new MemoryStream();
                    byte[] buffer = new byte[65536];
                    using (Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token))
                    {
                        int n;
                        while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
                        {
                            data.Write(buffer, 0, n);
                            downloadProgress = total > 0 ? (float)data.Length / total : 0f;
                        }
                    }
                    downloadHandler.data = data.ToArray();
                    downloadProgress = 1f;
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    if (!response.IsSuccessStatusCode)
                    {
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e is OperationCanceledException ? "Request timeout" : e.Message;
            }
        }

        /// <summary>
        /// Unity requests the URL as given. Here, a host listed in WebHosts as host=target is sent
        /// to that target over plain http instead, keeping the path and query.
        /// </summary>
        static string MapHost(string url)
        {
            var uri = new Uri(url);
            foreach (string pair in Engine.WebHosts.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=');
                if (parts[0] == uri.Host)
                {
                    return "http://" + parts[1] + uri.PathAndQuery;
                }
            }
            return url;
        }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public partial class DownloadHandler
    {
        public byte[] data { get; internal set; } = new byte[0];

        public string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }
    }
}
