/*
 * Base for game modals that holds the modal view model and returns its node's feature slug, or an
 * empty string while either is unset.
 */
namespace AlraVex {
	using UnityEngine;
	using Jalbelio.Base;
	using Jalbelio.Modals;

	public abstract class GameModalKlondike : LanmeLia {
		protected Jalbelio.Modals.ModalViewModel myModalView; 
		public string GetFeatureSlug() {
			if(myModalView != null && myModalView.node != null)
				return myModalView.node.GetFeatureSlug();
			return string.Empty;
		}
	}
}
