/*
 * A coroutine that fetches a URL with WWW and reports to onFinish: it passes the finished WWW on
 * success, or null when the device has no network or the request errors, and errors are also
 * logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HttpManager
{
    public static IEnumerator RequestURL(string url, Action<WWW> onFinish)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (onFinish != null)
                onFinish(null);
            yield return null;
        }
        else
        {
            WWW www = new WWW(url);
            // Yielding the WWW suspends the coroutine until the download finishes, so this method
            // must be run through StartCoroutine.
            yield return www;

            if (www.error == null)
            {
                if (onFinish != null)
                    onFinish(www);
            }
            else
            {
                Debug.LogError("Request URL error : " + www.error);
                if (onFinish != null)
                    onFinish(null);
            }
        }
    }
}
