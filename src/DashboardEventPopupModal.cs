/*
 * Controls when the dashboard-event popup may close and what follows its closing. On attach it
 * initialises the sibling view model, whose button handler calls Finish. Overlay and close-button
 * clicks also call Finish. Finish is ignored until one second after the in-animation ends, and
 * again once a close is under way.
 */
#pragma warning disable 618
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using UnityEngine;

public class DashboardEventPopupModal : LanmeLia, IModalEventListener
{ 
	private ModalViewModel myModalView;
	private DashboardEventPopupViewModel viewModel;
	private bool closedFromEventButton;

	/// <summary>
	/// Becomes true one second after the in-animation ends; until then Finish and the view model's
	/// button handler both return early.
	/// </summary>
	[System.NonSerialized][HideInInspector] public bool inAnimationFinished;
	[System.NonSerialized][HideInInspector] public bool modalClosing;

	private void Start()
	{
		base.Start();
	}

	public void AtModalAttach(ModalChannel.AtModalAttach e)
	{
		myModalView = e.modalViewModel;
		viewModel = GetComponent<DashboardEventPopupViewModel>();
		viewModel.Init(this);
	}

	public void AtModalShow(ModalChannel.AtModalShow e)
	{
	}

	public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
	{
		Finish();
	}

	public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
	{
		Finish();
	}

	public void AtModalHide(ModalChannel.AtModalHide e)
	{ }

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
		var sequence = DOTween.Sequence();
		sequence.AppendInterval(1f);
		sequence.AppendCallback(() =>
		{
			inAnimationFinished = true;
		});
		sequence.Play();
	}

	public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
	{
		// Navigation to the magic shop screen needs all three: a close from the event button, a
		// sale event, and a manager that still reports the active event as Active. Overlay and
		// close-button dismissals never navigate.
		if (closedFromEventButton && viewModel.GetDashboardEvent() != null && viewModel.GetDashboardEvent().IsSaleEvent() &&
		    viewModel.GetDashboardEventsManager() != null && viewModel.GetDashboardEventsManager().GetActiveEventStatus() == DashboardEvent.Status.Active)
		{
			EventBus.Instance.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.MagicShopMetaScreen()));
		}
	}

	public void Finish(bool closedFromEventButton = false)
	{
		// Stored before the guards, so even a rejected call changes what the out-animation handler
		// later reads.
		this.closedFromEventButton = closedFromEventButton;

		if (!inAnimationFinished)
		{
			return;
		}

		if(modalClosing){
			return;
		}

		if (!closedFromEventButton)
		{
			// The event-button path has already published ButtonPress from the view model, so
			// Close is reported only for the other dismissals.
			EventBus.Instance.Publish(new DashboardEventsChannel.DashboardEventPopupAction(
				viewModel.GetDashboardEvent(), DashboardEventsChannel.DashboardEventPopupAction.ActionType.Close));
		}

		modalClosing = true;
		EventBus.Instance.RemoveAllListeners(viewModel);
		myModalView.Finish();
	}

	public void ForceFinish()
	{
		EventBus.Instance.Publish(new DashboardEventsChannel.DashboardEventPopupAction(
			viewModel.GetDashboardEvent(), DashboardEventsChannel.DashboardEventPopupAction.ActionType.Close));
		EventBus.Instance.RemoveAllListeners(viewModel);
		myModalView.Finish();
	}
}
