/*
 * Navigation node for the settings menu. It is valid for any arguments, attaches the settings
 * modal to the given screen, and declares that same modal as its single required resource.
 * Detaching does nothing here.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using Jalbelio.Navigation;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Navigation
{
    public class SettingsMenuNode : Node
    {
        public SettingsMenuNode() : base() { }

        public override bool IsValid(object args) { return true; }

        public override void Attach(MHScreen screen, object args)
        {
            // The slug is resolved through GetResourceSlug in both places, so the attached modal
            // and the declared resource name the same asset.
            AttachModalWithCallback(GetResourceSlug("SettingsModal"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug() { return "SettingsMenu"; }

        public override NodeResources GetResourcePaths()
        {
            var resourceOptions = new List<ResourceOptions>() {
                new ResourceOptions(GetResourceSlug("SettingsModal"), ResourceType.Required)
            };
            return new NodeResources(resourceOptions);
        }

    }
}
