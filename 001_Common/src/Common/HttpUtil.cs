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
            request.BeginGetResponse(new AsyncCallback(OnRespone), callback);

            HttpWebResponse callbackRes = request.GetResponse() as HttpWebResponse;

            if (callbackRes.StatusCode == HttpStatusCode.OK)
            {
                return callbackRes.GetResponseStream().ToString();
            }

            return null;
        }

        public void OnRespone(IAsyncResult result)
        {
        }
    }
}
