namespace AlraVex
{
    /// <summary>
    /// A match as the tree screen shows it: the game's match, the two avatars and slots that show
    /// its players, and the two matches of the previous round whose winners play it.
    /// </summary>
    public class PlayerMatchInTree
    {
        public PlayerMatch match;

        public AvatarView avatarView1;
        public AvatarView avatarView2;

        public TreeAvatarSlotHandler treeAvatarSlotHandler1;
        public TreeAvatarSlotHandler treeAvatarSlotHandler2;

        public PlayerMatchInTree previousMatch1;
        public PlayerMatchInTree previousMatch2;
    }
}
