// Stand-in for the network time server NetTime asks: a tiny HTTP server on 127.0.0.1 (a free
// port) answering every request with "0=<milliseconds since 1970 UTC>". Start returns its address.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class TimeServer
{
    static TcpListener listener;
    static string url;

    public static string Start()
    {
        if (listener == null)
        {
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            var l = listener;
            new Thread(() => Serve(l)) { IsBackground = true }.Start();
        }
        return url;
    }

    public static void Stop()
    {
        listener?.Stop();
        listener = null;
    }

    static void Serve(TcpListener l)
    {
        while (true)
        {
            TcpClient client;
            try { client = l.AcceptTcpClient(); }
            catch (Exception) { return; } // stopped
            try
            {
                using (client)
                using (var stream = client.GetStream())
                {
                    // Read the request up to the blank line ending its headers.
                    var request = new StringBuilder();
                    var buffer = new byte[1024];
                    int n;
                    while (!request.ToString().Contains("\r\n\r\n") && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        request.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    string body = "0=" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                    stream.Write(answer, 0, answer.Length);
                }
            }
            catch (Exception) { } // a client that went away
        }
    }
}
