using System.Collections.Generic;

namespace AlraVex
{
    /// <summary>
    /// Tree whose local player always starts in the first half of the brackets, the half that
    /// stays in view beside the quests panel of the tree screen.
    /// </summary>
    public class TreeProgressionFirstHalf : TreeProgression
    {
        public TreeProgressionFirstHalf(List<Player> players) : base(players)
        {
        }

        protected override void ArrangePlayers(List<Player> players)
        {
            int half = players.Count / 2;
            int localIndex = players.FindIndex(player => player.isLocalPlayer);

            if (localIndex >= half)
            {
                Player swapped = players[localIndex - half];
                players[localIndex - half] = players[localIndex];
                players[localIndex] = swapped;
            }
        }
    }
}
