/*
 * Builds a SmarterCountdown from public fields at Start with a forced one-second tick. It tints
 * the attached Text by status and rewrites the text on each step. The listeners are added before
 * StartCount, since StartCount itself raises the Started change and the first StepChanged.
 */
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Timers
{
	public class SmarterCountdownExample : LanmeLia
	{
		public SmarterCountdown countdown;

		public int countToSeconds;
		public int periodsDisplayCount;
		public string debugname;
		public bool textShort;
		public bool accurate;
		public string clockFormat = string.Empty;

		private void Start()
		{
			base.Start();
			this.countdown = new SmarterCountdown(this.debugname, 1);
			this.countdown.countToSeconds = this.countToSeconds;
			this.countdown.periodsDisplayCount = this.periodsDisplayCount;

			this.countdown.StatusChanged.AddListener((newStatus) => {
				Log(new string[2] {
					"SmarterCountdownExample",
					newStatus.ToString()
				});

				switch (newStatus)
				{
				case SmarterCountdown.Status.Waiting:
					base.GetComponent<Text>().color = Color.grey;
					break;

				case SmarterCountdown.Status.Started:
					base.GetComponent<Text>().color = Color.green;
					break;

				case SmarterCountdown.Status.Finished:
					base.GetComponent<Text>().color = Color.red;
					break;
				}
			});

			this.countdown.StepChanged.AddListener((instance) => {
				// A non-empty clockFormat wins over textShort and accurate. Otherwise textShort
				// picks short or long keys, and accurate picks the nonzero-periods-only layout.
				if (this.clockFormat.Length > 0)
				{
					base.GetComponent<Text>().text = instance.GetCurrentStepAsClock(this.clockFormat);
				}
				else if (this.textShort)
				{
					if (this.accurate)
					{
						base.GetComponent<Text>().text = instance.GetCurrentStepAsTextAccurate(true);
					}
					else
					{
						base.GetComponent<Text>().text = instance.GetCurrentStepAsText(true);
					}
				}
				else if (this.accurate)
				{
					base.GetComponent<Text>().text = instance.GetCurrentStepAsTextAccurate(false);
				}
				else
				{
					base.GetComponent<Text>().text = instance.GetCurrentStepAsText(false);
				}
			});

			this.countdown.StartCount();
		}
	}
}
