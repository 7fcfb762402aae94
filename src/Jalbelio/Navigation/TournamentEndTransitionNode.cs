/*
 * Navigation node that accepts any arguments and, on attach, shows the TournamentEndTransition
 * modal through AttachModalWithCallback; detaching does nothing.
 */
using Jalbelio.Base;
using Jalbelio.Navigation;
using Jalbelio.Events;
using Jalbelio.Modals;

namespace Jalbelio.Navigation
{
	public class TournamentEndTransitionNode : Node
	{

		public override bool IsValid(System.Object args)
		{
			return true;
		}

		public override void Attach(MHScreen screen, object args)
		{
			AttachModalWithCallback( GetResourceSlug ("TournamentEndTransition"), screen);
		}

		public override void Deattach (MHScreen screen, object args)
		{
		}
		public override string GetFeatureSlug()
		{
			return "TournamentEndTransition";
		}

	}
}
