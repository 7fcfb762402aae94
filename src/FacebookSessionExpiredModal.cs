/*
 * Drives the session-expired modal. Its cancel button is disabled on attach and enabled 1.5
 * seconds after the in-animation ends. Pressing the Facebook button, not-now or close all call
 * Finish, which publishes SessionExpiredAction with the login choice and finishes the modal view
 * model. Global listeners are dropped once the out-animation finishes.
 */
using UnityEngine;
using Firebase.Analytics;
using Jalbelio.Base;
using static Jalbelio.Events.FacebookChannel;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using static Jalbelio.Events.ModalChannel;
using DG.Tweening;
using UnityEngine.UI;

public class FacebookSessionExpiredModal : LanmeLia, IModalEventListener
{
	public Button cancelButton = null;

	ModalViewModel viewModel;
	/// <summary>
	/// Stays false unless FacebookButtonPressed arrives after AtModalAttach has subscribed to it.
	/// </summary>
	bool userLoggedIn = false;

	public FacebookSessionExpiredModal()
	{

	}

	public void NotNowClicked()
	{
		Finish();
	}

	public void AtModalAttach(AtModalAttach e)
	{
		viewModel = e.modalViewModel;

		// The cancel button stays locked until the delay in AtModalInAnimationFinished has
		// elapsed.
		cancelButton.interactable = false;

		EventBus.Instance.AddListener<FacebookButtonPressed>(this, ev =>{
			userLoggedIn = true; 
			FacebookSessionExpiredManager.Instance.SetUserLoggedInFromSessionExpired(userLoggedIn);
			Finish();
		});
	}

	public void AtModalShow(AtModalShow e) {}
	public void AtModalClickOverlay(AtModalClickOverlay e) {}
	public void AtModalClickClose(AtModalTouchClose e) { Finish();}
	public void AtModalHide(AtModalHide e) {}
	public void AtModalDetach(AtModalDetach e) {}

	public void AtModalEnter(AtModalEnter e) {}
	public void AtModalExit(AtModalExit e) {}

	public void AtModalInAnimationFinished(AtModalInAnimationFinished e) 
	{
		var seq = DOTween.Sequence();

		seq.AppendInterval (1.5f);

		seq.AppendCallback(()=>{
			cancelButton.interactable = true;
		});

		seq.Play();
	}

	public void AtModalOutAnimationFinished(AtModalOutAnimationFinished e) 
	{
		// remove all listeners
		EventBus.Instance.RemoveAllListeners(this);
	}

	public void Finish()
	{
		EventBus.Instance.Publish<SessionExpiredAction>(new SessionExpiredAction(userLoggedIn));

		// viewModel is set only in AtModalAttach, so Finish depends on attach having run first.
		viewModel.Finish();
	}
}
