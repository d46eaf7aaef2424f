using System;
using System.Threading.Tasks;

namespace GameModel
{
    public static class DynamicResourceManager
    {
        // Downloads url and makes the resource from its bytes; throws when the download fails.
        public static Task<T> TryDownload<T>(string url, Func<byte[], T> creator)
        {
            TaskCompletionSource<T> result = new TaskCompletionSource<T>();
            HttpUtility.Request(url, r => result.SetResult(creator(r.downloadHandler.data)),
                r => result.SetException(new Exception("Download " + url + " failed: " + r.error)), 2, 30);
            return result.Task;
        }
    }
}
