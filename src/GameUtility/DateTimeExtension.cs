using System;

// Clock helpers: Now is the local time, and HighAccuracyTimestamp its milliseconds since the Unix epoch.
public static partial class DateTimeExtension
{
    public static DateTime Now
    {
        get { return DateTime.Now; }
    }

    public static long HighAccuracyTimestamp(this DateTime time)
    {
        return (long)(time.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds;
    }
}
