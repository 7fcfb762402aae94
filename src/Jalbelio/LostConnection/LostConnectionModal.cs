/*
 * Runs the lost-connection dialog as a modal event listener. When the modal attaches, it keeps the
 * view model, sets the idle UI and wires the try-again button to a retry. When the modal is shown,
 * it subscribes to connect results. A retry shows the loader and publishes Reconnect. A failed
 * result restores the idle UI. A successful one finishes the modal and drops every bus
 * subscription this object holds.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jalbelio;
using Jalbelio.Events;
using Jalbelio.Framework.PersistentConnection;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Modals;
using Jalbelio.Base;

namespace Jalbelio.LostConnection
{
	public class LostConnectionModal : LanmeLia, IModalEventListener
	{
		private ModalViewModel myViewModel;

		public Button tryAgainButton;

		public GameObject textHolder;

		public GameObject loaderHolder;

		/// <summary>
		/// False while a reconnect is pending, so overlay clicks publish no extra Reconnect until
		/// StopLoading runs.
		/// </summary>
		private bool overlayInteractable = true;

		private void AddListeners()
		{
			Jalbelio.Events.EventBus.Instance.AddListener<PersistentConnectionChannel.OnConnectRequestFinished>(this, e =>
			{
				if (e.connected)
				{
					Finish();
				}
				else
				{
					StopLoading();
				}
			});
		}

		private void RetryConnection()
		{
			// Switches to the loading state before publishing, so a result that arrives at once
			// still ends in the right UI state.
			StartLoading();
			Jalbelio.Events.EventBus.Instance.Publish(new PersistentConnectionChannel.Reconnect());
		}

		private void StartLoading()
		{
			tryAgainButton.interactable = false;

			textHolder.SetActive(false);
			loaderHolder.SetActive(true);

			overlayInteractable = false;
		}

		private void StopLoading()
		{
			tryAgainButton.interactable = true;

			textHolder.SetActive(true);
			loaderHolder.SetActive(false);

			overlayInteractable = true;
		}

		private void Finish()
		{
			tryAgainButton.interactable = false;

			myViewModel.Finish();

			// Drops the OnConnectRequestFinished subscription made in AddListeners.
			Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
		}

		public void AtModalAttach(ModalChannel.AtModalAttach e)
		{
			myViewModel = e.modalViewModel;

			StopLoading();

			tryAgainButton.onClick.AddListener(() => RetryConnection());
		}

		public void AtModalShow(ModalChannel.AtModalShow e)
		{
			AddListeners();
		}

		public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
		{
			if (!overlayInteractable)
			{
				return;
			}

			RetryConnection();
		}

		public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
		{
			// Unlike an overlay click, this does not check overlayInteractable, so it retries even
			// while loading.
			RetryConnection();
		}

		public void AtModalHide(ModalChannel.AtModalHide e)
		{
		}

		public void AtModalDetach(ModalChannel.AtModalDetach e)
		{
		}

		public void AtModalEnter(ModalChannel.AtModalEnter e)
		{
		}

		public void AtModalExit(ModalChannel.AtModalExit e)
		{
		}

		public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
		{
		}

		public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
		{
		}
	}
}
