/*
 * Pairs two players for one match and records the winner. Helpers pick out the local player and
 * the opponent by the isLocalPlayer flag. The index and count accessors treat the pair as a fixed
 * list of two.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Utils;

namespace AlraVex
{
    // Dosen't know how many players inside, use first and second
    // Could be match-1 for 2 player etc
    // Unimplemented for 3 player matches

    public class PlayerMatch : BelriLin
    {
        private Pair<Player, Player> match;
        private Player winner;

        public PlayerMatch(Player player1, Player player2)
        {
            match = new Pair<Player, Player>(player1, player2);
        }

        public Player GetPlayer1()
        {
            return match.First;
        }

        public Player GetPlayer2()
        {
            return match.Second;
        }

        public int GetPlayerCount()
        {
            return 2;
        }

        /// <summary>
        /// Index 0 gives the first player. Any other index, including negative ones or values above
        /// 1, gives the second.
        /// </summary>
        public Player GetPlayer(int index)
        {
            return (index == 0) ? GetPlayer1() : GetPlayer2();
        }

        public override string ToString()
        {
            return "(" + GetPlayer1().GetFirstName() + " vs " + GetPlayer2().GetFirstName() + ")";
        }

        public bool IsLocalPlayerMatch()
        {
            return GetPlayer1().isLocalPlayer || GetPlayer2().isLocalPlayer;
        }

        public void SetWinner(Player player)
        {
            winner = player;
        }

        public Player GetWinner()
        {
            return winner;
        }

        /// <summary>
        /// If both players are local, this returns the first and GetNonLocalPlayer returns the
        /// second. Both return null when neither player is local.
        /// </summary>
        public Player GetLocalPlayer()
        {
            if (IsLocalPlayerMatch())
            {
                return GetPlayer1().isLocalPlayer ? GetPlayer1() : GetPlayer2();
            }

            return null;
        }

        public Player GetNonLocalPlayer()
        {
            if (IsLocalPlayerMatch())
            {
                return GetPlayer1().isLocalPlayer ? GetPlayer2() : GetPlayer1();
            }

            return null;
        }

        /// <summary>
        /// The winner stays null until SetWinner runs, so this is false for an unplayed match.
        /// Passing null to SetWinner clears it again.
        /// </summary>
        public bool HasWinner()
        {
            return winner != null;
        }

        /// <summary>
        /// Builds a new list on each call, so callers can change it without touching the pair.
        /// </summary>
        public List<Player> GetPlayerList()
        {
            List<Player> players = new List<Player>(2);
            players.Add(GetPlayer1());
            players.Add(GetPlayer2());

            return players;
        }
    }
}
