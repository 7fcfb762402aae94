/*
 * Navigation node that accepts any arguments and, when attached, keeps the screen and opens the
 * modal found under the tests/EndGamePopup slug. Detaching does nothing, and its feature slug is
 * menu_nav.
 */
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;


namespace Jalbelio.Navigation
{
	public class MenuNavNode : Node
	{
		
		public MenuNavNode() : base()
		{
		}
		
		public override bool IsValid(object args)
		{
			return true;
		}
		
		
		public override void Attach(MHScreen screen, object args)
		{
			this.screen = screen;
            AttachModalWithCallback(GetResourceSlug("tests/EndGamePopup"), screen);
		}
		
		public override void Deattach(MHScreen screen, object args)
		{
		}
		
		public override string GetFeatureSlug()
		{
			return "menu_nav";
		}
	}
}
