/*
 * Shows a lost-connection panel and lets the user retry until a reconnect succeeds.
 * ShowModalWithServerStatus records whether the servers are down, picks the matching text and
 * publishes that the modal opened. Every button, and the native back button, publishes a Reconnect
 * request and switches to a loading state. The connect-result event either closes the panel
 * through Finish or returns it to the idle state. Listeners are added in OnEnable and removed in
 * Finish, which also announces that the modal closed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.PersistentConnection;

namespace Jalbelio.LostConnection {
	public class LostConnectionModalWithBackground : LanmeLia {

		public Button overlayButton;
		public Button closeButton;
		public Button tryAgainButton;
		public Text lostConnectionText;
		public Text progressSavedText;
		public Text serversOfflineText;
		public GameObject loaderHolder;
		public Action atModalExit;
		bool mhServersDown = false;

		void Start () {
			// Starts idle, with the buttons enabled and the loader hidden, before any retry.
			StopLoading ();
			tryAgainButton.onClick.AddListener(() => RetryConnection() );
			closeButton.onClick.AddListener(() => RetryConnection() );
			overlayButton.onClick.AddListener (() => RetryConnection ());
			base.Start ();
		}

		public void ShowModalWithServerStatus(bool serversDown = false)
		{
			// Stored because StartLoading and StopLoading choose their layout from this flag
			// rather than from a parameter.
			mhServersDown = serversDown;
			UpdateUIBasedOnServerStatus (serversDown);
			gameObject.SetActive (true);
			EventBus.Instance.Publish (new PersistentConnectionChannel.LostConnectionModalAction (true, serversDown));
		}

		void UpdateUIBasedOnServerStatus(bool serversDown)
		{
			if (serversDown) {
				serversOfflineText.gameObject.SetActive (true);
				lostConnectionText.gameObject.SetActive (false);
				progressSavedText.gameObject.SetActive(false);
			} else {
				serversOfflineText.gameObject.SetActive (false);
				lostConnectionText.gameObject.SetActive (true);
				progressSavedText.gameObject.SetActive(true);
			}
		}

		void OnEnable () {
			// Finish removes these, so a panel closed through Finish and shown again registers
			// them afresh.
			AddListeners ();
		}

		void AddListeners () {
			EventBus.Instance.AddListener<PersistentConnectionChannel.NativeBackButtonPressedAction> (this, (PersistentConnectionChannel.NativeBackButtonPressedAction e) => { 
				RetryConnection();
			});

			EventBus.Instance.AddListener<PersistentConnectionChannel.OnConnectRequestFinished> (this, (PersistentConnectionChannel.OnConnectRequestFinished e) => { 
				if(e.connected) {
					Finish ();
				} else {
					UpdateUIBasedOnServerStatus (e.serversDown);
					StopLoading();
				}
			});
		}

		void RetryConnection() {
			StartLoading ();
			EventBus.Instance.Publish (new PersistentConnectionChannel.Reconnect ());
		}

		void StartLoading() {

			// Buttons stay locked while a request is in flight, so no further Reconnect is
			// published until the result arrives and StopLoading unlocks them.
			closeButton.interactable = false;
			tryAgainButton.interactable = false;
			overlayButton.interactable = false;

			// The servers-down layout hides every text and uses different loader offsets. The
			// partial layout keeps the progress-saved text and resets the loader position.
			if (mhServersDown) {
				lostConnectionText.gameObject.SetActive (false);
				progressSavedText.gameObject.SetActive(false);
				serversOfflineText.gameObject.SetActive (false);
				loaderHolder.GetComponent<RectTransform> ().offsetMin = new Vector2(70, 258);
				loaderHolder.GetComponent<RectTransform> ().offsetMax = new Vector2(-80, -120);
			} else {
				lostConnectionText.gameObject.SetActive(false);
				progressSavedText.gameObject.SetActive(true);
				serversOfflineText.gameObject.SetActive(false);
				loaderHolder.transform.localPosition = Vector3.zero;
				loaderHolder.GetComponent<RectTransform> ().offsetMin = new Vector2(70, 258);
				loaderHolder.GetComponent<RectTransform> ().offsetMax = new Vector2(-80, 120);
			}
			loaderHolder.SetActive (true);
		}

		void StopLoading() {
			closeButton.interactable = true;
			tryAgainButton.interactable = true;
			overlayButton.interactable = true;

			lostConnectionText.gameObject.SetActive(true);
			if (mhServersDown) {
				lostConnectionText.gameObject.SetActive (false);
				progressSavedText.gameObject.SetActive (false);
				serversOfflineText.gameObject.SetActive (true);
			} else {
				lostConnectionText.gameObject.SetActive (true);
				progressSavedText.gameObject.SetActive(true);
				serversOfflineText.gameObject.SetActive (false);
			}
			loaderHolder.SetActive (false);
		}

		public void Finish () {
			EventBus.Instance.RemoveAllListeners (this);
			// StopLoading resets the buttons and loader so the next ShowModalWithServerStatus
			// starts idle. The exit callback runs before the object is deactivated.
			StopLoading ();
			atModalExit?.Invoke();
			gameObject.SetActive (false);

			EventBus.Instance.Publish (new PersistentConnectionChannel.LostConnectionModalAction (false, mhServersDown));
		}
	}
}
