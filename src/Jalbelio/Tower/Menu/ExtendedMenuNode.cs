/*
 * Navigation node for the extended menu modal. It is always valid, keeps the screen, attaches the
 * MenuModal resource, and does nothing on detach.
 */
using UnityEngine;
using Jalbelio.Navigation;
using Jalbelio.Base;
using Jalbelio.Tower;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.TelvoZo;


namespace Jalbelio.Tower.Menu
{
    public class ExtendedMenuNode : Node
    {

        public ExtendedMenuNode()
        {
        }

        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            // Stores the target screen in the field inherited from Node before attaching the
            // modal.
            this.screen = screen;
            AttachModalWithCallback(GetResourceSlug("MenuModal"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            return "MenuModal";
        }
    }
}
