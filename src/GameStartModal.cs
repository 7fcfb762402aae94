/*
 * Runs the game start modal through modal callbacks and animation events. On attach it finds the
 * child GameStartViewModel and initializes it with the tournament manager. On show it either
 * starts the 3-2-1 countdown at once, when an enter transition already played the IN animations,
 * or first sets up avatars and plays IN, leaving InAnimationsFinished to start the countdown. A
 * game-finished event ends the modal, and detach returns pooled avatar views.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Animations;
using Jalbelio.Modals;
using Jalbelio.Base;

public class GameStartModal : LanmeLia, IModalEventListener {
	ModalViewModel myModalView;
	AlraVex.GameStartViewModel viewModel;

	bool hadEnterAnimation = false;

	SinglePlayerHelperMHModule aiHelperMHModule;

	AlraVex.TournamentManager tournamentManager;

	#region IModalEventListener Methods

	/// <summary>
	/// Returns an empty string until both the modal view and its node are known.
	/// </summary>
	public string GetFeatureSlug () 
	{
		if(myModalView != null && myModalView.node != null)
		{
			return myModalView.node.GetFeatureSlug();
		}
		return string.Empty;
	}

	public void AtModalAttach (ModalChannel.AtModalAttach e) 
	{
		myModalView = e.modalViewModel;
		viewModel = gameObject.GetComponentInChildren<AlraVex.GameStartViewModel>();
		if(viewModel != null) 
		{
			// The cast yields null for managers that are not TournamentManager; Init copes with a
			// null manager by leaving the ribbon title unchanged.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager>>(this, (ev) => {
				tournamentManager = ev.instance as AlraVex.TournamentManager;
			});

			viewModel.Init(tournamentManager);
		}

		AttachListeners();
	}

	void AttachListeners () {
		EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, (e) => Finished321());
	}

	public void AtModalShow (ModalChannel.AtModalShow e) 
	{
		// hadEnterAnimation is set only by AtModalEnter, so it tells whether IN already started
		// there.
		if (hadEnterAnimation) {
			Start321Animation ();
		} else {
			if(viewModel != null)
			{
				viewModel.InitAvatars();
			}

			AnimationHelper.StartAllAnimationsInChildren(gameObject, "IN");
			EventBus.Instance.Publish(new TournamentChannel.GameStartModalAnimationInStarted());
		}

		EventBus.Instance.Publish(new GameChannel.StartRibbonPlay());
	}

	public void AtModalClickOverlay (ModalChannel.AtModalClickOverlay e) 
	{
		
	}

	public void AtModalClickClose (ModalChannel.AtModalTouchClose e) 
	{
		
	}

	public void AtModalHide (ModalChannel.AtModalHide e) 
	{
		
	}

	public void AtModalDetach (ModalChannel.AtModalDetach e) {
		// Inactive children are included; the transition component is destroyed before each avatar
		// goes back to the pool.
		var avatarViews = transform.GetComponentsInChildren<AlraVex.AvatarView>(true);
		foreach(AlraVex.AvatarView avatarView in avatarViews) {
			Destroy(avatarView.GetComponent<NodeTransitionCommonElement>());
			avatarView.ReleaseObject();
		}
		
		EventBus.Instance.Publish(new TournamentChannel.GameStartModalAnimationExited());
	}

	public void AtModalEnter (ModalChannel.AtModalEnter e) {
		hadEnterAnimation = true;
		AnimationHelper.StartAllAnimationsInChildren(gameObject, "IN");
		EventBus.Instance.Publish(new TournamentChannel.GameStartModalAnimationInStarted());
	}

	public void AtModalExit (ModalChannel.AtModalExit e) {
		AnimationHelper.StartAllAnimationsInChildren(gameObject, "OUT");
		EventBus.Instance.Publish(new TournamentChannel.GameStartModalAnimationOutStarted());
	}

	public void AtModalInAnimationFinished (ModalChannel.AtModalInAnimationFinished e) {
		return;
	}

	public void AtModalOutAnimationFinished (ModalChannel.AtModalOutAnimationFinished e) {
		return;
	}

	#endregion

	#region Animation Events

	/// <summary>
	/// Called by the game-finished listener; removing listeners first stops a later finish event
	/// from calling Finish again.
	/// </summary>
	public void Finished321 () {
		EventBus.Instance.RemoveAllListeners(this);
		myModalView.Finish();
	}

	/// <summary>
	/// Animation event at the end of IN: without an enter transition the countdown starts here,
	/// otherwise the node is told its enter animation finished.
	/// </summary>
	public void InAnimationsFinished () {
		if (!hadEnterAnimation) {
			Start321Animation();
		} else {
			myModalView.node.AfterEnterAnimationFinished();
		}
	}

	public void OutAnimationsFinished () {
		EventBus.Instance.RemoveAllListeners(this);
		myModalView.node.AfterExitAnimationFinished();
	}

	public void PlayInSound () {
		EventBus.Instance.Publish(new TournamentChannel.GameStartModalAnimationInStarted());
		return;
	}

	public void PlayOutSound () {
		EventBus.Instance.Publish(new TournamentChannel.GameStartModalAnimationOutStarted());
		return;
	}
	#endregion

	#region Private//Protected Methods

	protected void OnDestroy () {
		EventBus.Instance.RemoveAllListeners(this);
	}

	SinglePlayerHelperMHModule GetAIHelperMHModule () {
		if (aiHelperMHModule == null) {
			aiHelperMHModule = LanmeLia.GetMHModule<SinglePlayerHelperMHModule> ();
		}
		return aiHelperMHModule;
	}

	/// <summary>
	/// The short countdown plays when the single-player helper module exists and is enabled; the
	/// module lookup is cached once found.
	/// </summary>
	bool ShouldShowShortAnimation () {
		GetAIHelperMHModule ();

		return (aiHelperMHModule != null && aiHelperMHModule.enabled.AsBool);
	}

	void Start321Animation () {
		if (ShouldShowShortAnimation ()) {
			AnimationHelper.StartAllAnimationsInChildren(gameObject, "PLAY_SHORT");
		} else {
			AnimationHelper.StartAllAnimationsInChildren(gameObject, "PLAY");
		}
	}

	#endregion
}
