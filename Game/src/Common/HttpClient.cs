/*
 * Wraps one asynchronous HTTP request: the constructor stores the URL, callback and timeout, Start
 * sends the request and returns at once, and OnRespone later runs on a thread-pool thread to pass
 * the response to the callback.
 */
using System;
using System.Net;
using System.Threading;
using UnityEngine;

namespace Common
{
    public class HttpClient
    {
        private string m_Url;
        private Action<HttpWebResponse> m_CallBack;
        private int m_Timeout;

        public HttpClient(string url, Action<HttpWebResponse> callback, int timeout)
        {
            m_Url = url;
            m_CallBack = callback;
            m_Timeout = timeout;
        }

        public string Url 
        {
            get { return m_Url; }
        }

        public int Timeout
        {
            get { return m_Timeout; }
        }

        public void Start()
        {
            HttpWebRequest request = WebRequest.Create(m_Url) as HttpWebRequest;
            request.Timeout = m_Timeout;

            // The request itself is passed as state so OnRespone can call EndGetResponse on it.
            request.BeginGetResponse(OnRespone, request);
        }

        public void OnRespone(IAsyncResult result)
        {
            HttpWebRequest request = (HttpWebRequest)result.AsyncState;

            if (request == null)
            {
                return;
            }

            try
            {
                HttpWebResponse httpWebRes = request.EndGetResponse(result) as HttpWebResponse;

                if (httpWebRes == null)
                {
                    return;
                }

                // The callback receives the response and must dispose it; because it runs off
                // Unity's main thread, it shouldn't touch Unity objects directly.
                m_CallBack(httpWebRes);
            }
            catch (Exception e)
            {
                // For an HTTP error status, the WebException carries the server's response; for
                // network failures or other exceptions, the callback gets null, so callbacks must
                // handle null.
                m_CallBack((e as WebException)?.Response as HttpWebResponse);
            }
        }
    }
}
