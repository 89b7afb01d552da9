/*
 * Provides a shared blocking GET with a 5000 ms timeout: it waits for the response, passes it to
 * the callback, then returns the body text for status 200 and null for other success codes.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;

namespace Common 
{
    public class HttpUtil : Singleton<HttpUtil>
    {
        int timeout;
        
        public HttpUtil()
        {
            timeout = 5000;
        }

        public string Get(string url, Action<HttpWebResponse> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = timeout;
            using HttpWebResponse callbackRes = request.GetResponse() as HttpWebResponse;
            callback(callbackRes);

            if (callbackRes.StatusCode == HttpStatusCode.OK)
            {
                return new StreamReader(callbackRes.GetResponseStream()).ReadToEnd();
            }

            return null;
        }

        public void OnRespone(IAsyncResult result)
        {
        }
    }
}
