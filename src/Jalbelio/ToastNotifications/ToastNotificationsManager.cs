/*
 * Queues toasts by priority and shows them one at a time in a single shared view. When its module
 * is enabled, it reloads saved reward toasts, has the view attached, subscribes to channel events
 * and starts a polling loop; nothing is shown until ResumeToasts sets running. Each pass takes the
 * first toast of the lowest priority, removes it from the queue and hands it to the view, whose
 * hideCallback clears toastActive so the next toast can follow. Reward toasts are saved whenever
 * the queue changes with one of them.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.IO;
using Jalbelio.Navigation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.ToastNotifications
{
	public class ToastNotificationsManager : LanmeLia
	{
		protected ToastNotificationsMHModule module;

		protected Dictionary<BaseToastNotification.Priority, List<BaseToastNotification>> notificationsDict = new Dictionary<BaseToastNotification.Priority, List<BaseToastNotification>>();
		protected const float idleTime = 0.2f;
		protected bool running;
		protected bool toastActive;
		protected bool sentFirstEvent;
		protected ToastNotificationsStorage storage;

		ToastNotificationViewModel currentToast;
		GameObject originalToastParent;

		void Start()
		{
			base.Start();

			module = GetMHModule<ToastNotificationsMHModule>();
			// With no enabled module, nothing is loaded, listened to or shown.
			if (module == null || !module.enabled.AsBool)
			{
				Log("Shutting down, module disabled!");
			}
			else
			{
				AtStart();
			}
		}

		protected virtual void AtStart()
		{
			storage = new ToastNotificationsStorage();
			TostNotificationDictionary toasts = storage.LoadFile();
			if (toasts != null)
			{
				// The saved list holds only reward toasts, and re-adding each one rewrites the
				// save file.
				foreach (RewardToastNotification toast in toasts.GetNotifications())
				{
					AddToast(toast);
				}
			}

			AttachPrefab();
			AddListeners();
			StartCoroutine(ShowToastsCoroutine());
			// Announces this manager on the sticky channel, which is the event the debug entries
			// wait for.
			EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<ToastNotificationsManager>(this));
		}

		protected virtual void AttachPrefab()
		{
			// Runs once the view is attached. The view is stretched and hidden, and its parent is
			// remembered so MoveToastView can return it there.
			EventBus.Instance.Publish(new SlotChannel.ForceAttachGameObject("slot_toast_notifications", Manager.ScreenType.Popup, "ToastNotifications", "ToastNotification", new SlotChannel.CustomModalSetup((GameObject go) => {
				GameObjectHelper.SetStretched(go);
				currentToast = go.GetComponent<ToastNotificationViewModel>();
				currentToast.Pause();
				go.SetActive(false);
				originalToastParent = go.transform.parent.gameObject;
			})));
		}

		protected virtual void AddListeners()
		{
			EventBus.Instance.AddListener<ToastNotificationsChannel.ResumeToasts>(this, (e) =>
			{
				if (!running)
				{
					StartCoroutine(ResumeWithDelay(e.delay));
				}
			});

			EventBus.Instance.AddListener<ToastNotificationsChannel.PauseToasts>(this, (e) =>
			{
				if (currentToast != null)
				{
					if (e.markCurrentToastAsViewed)
					{
						currentToast.Finished(true);
					}
					else
					{
						currentToast.Pause();
					}
				}
				// Clearing the flag keeps the loop from picking new toasts. A paused toast leaves
				// toastActive set, so after a resume the loop waits for that toast to finish.
				running = false;
			});

			EventBus.Instance.AddListener<ToastNotificationsChannel.AddSimpleToast>(this, (e) =>
			{
				var toast = new BaseToastNotification { message = e.message, priority = e.priority, autoHide = e.autoHide, timeOnScreen = e.timeOnScreen };
				AddToast(toast);
			});

			EventBus.Instance.AddListener<ToastNotificationsChannel.AddToast>(this, (e) =>
			{
				AddToast(e.toast);
			});
		}

		protected void AddToast(BaseToastNotification newToast)
		{
			if (notificationsDict.ContainsKey(newToast.priority))
			{
				// Appending keeps toasts of equal priority in arrival order. A sort runs only when
				// the new toast sets a non-default internal priority, and since List.Sort is not
				// stable, toasts with equal internal priorities may swap places.
				notificationsDict[newToast.priority].Add(newToast);
				// If the internal priority changes from the default one, most likely this was an intentional change
				if (newToast.internalPriority != int.MaxValue)
				{
					notificationsDict[newToast.priority].Sort((a, b) => a.internalPriority.CompareTo(b.internalPriority));
				}
			}
			else
			{
				notificationsDict.Add(newToast.priority, new List<BaseToastNotification> { newToast });
			}
			if (newToast is RewardToastNotification) storage.SaveFile(new TostNotificationDictionary(notificationsDict));
		}

		protected void RemoveToast(BaseToastNotification toast)
		{
			if (!notificationsDict.ContainsKey(toast.priority) || !notificationsDict[toast.priority].Contains(toast))
			{
				Logger.Error("Trying to remove notification that is no longer in queue! \"" + toast.message + "\"");
			}
			else if (notificationsDict[toast.priority].Count > 1)
			{
				notificationsDict[toast.priority].Remove(toast);
			}
			else
			{
				notificationsDict.Remove(toast.priority);
			}
			if (toast is RewardToastNotification) storage.SaveFile(new TostNotificationDictionary(notificationsDict));
		}

		protected virtual IEnumerator ResumeWithDelay(float delay = 0f)
		{
			bool statusBefore = running;
			if (delay != 0)
			{
				yield return new WaitForSeconds(delay);
				if (running != statusBefore && !running)
				{
					yield break;
				}
			}

			running = true;
			if (currentToast != null && currentToast.isPaused)
			{
				EventBus.Instance.Publish(new ToastNotificationsChannel.ToastsResumed());
				currentToast.Resume();
			}
			else if (HasNotificationsToShow())
			{
				EventBus.Instance.Publish(new ToastNotificationsChannel.ToastsResumed());
			}
		}

		protected virtual IEnumerator ShowToastsCoroutine()
		{
			yield return true;
			yield return true;

			while(true) {
				if (!running || toastActive || GetNotificationCount() == 0) {
					yield return new WaitForSeconds(idleTime);
				} else {
					toastActive = true;
					if (!sentFirstEvent) {
						sentFirstEvent = true;
						EventBus.Instance.Publish(new ToastNotificationsChannel.ToastsStarted());
					}
					var toast = GetFirstNotificationToShow();
					// By the time the loop resumes a frame later, the view's Start has run,
					// fetching its RectTransform and moving it off-screen before Show uses it.
					currentToast.gameObject.SetActive(true);
					yield return true;
					ShowNextToast(toast);
					yield return new WaitForSeconds(idleTime);
				}
			}
		}

		/// <summary>
		/// Precondition: at least one toast must be queued, otherwise indexing the None key throws.
		/// Example: for keys {3, 2}, 3 is taken first, then 2 replaces it as lower, and the first
		/// toast of list 2 is returned.
		/// </summary>
		protected virtual BaseToastNotification GetFirstNotificationToShow()
		{
			var priorityKey = BaseToastNotification.Priority.None;

			// Get lowest (not in enum value) priority in dictionary
			foreach (var dictKey in notificationsDict.Keys)
			{
				if (priorityKey == BaseToastNotification.Priority.None)
				{
					priorityKey = dictKey;
				}
				else if (dictKey < priorityKey)
				{
					priorityKey = dictKey;
				}
			}
			return notificationsDict[priorityKey][0];
		}

		protected virtual void ShowNextToast(BaseToastNotification toast, bool triggerShow = true)
		{
			// The toast leaves the queue before it is shown, so for a reward toast the save file
			// no longer holds it once display starts.
			RemoveToast(toast);
			toast.hideCallback += (bool closedByUserOrTimedOut, bool toastActiveValue) =>
			{
				// ToastsFinished fires only when a toast ends by close or timeout and nothing is
				// left in the queue. Clearing sentFirstEvent lets the next toast publish
				// ToastsStarted again, and clearing toastActive frees the loop.
				if (closedByUserOrTimedOut && !HasNotificationsToShow())
				{
					sentFirstEvent = false;
					EventBus.Instance.Publish(new ToastNotificationsChannel.ToastsFinished());
				}
				toastActive = false;
				currentToast.gameObject.SetActive(false);
			};
			currentToast.Init(toast, this);
			if (triggerShow)
			{
				currentToast.Show();
			}
		}

		protected virtual void StopAndClear()
		{
			if (currentToast != null)
			{
				// Finished runs the current toast's hideCallback, which also clears toastActive
				// and hides the view.
				currentToast.Finished(true);
			}
			running = false;
			toastActive = false;
			notificationsDict.Clear();
		}

		public bool HasNotificationsToShow()
		{
			return notificationsDict.Count > 0;
		}

		public int GetNotificationCount()
		{
			int count = 0;
			foreach(BaseToastNotification.Priority key in notificationsDict.Keys)
			{
				var list = notificationsDict[key];
				count += list.Count;
			}
			return count;
		}

		public void MoveToastView(GameObject newParent)
		{
			// A null parent returns the view to the parent recorded when it was attached.
			if (newParent == null) newParent = originalToastParent;
			if (currentToast.transform.parent != newParent)
			{
				currentToast.transform.SetParent(newParent.transform);
				GameObjectHelper.SetStretched(currentToast.gameObject);
			}
		}
	}

	/// <summary>
	/// Flattens the priority map into a list holding only reward toasts, since Unity serialization
	/// stores lists but not dictionaries. On load, each toast is queued again under its own
	/// priority field.
	/// </summary>
	[Serializable]
	public class TostNotificationDictionary
	{
		[SerializeField]
		List<RewardToastNotification> myList;

		public TostNotificationDictionary(Dictionary<BaseToastNotification.Priority, List<BaseToastNotification>> fromDict)
		{
			myList = new List<RewardToastNotification>();
			foreach (var kv in fromDict)
			{
				foreach (BaseToastNotification toast in kv.Value)
				{
					if (toast is RewardToastNotification) myList.Add((RewardToastNotification)toast);
				}
			}
		}

		public List<RewardToastNotification> GetNotifications()
		{
			return myList;
		}
	}

	public class ToastNotificationsStorage : FileStorage<TostNotificationDictionary>
	{
		const string key = "tostNotificationsPPKey";

		protected override string GetKey()
		{
			return key;
		}
	}
}
