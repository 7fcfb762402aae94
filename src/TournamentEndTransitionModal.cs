/*
 * Modal behaviour for the tournament end transition. When the modal shows, it publishes
 * StartTournamentEndTransition. It finishes the modal either when the close control is touched or
 * when the tower's end-game curtain animation reports finished. The curtain listener is added on
 * modal attach behind the listenersAttached flag, and all of this component's bus listeners are
 * removed on detach.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;

public class TournamentEndTransitionModal : LanmeLia, IModalEventListener
{
	ModalViewModel myModalView;
	bool listenersAttached = false;

	void Start ()
	{
		base.Start ();
	}

	public void AtModalAttach (ModalChannel.AtModalAttach e)
	{
		myModalView = e.modalViewModel;
		AttachListeners ();
	}

	void AttachListeners ()
	{
		if (listenersAttached) {
			return;
		}
		listenersAttached = true;
		
		// Finishing on the curtain event lets the animation started in AtModalShow close the modal
		// without user input.
		EventBus.Instance.AddListener<Jalbelio.Tower.TowerChannel.TowerCourtainEndGameAnimationFinished> (this, (Jalbelio.Tower.TowerChannel.TowerCourtainEndGameAnimationFinished e) =>  {
			Finish ();
		});
	}

	public void AtModalShow (ModalChannel.AtModalShow e)
	{
		EventBus.Instance.Publish (new Jalbelio.Tower.TowerChannel.StartTournamentEndTransition ());
	}

	public void AtModalClickOverlay (ModalChannel.AtModalClickOverlay e)
	{
	}

	public void AtModalClickClose (ModalChannel.AtModalTouchClose e)
	{
		Finish ();
	}

	public void AtModalHide (ModalChannel.AtModalHide e)
	{
	}

	public void AtModalDetach (ModalChannel.AtModalDetach e)
	{
		EventBus.Instance.RemoveAllListeners (this);
	}

	public void AtModalEnter (ModalChannel.AtModalEnter e)
	{
	}

	public void AtModalExit (ModalChannel.AtModalExit e)
	{
	}

	public void AtModalInAnimationFinished (ModalChannel.AtModalInAnimationFinished e)
	{
	}

	public void AtModalOutAnimationFinished (ModalChannel.AtModalOutAnimationFinished e)
	{
	}

	/// <summary>
	/// Needs AtModalAttach to have run first, since myModalView is set only there.
	/// </summary>
	public void Finish ()
	{
		myModalView.Finish ();
	}
}
