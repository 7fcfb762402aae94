/*
 * Events for the toast system. The manager handles AddToast, AddSimpleToast, PauseToasts and
 * ResumeToasts, and publishes ToastsStarted, ToastsResumed and ToastsFinished as showing starts,
 * resumes and runs out of toasts.
 */
using Jalbelio.Events;
namespace Jalbelio.ToastNotifications
{
	/// <summary>
	/// Game events regarding the toast notifications system
	/// </summary>
	public class ToastNotificationsChannel : GameEvent
	{
		public class PauseToasts : ToastNotificationsChannel
		{
			/// <summary>
			/// True ends the current toast through Finished so it is not resumed later; false parks
			/// it off-screen for a later resume.
			/// </summary>
			public bool markCurrentToastAsViewed;

			public PauseToasts(bool markCurrentToastAsViewed)
			{
				this.markCurrentToastAsViewed = markCurrentToastAsViewed;
			}
		}

		public class ResumeToasts : ToastNotificationsChannel
		{
			/// <summary>
			/// Seconds to wait before resuming; 0 resumes at once.
			/// </summary>
			public float delay;

			public ResumeToasts(float delay = 0)
			{
				this.delay = delay;
			}
		}

		public class ToastsStarted : ToastNotificationsChannel { }
		public class ToastsResumed : ToastNotificationsChannel { }
		public class ToastsFinished : ToastNotificationsChannel { }

		public class AddToast : ToastNotificationsChannel
		{
			public BaseToastNotification toast;
			public AddToast(BaseToastNotification toast)
			{
				this.toast = toast;
			}
		}

		public class AddSimpleToast : ToastNotificationsChannel
		{
			public string message;
			public BaseToastNotification.Priority priority;
			public bool autoHide;
			public float timeOnScreen;

			public AddSimpleToast(string message, BaseToastNotification.Priority priority, bool autoHide, float timeOnScreen)
			{
				this.message = message;
				this.priority = priority;
				this.autoHide = autoHide;
				this.timeOnScreen = timeOnScreen;
			}
		}
	}
}
