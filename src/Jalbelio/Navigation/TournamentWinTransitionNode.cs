namespace Jalbelio.Navigation
{
    /// <summary>
    /// The tournament win screen between the finished tree and the leaderboard; the winner's
    /// avatar and the cup fly into it from the tree.
    /// </summary>
    public class TournamentWinTransitionNode : Node
    {
        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("TournamentWinTransition"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            return "TournamentWinTransition";
        }
    }
}
