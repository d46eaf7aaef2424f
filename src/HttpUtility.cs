using System;
using UnityEngine.Networking;

public static class HttpUtility
{
    // GETs url. A failed try is sent again up to retryTimes more times; onFail gets the last try once they are spent.
    // Returns the first try's request.
    public static UnityWebRequest Request(string url, Action<UnityWebRequest> onSuccess, Action<UnityWebRequest> onFail, int retryTimes, int timeoutSeconds)
    {
        UnityWebRequest request = UnityWebRequest.Get(url);
        request.timeout = timeoutSeconds;
        request.SendWebRequest().completed += op =>
        {
            if (request.result == UnityWebRequest.Result.Success)
            {
                onSuccess(request);
            }
            else if (retryTimes > 0)
            {
                Request(url, onSuccess, onFail, retryTimes - 1, timeoutSeconds);
            }
            else
            {
                onFail(request);
            }
        };
        return request;
    }
}
