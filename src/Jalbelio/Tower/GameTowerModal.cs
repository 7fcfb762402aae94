/*
 * A modal listener for the tower game that allows closing only while a game runs. When the modal
 * is shown it subscribes to game start and before-stop events. Start allows closing and
 * before-stop blocks it, and a close tap opens the quit menu as a popup only while closing is
 * allowed. Attach stores the view model, whose node is told when the enter animation ends, and
 * detach removes all listeners.
 */
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;

namespace Jalbelio.Tower
{
	public class GameTowerModal : AlraVex.GameModalKlondike, IModalEventListener
	{
		/// <summary>
		/// This is false until a game starts, so close taps before then are ignored.
		/// </summary>
		bool canClose = false;

		public GameTowerModal()
		{
		}

		public void AtModalAttach(ModalChannel.AtModalAttach e)
		{
			myModalView = e.modalViewModel;
		}

		public void AtModalShow(ModalChannel.AtModalShow e)
		{
			// The listeners are added on show rather than on attach, and they are removed only on
			// detach.
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeEndGame);
		}

		public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
		{
		}

		public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
		{
			if (!canClose || canClose == false) return;
			EventBus.Instance.Publish<NavigationChannel.Open>(new NavigationChannel.Open(new AlraVex.DrabeLia.QuitMenuScreen(Navigation.Manager.ScreenType.Popup)));
		}

		public void AtModalHide(ModalChannel.AtModalHide e)
		{
		}

		public void AtModalDetach(ModalChannel.AtModalDetach e)
		{
			EventBus.Instance.RemoveAllListeners(this);
		}

		public void AtModalEnter(ModalChannel.AtModalEnter e)
		{
			myModalView.node.AfterEnterAnimationFinished();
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

		void AtStartGame(GameChannel.StartGame e)
		{
			canClose = true;
		}

		void AtBeforeEndGame(GameChannel.BeforeStopGame e)
		{
			canClose = false;
		}
	}
}
