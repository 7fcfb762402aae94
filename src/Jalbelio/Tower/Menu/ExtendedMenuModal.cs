using UnityEngine;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Modals;
using static Jalbelio.Navigation.Manager;
using Jalbelio.Base;
using Jalbelio.Tower;
using Jalbelio.CIL;
using Jalbelio.DashboardEvents;
using Jalbelio;
using Jalbelio.Analytics;
using Jalbelio.Navigation;
using AlraVex;

namespace Jalbelio.Tower.Menu
{
	/// <summary>
	/// Extended-menu modal. It closes on an identity switch away from local or on a dashboard
	/// request, and a close caused by a sale event opens the magic shop.
	/// </summary>
	public class ExtendedMenuModal : LanmeLia, IModalEventListener
	{
		public ExtendedMenuViewModel menuViewModel;

		ModalViewModel viewModel;

		bool closedFromSaleEvent = false;

		void AddListeners()
		{
            EventBus.Instance.AddListener<CilEventChannel.IdentitySwitchFinished> (this, AtIdentitySwitchFinished);
            EventBus.Instance.AddListener<DashboardEventsChannel.DashboardActiveEventAction>(this, AtDashboardEventAction);
		}

		void RemoveListeners()
		{	
			EventBus.Instance.RemoveAllListeners(this);
		}

		public void Finish()
		{
			viewModel.Finish();
		}

		void AtIdentitySwitchFinished(CilEventChannel.IdentitySwitchFinished e)
		{
			// user switched away from the local identity, close this modal
			if (!e.localIdentitySelected)
			{
				Finish();
			}
		}

		void AtDashboardEventAction(DashboardEventsChannel.DashboardActiveEventAction e)
		{
			if (e.closeModal)
			{
				// The flag is read after the out animation ends, so the shop opens only after this
				// modal has fully left.
				closedFromSaleEvent = e.activeEvent.IsSaleEvent();
				Finish();
			}
		}

		#region ModalEventListener

		public void AtModalAttach (AtModalAttach e) {
			viewModel = e.modalViewModel;
			AddListeners ();
			menuViewModel.Init(this);
		}

		public void AtModalShow (AtModalShow e) {
		
		}

		public void AtModalClickOverlay (AtModalClickOverlay e) {
		}

		public void AtModalClickClose (AtModalTouchClose e) {
			Finish ();
		}

		public void AtModalHide (AtModalHide e) {
		}

		/// <summary>
		/// Listeners are added on attach and removed on detach, so every attach needs a matching
		/// detach.
		/// </summary>
		public void AtModalDetach (AtModalDetach e) {
			if(menuViewModel != null)
				menuViewModel.RemoveListeners();
			RemoveListeners ();
		}

		public void AtModalEnter (AtModalEnter e) {

		}

		public void AtModalExit (AtModalExit e) {
		}

		public void AtModalInAnimationFinished (AtModalInAnimationFinished e) {
		}

		public void AtModalOutAnimationFinished (AtModalOutAnimationFinished e) {
			if (closedFromSaleEvent)
			{
				EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.MagicShopMetaScreen()));
			}
		}

		#endregion
	}
}
