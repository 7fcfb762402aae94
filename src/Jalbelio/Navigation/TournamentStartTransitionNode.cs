/*
 * Navigation node with no validity condition: attaching it shows the TournamentStartTransition
 * modal on the given screen, and detaching does nothing.
 */
namespace Jalbelio.Navigation {
    public class TournamentStartTransitionNode : Node {
        public TournamentStartTransitionNode() { }

        public override bool IsValid(object args) {
            return true;
        }

        public override void Attach(MHScreen screen, object args) {
            // Uses the same slug that GetFeatureSlug returns, with null as the second argument.
            AttachModalWithCallback(GetResourceSlug("TournamentStartTransition", null), screen);
        }

        public override void Deattach(MHScreen screen, object args) { }

        public override string GetFeatureSlug() {
            return "TournamentStartTransition";
        }
    }
}
