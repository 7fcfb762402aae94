/*
 * Navigation node that decides whether the nag modal opens and attaches it; it gets the
 * NaggingManager through the event bus rather than creating one.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;

namespace Jalbelio.Navigation
{
    public class NaggingScreenNode : Node
    {
        NaggingManager naggingManager;
		bool isStartApp = true;

        public NaggingScreenNode()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<NaggingManager>>(this, (StickyChannel.ProviderRequestAsync<NaggingManager> ev) =>
            {
                naggingManager = ev.instance;
            });
        }

        public override bool IsValid(object args)
        {
            try
            {
                // A true argument forces the screen regardless of startup state; a non-bool
                // argument throws, is logged, and falls through to the startup check.
                if (args != null && (bool)args)
                {
                    return true;
                }
            }
            catch (InvalidCastException e)
            {
                Logger.Warn("Nagging screen args not null but could not cast to bool! " + e.Message);
            }

			if (!isStartApp) {
				return false;
			}

			// Cleared on the first check even when the manager has not arrived yet, so later
			// checks cannot show the screen without a true argument.
			isStartApp = false;
            bool naggingScreenState = false;
            if (naggingManager != null) {
                naggingScreenState = naggingManager.shouldShowNaggingScreen;
            }
            return naggingScreenState;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("NaggingScreen", null), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug() { return "NaggingModal"; }
    }
}
