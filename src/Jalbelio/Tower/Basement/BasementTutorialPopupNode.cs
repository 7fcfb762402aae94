/*
 * A navigation node that opens the basement tutorial popup modal under the BasementInventory
 * feature.
 */
using Jalbelio.Navigation;

namespace Jalbelio.Tower.Basement
{
    public class BasementTutorialPopupNode : Node
    {
        public override bool IsValid(object args)
        {
			// A bool argument decides validity directly; null or any other argument counts as
			// valid.
			if (args != null && args is bool)
			{
				return (bool)args;
			}
            
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("TutorialPopup"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            /// DO NOT PACTH CHANGE THIS 
            return "BasementInventory";
        }
    }
}
