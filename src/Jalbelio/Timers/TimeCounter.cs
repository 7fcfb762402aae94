/*
 * Holds the seconds value shared by the counters and formats it. Subclasses set
 * countSecondsCurrentStep and timeSpan. The text methods read day, hour, minute and second from
 * timeSpan through GetValueFor and turn them into localization keys for Language.Get, or into a
 * clock string. periodsDisplayCount limits how many periods the text forms show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.Timers
{
	public class TimeCounter : BelriLin
	{
		protected enum Period
		{
			second,
			minute,
			hour,
			day
		}

		protected string debugName;

		public int periodsDisplayCount;

		protected int countSecondsCurrentStep;

		/// <summary>
		/// Period values from day down to second; every largest-first scan relies on this order.
		/// </summary>
		protected IEnumerable<Period> periodsAsReversedList;

		protected TimeSpan timeSpan;

		protected Dictionary<Period, int> periodsToSeconds;

		protected Dictionary<Period, string> periodsShortForm;

		protected Dictionary<Period, string> periodsLongForm;

		public TimeCounter()
		{
			periodsDisplayCount = 2;
			periodsAsReversedList = Enum.GetValues(typeof(Period)).Cast<Period>().Reverse();

			periodsToSeconds = new Dictionary<Period, int>
			{
				{
					Period.day,
					86400
				},
				{
					Period.hour,
					3600
				},
				{
					Period.minute,
					60
				},
				{
					Period.second,
					1
				}
			};
			periodsShortForm = new Dictionary<Period, string>
			{
				{
					Period.second,
					"COUNT_SHORT_SEC"
				},
				{
					Period.minute,
					"COUNT_SHORT_MIN"
				},
				{
					Period.hour,
					"COUNT_SHORT_HOU"
				},
				{
					Period.day,
					"COUNT_SHORT_DAY"
				}
			};
			periodsLongForm = new Dictionary<Period, string>
			{
				{
					Period.second,
					"COUNT_SEC"
				},
				{
					Period.minute,
					"COUNT_MIN"
				},
				{
					Period.hour,
					"COUNT_HOU"
				},
				{
					Period.day,
					"COUNT_DAY"
				}
			};
		}

		public string GetCurrentStepAsTextAccurate(bool shortForm = true)
		{
			List<string> list = new List<string>(5);
			int num = 0;
			// Only nonzero periods are collected, largest first. Example with count 2 and 1 h 0
			// min 5 s: hour and second texts, skipping the zero minutes.
			foreach (Period per in periodsAsReversedList)
			{
				num = GetValueFor(per);
				if (num > 0)
				{
					list.Add(GetOnePeriodAsText(per, num, shortForm));
					if (list.Count >= periodsDisplayCount)
					{
						break;
					}
				}
			}
			return string.Join(" ", list.ToArray());
		}

		public string GetCurrentStepAsText(bool shortForm = true)
		{
			List<string> list = new List<string>(5);
			int num = 0;
			Period? period = null;
			// Starts at the first nonzero period, then takes the following periods even when zero.
			// The same example gives hour and 0 minutes and drops the seconds. All zeros give an
			// empty string.
			foreach (Period per in periodsAsReversedList)
			{
				num = GetValueFor(per);
				if (num > 0 && !period.HasValue)
				{
					period = per;
				}
				if (period.HasValue && list.Count < periodsDisplayCount)
				{
					list.Add(GetOnePeriodAsText(per, num, shortForm));
				}
			}
			return string.Join(" ", list.ToArray());
		}

		public string GetCurrentStepAsClock(string format = "H:M:S")
		{
			// Days are not part of the clock output; the warning appears only in debug builds.
			if (Debug.isDebugBuild && GetValueFor(Period.day) > 0)
			{
				Debug.LogWarning("Countdown display as clock but has days in result " + debugName);
			}

			string text = format;
			int hours = GetValueFor(Period.hour);
			int minutes = GetValueFor(Period.minute);
			int seconds = GetValueFor(Period.second);
			// Every H, h, M, m, S or s in the format is replaced. For 3723 s, "H:M:S" gives
			// "01:02:03" and "h:m:s" gives "1:2:3".
			text = text.Replace("H", hours.ToString("00"));
			text = text.Replace("h", hours.ToString());
			text = text.Replace("M", minutes.ToString("00"));
			text = text.Replace("m", minutes.ToString());
			text = text.Replace("S", seconds.ToString("00"));
			text = text.Replace("s", seconds.ToString());
			return text;
		}

		/// <summary>
		/// These are TimeSpan components, so days are unbounded and hours, minutes and seconds wrap
		/// at 24, 60 and 60.
		/// </summary>
		protected int GetValueFor(Period per)
		{
			int result = 0;
			switch (per)
			{
			case Period.day:
				result = timeSpan.Days;
				break;
			case Period.hour:
				result = timeSpan.Hours;
				break;
			case Period.minute:
				result = timeSpan.Minutes;
				break;
			case Period.second:
				result = timeSpan.Seconds;
				break;
			default:
				throw new UnityException("Period not supported in GetValueFor");
			}
			return result;
		}

		protected string GetOnePeriodAsText(Period per, int value, bool shortForm)
		{
			if (shortForm)
			{
				string key = periodsShortForm[per];
				// The value goes in under a parameter named after the enum member, such as "hour".
				return Language.Get(key, new Dictionary<string, string> { {
						per.ToString(),
						value.ToString()
					} });
			}
			string text = periodsLongForm[per];
			// Only values above 1 use the _PLURAL key, so 0 and 1 both take the singular one.
			if (value > 1)
			{
				text += "_PLURAL";
			}
			string longKey = text;
			return Language.Get(longKey, new Dictionary<string, string> { {
					per.ToString(),
					value.ToString()
				} });
		}

		public int GetCurrentTime()
		{
			return countSecondsCurrentStep;
		}
	}
}
