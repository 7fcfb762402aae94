using System;
using UnityEngine;

/// <summary>
/// Unix timestamps (whole seconds since 1970-01-01 UTC unless named Millis) and the conversions
/// between them, DateTime and local hours.
/// </summary>
public static class DateTimeUtil
{
	private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static int GetUnixTimestamp()
	{
		return GetUnixTimestampUtc(DateTime.UtcNow);
	}

	/// <summary>
	/// A local or unspecified date is converted to UTC first.
	/// </summary>
	public static int GetUnixTimestamp(DateTime date)
	{
		return (int)(date.ToUniversalTime() - epoch).TotalSeconds;
	}

	public static int GetUnixTimestampUtc()
	{
		return GetUnixTimestampUtc(DateTime.UtcNow);
	}

	/// <summary>
	/// The date is read as UTC, whatever its kind.
	/// </summary>
	public static int GetUnixTimestampUtc(DateTime date)
	{
		return (int)(DateTime.SpecifyKind(date, DateTimeKind.Utc) - epoch).TotalSeconds;
	}

	public static long GetUnixTimestampMillis()
	{
		return (long)(DateTime.UtcNow - epoch).TotalMilliseconds;
	}

	/// <summary>
	/// The timestamp of today's UTC midnight.
	/// </summary>
	public static int GetUnixTimestampDate()
	{
		return GetUnixTimestampUtc(DateTime.UtcNow.Date);
	}

	public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
	{
		return UnixTimeStampToDateTimeUtc(unixTimeStamp).ToLocalTime();
	}

	public static DateTime UnixTimeStampToDateTimeUtc(double unixTimeStamp)
	{
		return epoch.AddSeconds(unixTimeStamp);
	}

	public static int ConvertHoursToSeconds(int hours)
	{
		return hours * 3600;
	}

	/// <summary>
	/// Whole days; the part of a day left over is dropped.
	/// </summary>
	public static int ConvertSecondsToDays(int seconds)
	{
		return seconds / 86400;
	}

	public static int GetLocalHour()
	{
		return DateTime.Now.Hour;
	}

	public static int GetLocalHour(DateTime date)
	{
		return date.ToLocalTime().Hour;
	}

	/// <summary>
	/// The offset of local time from UTC, to add to a UTC date.
	/// </summary>
	public static TimeSpan GetUTCDifference()
	{
		return TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
	}

	/// <summary>
	/// The daily reset that follows the timestamp: the next UTC midnight.
	/// </summary>
	public static DateTime GetResetTimeForTimeStamp(int timestamp)
	{
		return UnixTimeStampToDateTimeUtc(timestamp).Date.AddDays(1);
	}

	/// <summary>
	/// Time left until the next reset at resetHour (UTC), counting daily resets from the start
	/// timestamp's date. Logs it too.
	/// </summary>
	public static TimeSpan GetTimeUntilNextReset(int startTimestamp, int resetHour)
	{
		DateTime now = DateTime.UtcNow;
		DateTime reset = UnixTimeStampToDateTimeUtc(startTimestamp).Date.AddHours(resetHour);
		while (reset <= now)
		{
			reset = reset.AddDays(1);
		}
		TimeSpan left = reset - now;
		Debug.Log("Time until next reset: " + left);
		return left;
	}

	/// <summary>
	/// "9AM", "14PM": the hour as it is, with the half of the day after it.
	/// </summary>
	public static string PrettyPrintLocalHour(int hour)
	{
		return hour + (hour < 12 ? "AM" : "PM");
	}
}
