using System;

/// <summary>
/// Fits local notification times to the hours of day the player usually opens the game (the
/// last login hours kept by UserLoginTimesManager).
/// </summary>
public static class LeaderboardNotificationsHelper
{
	/// <summary>
	/// The login hour nearest to targetHour around the clock (23 and 1 are two hours apart);
	/// targetHour itself when there are no login hours.
	/// </summary>
	public static int GetClosestHour(int[] hours, int targetHour, int secondsPerHour)
	{
		if (hours == null || hours.Length == 0)
		{
			return targetHour;
		}
		int closest = hours[0];
		int closestDistance = int.MaxValue;
		foreach (int hour in hours)
		{
			int difference = Math.Abs(hour - targetHour) % 24;
			int distance = Math.Min(difference, 24 - difference) * secondsPerHour;
			if (distance < closestDistance)
			{
				closest = hour;
				closestDistance = distance;
			}
		}
		return closest;
	}

	/// <summary>
	/// Seconds from now until the next time the clock shows hour:00.
	/// </summary>
	public static int SecondsToDesiredTime(DateTime now, int hour)
	{
		DateTime desired = now.Date.AddHours(hour);
		if (desired <= now)
		{
			desired = desired.AddDays(1);
		}
		return (int)(desired - now).TotalSeconds;
	}

	/// <summary>
	/// The earliest login hour between date + minimum and date + maximum; date + minimum when no
	/// login hour falls in that window.
	/// </summary>
	public static DateTime MatchLoginHoursToDate_After(int[] hours, DateTime date, TimeSpan minimum, TimeSpan maximum)
	{
		DateTime from = date + minimum;
		DateTime to = date + maximum;
		for (DateTime time = NextFullHour(from); time <= to; time = time.AddHours(1))
		{
			if (IsLoginHour(hours, time))
			{
				return time;
			}
		}
		return from;
	}

	/// <summary>
	/// The latest login hour between date + minimum and date + maximum (negative spans: before the
	/// date); date + maximum when no login hour falls in that window.
	/// </summary>
	public static DateTime MatchLoginHoursToDate_Before(int[] hours, DateTime date, TimeSpan minimum, TimeSpan maximum)
	{
		DateTime from = date + minimum;
		DateTime to = date + maximum;
		for (DateTime time = to.Date.AddHours(to.Hour); time >= from; time = time.AddHours(-1))
		{
			if (IsLoginHour(hours, time))
			{
				return time;
			}
		}
		return to;
	}

	private static DateTime NextFullHour(DateTime time)
	{
		DateTime hour = time.Date.AddHours(time.Hour);
		return hour < time ? hour.AddHours(1) : hour;
	}

	private static bool IsLoginHour(int[] hours, DateTime time)
	{
		return hours != null && Array.IndexOf(hours, time.Hour) >= 0;
	}
}
