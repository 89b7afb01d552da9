using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

public class NetTime
{
    private static Stopwatch _Stopwatch = new Stopwatch();
    private static Timer _Retry;
    private static DateTime _SyncTime;
    public static string Url = "http://www.hko.gov.hk/cgi-bin/gts/time5a.pr";

    public static void Sync()
    {
        if (_Retry != null)
        {
            _Retry.Dispose();
        }
        try
        {
            WebRequest request = WebRequest.Create(Url);
            WebResponse response = request.GetResponse();
            long t = 0;
            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                // The value after the first '=' is read as milliseconds since 1970 UTC; a body
                // without '=', or with no number after it, throws here and takes the retry path.
                t = long.Parse(streamReader.ReadToEnd().Split('=')[1]);
            }
            // Locked with Now, which a retry on a timer thread may race.
            lock (_Stopwatch)
            {
                _SyncTime = new DateTime(1970, 1, 1).AddMilliseconds(t);
                // The Unspecified kind from the line above is treated as UTC when converted.
                _SyncTime = TimeZone.CurrentTimeZone.ToLocalTime(_SyncTime);
                _Stopwatch.Reset();
                _Stopwatch.Start();
            }
        }
        catch (Exception)
        {
            // Fires once after 1000 ms, because the period is Infinite; a failing retry schedules
            // the next one.
            _Retry = new Timer(o => Sync(), null, 1000, Timeout.Infinite);
        }
    }

    public static bool IsSync
    {
        get
        {
            return _SyncTime != default(DateTime);
        }
    }

    public static DateTime Now
    {
        get
        {
            // Fetched time plus the time elapsed since the stopwatch restarted at the last
            // successful sync.
            lock (_Stopwatch)
                return _SyncTime.Add(_Stopwatch.Elapsed);
        }
    }
}
