/*
 * Navigation node for the welcome package modal. It gets the manager from its provider event,
 * counts as valid only when the manager's checks pass without the registration time window, and
 * attaches the modal resource.
 */
using Jalbelio.Events;

namespace Jalbelio.Tower
{
	/* ==================== ========================= ==================== */
	public class WelcomePackageNode : Navigation.Node
	{
		/* ==================== ========================= ==================== */
		private Shops.WelcomePackageManager welcomePackageManager;

		/* ==================== ========================= ==================== */
		public WelcomePackageNode()
		{
            // Filled once WelcomePackageManager.Ready publishes the manager; until then the node
            // is invalid.
            EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<Shops.WelcomePackageManager>>(this, (e) => {
                welcomePackageManager = e.instance;
            });
		}

		/* ==================== ========================= ==================== */
		public override bool IsValid(object args)
		{
			// Passing true skips the registration time window.
			return welcomePackageManager != null && welcomePackageManager.IsValid(true);
		}

		/* ==================== ========================= ==================== */
		override public void Attach(MHScreen screen, object args)
		{
			// The resource slug is built from "WelcomePackageShop" with null arguments.
			AttachModalWithCallback(GetResourceSlug("WelcomePackageShop", null), screen);
		}

		/* ==================== ========================= ==================== */
		override public void Deattach(MHScreen screen, object args)
		{ }

		/* ==================== ========================= ==================== */
		public override string GetFeatureSlug()
		{
			// Groups this node under the "ShopModals" feature.
			return "ShopModals";
		}
		/* ==================== ========================= ==================== */
	}
}
