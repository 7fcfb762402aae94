/*
 * Navigation node that opens the settings modal on a screen and keeps the screen in the inherited
 * field. It shares the SettingsMenu feature slug with SettingsMenuNode but declares only pooled
 * language-selector elements: a toggle, and a button entry that also passes 10. Detaching does
 * nothing.
 */
using Jalbelio.Base;
using Jalbelio.TelvoZo;
using Jalbelio.Navigation;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Tower.Menu
{
    public class ExtendedSettingsNode : Node
    {
        public ExtendedSettingsNode() : base() { }

        public override bool IsValid(object args) { return true; }

        public override void Attach(MHScreen screen, object args)
        {
            // Stored so the node keeps a reference to the screen it was attached to.
            this.screen = screen;
            AttachModalWithCallback(GetResourceSlug("SettingsModal"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug() { return "SettingsMenu"; }

        public override NodeResources GetResourcePaths()
        {
            var resourceOptions = new List<ResourceOptions>() {
                new ResourceOptions(new FeatureSkinElementSlugs("LanguageSelector", "language_selector_toggle"), ResourceType.Pooled),
                new ResourceOptions(new FeatureSkinElementSlugs("LanguageSelector", "language_selector_button"), ResourceType.Pooled, 10)
            };

            return new NodeResources(resourceOptions);
        }
    }
}
