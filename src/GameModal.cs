/*
 * Drives a game modal through its lifecycle events. Attach stores the view model. Show switches on
 * the avatars, starts the game through the sibling IGameStarter and allows closing. Detach hands
 * boards and pooled objects back. A close tap opens the quit popup only while closing is allowed
 * and hasQuitScreen is set.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Modals;
using Jalbelio.Events;
using Jalbelio.BoardV2;
using Jalbelio.Currencies;
using Jalbelio.Navigation;
using AlraVex;
using DrabeLia = AlraVex.DrabeLia;
using ModalChannel = Jalbelio.Events.ModalChannel;

/// <summary>
/// Game modal.
/// Detach is the last time that it receives any events
/// </summary>
[DisallowMultipleComponent]
public class GameModal : GameModalKlondike, IModalEventListener
{    
	/// <summary>
	/// This is true only from show until hide or exit; close taps outside that window are ignored.
	/// </summary>
	protected bool canClose;
    public bool hasQuitScreen = true;

	#region IModalEventListener implementation
	
	public void AtModalAttach(ModalChannel.AtModalAttach e)
	{
		myModalView = e.modalViewModel;
	}
	
	public void AtModalShow(ModalChannel.AtModalShow e)
	{
		// Show the avatars
		foreach(AvatarView av in GetComponentsInChildren<AvatarView>())
			av.gameObject.SetActive(true);

		// Start the game now that the modal is open
			GetComponent<IGameStarter>().StartGame();

		canClose = true;
	}
	
	public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
	{
	}
	
	public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
	{
		if (!canClose)
			return;
        if (hasQuitScreen)
        {
            EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.QuitScreen(Jalbelio.Navigation.Manager.ScreenType.Popup), false));
        }
	}

	public void AtModalHide(ModalChannel.AtModalHide e)
	{
		canClose = false;
	}
	
	public void AtModalDetach(ModalChannel.AtModalDetach e)
	{
		EventBus.Instance.RemoveAllListeners(this);
		
		// Board view models release their pooled objects before the recycler handles the board and
		// its release list.
		foreach (SolitaireBoardViewModel vm in GetComponentsInChildren<SolitaireBoardViewModel>()) {
			vm.ReleaseObjectsToPools();
		}

		var recycler = GetComponent<IGameRecycler>();
		recycler.RecycleBoardV2();
		foreach(var go in recycler.GetGOToRelease())
		{
			// Pooled children, including inactive ones, are released before their root object goes
			// back to PoolManager.
			foreach(var releaser in go.GetComponentsInChildren<IPoolRelease>(true))
				releaser.ReleaseObject();
			PoolManager.ReleaseObject(go);
		}
		// The list is cleared last, so objects released here are not released again at the next
		// detach.
		recycler.ClearGOToReleaseList();
	}
	
	public void AtModalEnter(ModalChannel.AtModalEnter e)
	{
		myModalView.node.AfterEnterAnimationFinished();
	}

	public void AtModalExit(ModalChannel.AtModalExit e)
	{
		canClose = false;
	}
	
	public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
	{
	}
	
	public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
	{
	}
	#endregion IModalEventListener implementation
}
