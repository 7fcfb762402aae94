/*
 * Navigation node for the debug modal, valid only when Debug.isDebugBuild is true. Attach attaches
 * the modal named by GetResourceSlug("Modal") and records the screen in the static isOpen.
 * Deattach sets isOpen back to null, so it holds a screen only between the two calls.
 */
using UnityEngine;

namespace Jalbelio.Navigation
{
    public class DebugModalNode : Node
    {
        public static MHScreen isOpen;

        public DebugModalNode()
        {
        }

        public override bool IsValid(object args)
        {
            return Debug.isDebugBuild;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("Modal"), screen);
            isOpen = screen;
        }

        public override void Deattach(MHScreen screen, object args)
        {
            isOpen = null;
        }

        public override string GetFeatureSlug()
        {
            return "DebugModal";
        }
    }
}
