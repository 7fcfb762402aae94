/*
 * Gives the results modal its scores from the board game's PlayerScoreCHA1 rather than from track
 * points. Init stores the running game after the base setup. Each getter takes the player's board
 * from that game and returns 0 when no game was found.
 */
using AlraVex;
using Jalbelio.Solitaire.Championships;
using Jalbelio.BoardV2;
using Jalbelio.BoardV2.Score;

namespace Jalbelio.BoardV2
{
    public class GameResultsViewModelBoardV2 : AlraVex.GameResultsViewModel
    {
        GameCHA1BoardV2 game;

        public GameResultsViewModelBoardV2() : base() { }

        /// <summary>
        /// game is set after base.Init, which reads no scores, so the getters see it once
        /// DoScoreBreakdownAnimation runs. The cast throws if the running game is not a
        /// GameCHA1BoardV2.
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (GameKlondikeBase.Instance != null)
            {
                game = (GameCHA1BoardV2)GameKlondikeBase.Instance; 
            }
        }

        /// <summary>
        /// Returns null without a game; every caller checks game before calling it.
        /// </summary>
        private SolitaireBoardModel GetPlayerBoard(Player player)
        {
            if (game != null)
            {
                return game.GetPlayerBoard(player);
            } 

            return null;
        }

        /// <summary>
        /// Points are the number of scoring cards times the per-card score; for example, 12 cards
        /// at 2 points give 24.
        /// </summary>
        protected override int GetPointsForCardsSend(Player player)
        {
            int pointsTotal = 0;
            if (game != null)
            {
                PlayerScoreCHA1 playerScore = GetPlayerBoard(player).managers.playerScoreCHA1;
                pointsTotal = playerScore.GetNumberOfCardsSendWithScore() * playerScore.GetScoreForCard();
            }
            return pointsTotal;
        }

        /// <summary>
        /// The same product for cards that earned the first-send bonus; for example, 4 cards at 5
        /// points give 20.
        /// </summary>
        protected override int GetPointsForCardsSendFirst(Player player)
        {
            int pointsTotal = 0;
            if (game != null)
            {
                PlayerScoreCHA1 playerScore = GetPlayerBoard(player).managers.playerScoreCHA1;
                pointsTotal = playerScore.GetNumberOfCardsWithBonusSendFirst() * playerScore.GetScoreForCardSendFirst();
            }
            return pointsTotal;
        }

        protected override int GetNumberOfCardsSendWithPoints(Player player)
        {
            int noOfDisplayed = 0;
            if (game != null)
            {
                noOfDisplayed = GetPlayerBoard(player).managers.playerScoreCHA1.GetNumberOfCardsSendWithScore();
            }
            return noOfDisplayed;
        }

        protected override int GetNumberOfCardsSendFirst(Player player)
        {
            int noOfDisplayed = 0;
            if (game != null)
            {
                noOfDisplayed = GetPlayerBoard(player).managers.playerScoreCHA1.GetNumberOfCardsWithBonusSendFirst();
            }
            return noOfDisplayed;
        }

        protected override int GetKingsBonus(Player player)
        {
            int noOfDisplayed = 0;
            if (game != null)
            {
                noOfDisplayed = GetPlayerBoard(player).managers.playerScoreCHA1.GetKingsBonus();
            }
            return noOfDisplayed;
        }
    }
}
