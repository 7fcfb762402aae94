/*
 * Navigation node that opens the tutorial modal. It gets FTUE storage lazily through a provider
 * listener. It is valid when "main" is unfinished and the v2 flag is off, when built with fromGame
 * true, or when args is true. Attach turns off the enter and exit transitions. GetResourcePaths
 * returns null when storage says the FTUE should not load, and one required modal resource
 * otherwise.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using System.Collections.Generic;
using UnityEngine;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.FTUE;
using Jalbelio.TelvoZo;

namespace Jalbelio.Navigation
{
    public class FTUENode : Node
    {
        private bool openedFromGame = false;
        protected FtueStorageDefaultMobile ftueManager;

        public FTUENode()
        {
            openedFromGame = false;
        }

        public FTUENode(bool fromGame)
        {
            openedFromGame = fromGame;
        }

        protected FtueStorageDefaultMobile GetFtueManager()
        {
            // Returns the field as it is now, which stays null until the provider responds; each
            // call made while it is null registers one more listener.
            if (ftueManager == null)
            {
                EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, (ev) =>
                {
                    ftueManager = (FtueStorageDefaultMobile)ev.instance;
                });
            }
            return ftueManager;
        }

        public override bool IsValid(object args)
        {
            bool isValid = false;

            if (GetFtueManager() != null)
            {
                isValid = !ftueManager.HasFinished("main");
            }

            // Only a boolean true in args forces validity; any other args count as false.
            bool opendedFromFTUEAfterFTUE = args is bool ? (bool)args : false;

            FtueMHModule ftueModule = BelriLin.GetMHModule<FtueMHModule>();            
            // v2 cancels only the unfinished-FTUE reason: with v2 on and args true, the node is
            // still valid.
            if (ftueModule.ftue_v2_enabled.AsBool)
            {
                isValid = false;
            }

            return isValid || openedFromGame || opendedFromFTUEAfterFTUE;
        }

        public override void Attach(MHScreen screen, object args)
        {
            ignoreEnterTransition = true;
            ignoreExitTransition = true;

            AttachModalWithCallback(new FeatureSkinElementSlugs(GetFeatureSlug(), "FTUE"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {

        }

        public override string GetFeatureSlug()
        {
            return "TutorialModal";
        }

        public override NodeResources GetResourcePaths()
        {
            // No resources when the known manager says not to load; while the manager is unknown
            // the modal resource is still requested.
            if (GetFtueManager() != null && !ftueManager.ShouldLoadFTUE())
            {
                return null;
            }

            return new NodeResources(new List<ResourceOptions>()
             {
                 new ResourceOptions(GetResourceSlug("modal"), ResourceType.Required, 1, true)
             }
            );
        }

        public bool WasOpenedFromGame()
        {
            return openedFromGame;
        }
    }
}
