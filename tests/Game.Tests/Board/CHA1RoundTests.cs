/*
 * Drives a solitaire round end to end through the running game. Each test boots the server and the
 * game into the main menu, taps play, and waits for the tournament flow to start a round. It then
 * acts on the user's board through taps and drags on the board's views and checks the board state
 * model. BootToMainMenu captures the tournament manager from a provider event, which OpponentBoard
 * later needs to find the AI player's board. LatePosition rewrites a board's piles to reach the
 * end game quickly, and the end-of-round tests read the result published by the tournament round
 * end event.
 */
using System;
using System.IO;
using System.Linq;
using AlraVex;
using GameServer;
using Jalbelio.BoardV2;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.Navigation;
using Card = Jalbelio.BoardV2.Card;
using SolitaireBoardView = Jalbelio.BoardV2.SolitaireBoardView;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Board
{
    /// <summary>
    /// The CHA1 round, as the player runs it: the game boots to its main menu, and the play
    /// button starts a tournament whose flow opens the round.
    /// </summary>
    public class CHA1RoundTests
    {
        /// <summary>
        /// Set by the provider listener in BootToMainMenu. OpponentBoard reads the current match's
        /// players through it, so it is usable only after a boot.
        /// </summary>
        private BaseTournamentManager tournamentManager;

        /// <summary>
        /// Starts the server, marks the first-start practice as done, boots the scene and waits for
        /// the menu's play button. StartRound and the restart test build on it. With freshData
        /// false the previous data directory is kept, and that is how the restart test finds its
        /// saved round.
        /// </summary>
        private void BootToMainMenu(bool freshData = true)
        {
            // The game's socket loops are async void: left on xunit's context, the test would wait
            // for them to end.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            if (freshData)
                Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "board-tests-" + Guid.NewGuid().ToString("N")));
            ServerHost.Start();
            // A returning user: the first-start practice match is behind them.
            PlayerPrefs.Reload();
            MHPlayerPrefs.SetPref("ftue_4_fin_main", 1);
            // Written out before Boot, so the starting game can read the flag.
            PlayerPrefs.Save();
            Player.SceneSetup.Boot("cha1");
            // Keeps the tournament manager that the provider event hands over, for OpponentBoard
            // and the restart test.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, e => tournamentManager = e.instance);
            // RunUntil's result is asserted, so a menu that never shows its play button within 30
            // seconds fails the test here rather than at the tap.
            Assert.True(Engine.RunUntil(() => Find("Panel/play") != null, 30f));
        }

        /// <summary>The active object whose path ends so, or null.</summary>
        private static GameObject Find(string pathEnd)
        {
            // Each row from Describe starts with the object's path as its first space-separated
            // field. Matching on the path's end lets callers give only the last segments, and the
            // first matching row wins.
            var row = Player.UiInspector.Describe().FirstOrDefault(r => r.Split(' ')[0].EndsWith(pathEnd));
            // The row's path is looked up again to get the object itself.
            return row == null ? null : Player.UiInspector.Find(row.Split(' ')[0]);
        }

        /// <summary>
        /// With before given, only a round on a different game instance counts. This keeps the wait
        /// after a draw from stopping on the board that just ended.
        /// </summary>
        private static bool RoundStarted(GameKlondikeBase before = null)
        {
            return GameKlondikeBase.Instance != null && GameKlondikeBase.Instance != before && GameKlondikeBase.Instance.gameStarted;
        }

        /// <summary>Main menu play; the round starts once the start ribbon has counted down.</summary>
        private Jalbelio.BoardV2.SolitaireBoardModel StartRound(bool freshData = true, int shuffleId = -1)
        {
            BootToMainMenu(freshData);
            // Set before the tap so the new tournament's round deals this shuffle. The default -1
            // is what every test passes except the restart one.
            UnityEngine.Object.FindObjectOfType<ShuffleManager>().forceShuffleId = shuffleId;
            Player.UiInspector.Tap(Find("Panel/play"));
            Assert.True(Engine.RunUntil(() => RoundStarted(), 30f));
            // The user's board model. The tests read its boardController.boardState and act on it
            // through its views.
            return GameKlondikeBase.Instance.GetUserBoard();
        }

        /// <summary>
        /// Checks a fresh Klondike deal: the tableau piles hold 1 to 7 cards, 28 in all, and the
        /// other 24 of the 52 wait in the stock.
        /// </summary>
        private static void AssertDealt(Jalbelio.BoardV2.SolitaireBoardModel board)
        {
            var state = board.boardController.boardState;
            // The counts are compared in pile order, so a deal with the right sizes in another
            // order fails.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, Enumerable.Range(0, state.tableauPileCount).Select(i => state.GetPile(Pile.Type.Tableau, i).Count));
            Assert.Equal(24, state.GetPile(Pile.Type.DeckDraw).Count);
        }

        [Fact]
        public void Round_is_dealt_from_the_tournament_shuffle()
        {
            AssertDealt(StartRound());
        }
    
        /// <summary>
        /// Board views belong to the game instance, so each lookup goes through the current
        /// GameKlondikeBase.
        /// </summary>
        private static SolitaireBoardView View(Jalbelio.BoardV2.SolitaireBoardModel board)
        {
            return GameKlondikeBase.Instance.GetBoardView(board);
        }

        private static GameObject CardObject(Jalbelio.BoardV2.SolitaireBoardModel board, Card card)
        {
            return View(board).GetCardView(card).gameObject;
        }

        private static void TapDrawPile(Jalbelio.BoardV2.SolitaireBoardModel board)
        {
            // Taps the stock pile's view instead of calling the model, so the view's tap handling
            // is exercised. The following second of game time lets the card's move finish.
            Player.UiInspector.Tap(View(board).GetPileView(board.boardController.boardState.GetPile(Pile.Type.DeckDraw)).gameObject);
            Engine.Run(1f);
        }

        private static GameObject Button(string name)
        {
            // Board buttons sit under the game instance's Buttons child. A missing name ends in a
            // NullReferenceException, since transform.Find returns null.
            return GameKlondikeBase.Instance.transform.Find("Buttons/" + name).gameObject;
        }

        private static void Drag(GameObject card, GameObject onto)
        {
            Player.UiInspector.Drag(card, onto);
            Engine.Run(1f);
        }

        /// <summary>A card move the hint strategy finds, drawing from the stock until there is one.</summary>
        private static Jalbelio.BoardV2.Hint.Hint FindCardMove(Jalbelio.BoardV2.SolitaireBoardModel board, Func<Jalbelio.BoardV2.Hint.Hint, bool> wanted)
        {
            // Up to 60 tries, each drawing one card when no wanted move shows. With a 24-card
            // stock that covers more than two passes through it, even counting each reset tap.
            for (int i = 0; i < 60; i++)
            {
                var hint = board.managers.hintManager.strategy.GetAvailableHint() as Jalbelio.BoardV2.Hint.Hint;
                // Only card moves that wanted accepts count. Other hint kinds and unwanted moves
                // lead to another draw.
                if (hint != null && hint.type == HintPowerUp.HintType.CardMove && wanted(hint)) return hint;
                TapDrawPile(board);
            }
            // Null after 60 draws; the callers assert that it is not null.
            return null;
        }

        [Fact]
        public void Stock_draws_one_card_to_the_discard_and_a_tap_on_the_empty_stock_resets_it()
        {
            var board = StartRound();
            var state = board.boardController.boardState;
            TapDrawPile(board);
            // One tap moves one card: the stock goes from 24 to 23 and the discard holds 1.
            Assert.Equal(23, state.GetPile(Pile.Type.DeckDraw).Count);
            Assert.Equal(1, state.GetPile(Pile.Type.DeckDiscard).Count);

            while (state.GetPile(Pile.Type.DeckDraw).Count > 0) TapDrawPile(board);
            int discarded = state.GetPile(Pile.Type.DeckDiscard).Count;
            TapDrawPile(board);
            // After the tap on the empty stock, the stock holds all but one of the discarded cards
            // and the discard holds one. With 24 discarded, that gives 23 and 1.
            Assert.Equal(discarded - 1, state.GetPile(Pile.Type.DeckDraw).Count);
            Assert.Equal(1, state.GetPile(Pile.Type.DeckDiscard).Count);
        }

        [Fact]
        public void Tapping_a_card_moves_it_where_it_fits()
        {
            var board = StartRound();
            // Any card move the hint finds. The hint's first card is the one tapped, and its
            // destination is where the tap must put it.
            var hint = FindCardMove(board, h => true);
            Assert.NotNull(hint);
            Card card = hint.cards[0];
            Pile destination = hint.destination;
            Player.UiInspector.Tap(CardObject(board, card));
            Engine.Run(1f);
            // A single tap, without a drag, is enough to put the card on the hint's destination.
            Assert.True(destination.HasCard(card));
        }

        [Fact]
        public void A_dragged_card_lands_on_a_pile_that_takes_it_and_goes_back_from_one_that_does_not()
        {
            var board = StartRound();
            var state = board.boardController.boardState;
            // Only tableau destinations, so that a tableau pile refusing the card can be found
            // beside it.
            var hint = FindCardMove(board, h => h.destination.type == Pile.Type.Tableau);
            Assert.NotNull(hint);
            Card card = hint.cards[0];
            Pile source = state.GetPileForCard(card);
            Pile destination = hint.destination;
            // The wrong pile is a non-empty tableau pile, neither source nor destination, that
            // cardRules refuses for this card. First throws if the position has none.
            Pile wrong = Enumerable.Range(0, state.tableauPileCount).Select(i => state.GetPile(Pile.Type.Tableau, i))
                .First(p => p != source && p != destination && p.Count > 0 && !board.boardController.cardRules.CanAddCards(new System.Collections.Generic.List<Card> { card }, source, p));

            Drag(CardObject(board, card), View(board).GetPileView(wrong).gameObject);
            // Dropped on a pile that refuses it, the card is back on its source pile.
            Assert.True(source.HasCard(card));

            Drag(CardObject(board, card), View(board).GetPileView(destination).gameObject);
            Assert.True(destination.HasCard(card));
        }

        [Fact]
        public void Undo_takes_back_the_last_draw()
        {
            var board = StartRound();
            var state = board.boardController.boardState;
            TapDrawPile(board);
            Assert.Equal(23, state.GetPile(Pile.Type.DeckDraw).Count);
            // The drawn card is kept so its view can be checked after the undo.
            Card drawn = state.GetPile(Pile.Type.DeckDiscard).GetLastCard();
            Player.UiInspector.Tap(Button("UndoButton"));
            Engine.Run(1f);
            // Undo brings the stock from 23 back to 24 and empties the discard.
            Assert.Equal(24, state.GetPile(Pile.Type.DeckDraw).Count);
            Assert.Equal(0, state.GetPile(Pile.Type.DeckDiscard).Count);
            // The card's view went back too.
            Assert.Same(View(board).GetPileView(state.GetPile(Pile.Type.DeckDraw)), CardObject(board, drawn).GetComponentInParent<PileView>());
        }

        [Fact]
        public void Hint_button_shows_a_move()
        {
            var board = StartRound();
            int hints = 0;
            // Counts hint animation starts on the board's own bus, so exactly one start is
            // expected from one tap.
            board.myBus.AddListener<BoardChannel.HintAnimationStart>(this, e => hints++);
            Player.UiInspector.Tap(Button("HintButton"));
            Engine.Run(1f);
            Assert.Equal(1, hints);
        }

        [Fact]
        public void Magic_turns_up_a_blocked_card_and_spends_one_magic()
        {
            var board = StartRound();
            var state = board.boardController.boardState;
            MagicManager magic = null;
            // magic is read on the next line, so the test relies on this listener being called at
            // once with the provider's instance.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<MagicManager>>(this, e => magic = e.instance);
            int before = magic.GetAvailableCurrency();
            // The round must start with magic to spend, or the tap proves nothing.
            Assert.True(before > 0);
            int faceDown = state.TableauCardCount(Card.Face.Down);
            Player.UiInspector.Tap(Button("MagicButton"));
            // Three seconds, longer than the one second used after taps, so the card's flight can
            // end.
            Engine.Run(3f);
            Assert.Equal(before - 1, magic.GetAvailableCurrency());
            // One magic spent, and one face-down tableau card fewer.
            Assert.Equal(faceDown - 1, state.TableauCardCount(Card.Face.Down));
            // The card's flight ended: the magic button is unlocked again.
            Assert.True(Button("MagicButton").GetComponent<UnityEngine.UI.Button>().IsInteractable());
        }

        private Jalbelio.BoardV2.SolitaireBoardModel OpponentBoard()
        {
            var game = GameKlondikeBase.Instance;
            // Maps the current match's players to their boards. The first board that is not the
            // user's is the AI opponent's, and First throws if there is none.
            return ((TournamentModel)tournamentManager.GetCurrentTournamentModel()).GetCurrentUserMatch().GetPlayerList().Select(game.GetPlayerBoard).First(b => b != game.GetUserBoard());
        }

        [Fact]
        public void The_AI_opponent_plays_its_own_board()
        {
            var board = StartRound();
            var opponent = OpponentBoard();
            var state = opponent.boardController.boardState;
            // Thirty seconds without user input, for the AI to act.
            Engine.Run(30f);
            // The AI has either drawn (fewer than 24 cards in the stock) or turned a card up. A
            // fresh deal has 21 face-down tableau cards, 0 + 1 + … + 6.
            Assert.True(state.GetPile(Pile.Type.DeckDraw).Count < 24 || state.TableauCardCount(Card.Face.Down) < 21);
            // The user's stock is untouched, so the AI played only its own board.
            Assert.Equal(24, board.boardController.boardState.GetPile(Pile.Type.DeckDraw).Count);
        }

        [Fact]
        public void Quitting_through_the_quit_screen_forfeits_the_round_and_publishes_its_result()
        {
            var board = StartRound();
            IEndGameResult result = null;
            // The round's result arrives through the tournament round end event.
            EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, e => result = e.gameResult);
            // Escape opens the quit screen, as the lookup that follows asserts.
            Input.PressKey(KeyCode.Escape);
            Engine.Run(1f);
            var quitScreen = UnityEngine.Object.FindObjectOfType<QuitScreenViewModel>();
            Assert.NotNull(quitScreen);
            Player.UiInspector.Tap(quitScreen.transform.Find("RibbonBackground/QuitButton").gameObject);
            // The result may take several frames to arrive, hence a limit of up to 10 seconds.
            Assert.True(Engine.RunUntil(() => result != null, 10f));
            Assert.Equal(ResultType.Forfeit, result.GetResult());
        }

        [Fact]
        public void An_unfinished_round_is_saved_and_resumed_after_a_restart()
        {
            // A fixed shuffle id, so the resumed round can be matched with a new tournament that
            // uses the same shuffle.
            var board = StartRound(shuffleId: 4242);
            // Three draws leave 21 cards in the stock and 3 on the discard, the figures checked
            // after the restart.
            for (int i = 0; i < 3; i++) TapDrawPile(board);
            // Sends the pause message to the game's objects, as the platform does when the app
            // goes to the background, before the second boot.
            Engine.Broadcast("OnApplicationPause", true);

            // After the restart the left tournament is over and the menu's play meets its
            // cooldown: a new tournament whose round has the same shuffle is opened directly.
            BootToMainMenu(freshData: false);
            // The first round's shuffle is forced again for the round opened after the boot.
            UnityEngine.Object.FindObjectOfType<ShuffleManager>().forceShuffleId = 4242;
            tournamentManager.StartNewTournament();
            // Opens the round screen directly instead of tapping play.
            EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.TournamentRoundScreen(Manager.ScreenType.Screen)));
            Assert.True(Engine.RunUntil(() => RoundStarted(), 30f));
            board = GameKlondikeBase.Instance.GetUserBoard();
            var state = board.boardController.boardState;
            // The saved position: 24 cards minus the 3 drawn before the pause.
            Assert.Equal(21, state.GetPile(Pile.Type.DeckDraw).Count);
            Assert.Equal(3, state.GetPile(Pile.Type.DeckDiscard).Count);
        }

        [Fact]
        public void A_card_sent_first_to_a_foundation_scores_the_first_sent_bonus()
        {
            var board = StartRound();
            var opponent = OpponentBoard();
            var hint = FindCardMove(board, h => h.destination.type == Pile.Type.Foundation);
            Assert.NotNull(hint);
            Card card = hint.cards[0];
            // Read before the tap, because whether the opponent already sent this card first
            // decides the bonus.
            bool opponentFirst = board.sharedManagers.bonusManager.HasOpponentScoredFirst(card, board);
            long before = board.managers.playerGameData.Score;
            Player.UiInspector.Tap(CardObject(board, card));
            Engine.Run(1f);
            // The score rises by 2 when the user sends the card first, and by 1 when the opponent
            // already had.
            Assert.Equal(before + (opponentFirst ? 1 : 2), board.managers.playerGameData.Score);
            // Unless the opponent was first, the opponent's board now reports this card as scored
            // first by the other side.
            Assert.True(opponentFirst || board.sharedManagers.bonusManager.HasOpponentScoredFirst(card, opponent));
        }

        private IEndGameResult roundEnd;

        private void ListenForRoundEnd()
        {
            EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, e => roundEnd = e.gameResult);
        }

        /// <summary>
        /// A late position: the stock is played out and every tableau card is face up, one suit a
        /// pile from king down to ace, but for the lowest card, face down in the stock.
        /// </summary>
        private static void LatePosition(Jalbelio.BoardV2.SolitaireBoardModel board)
        {
            var state = board.boardController.boardState;
            // Every pile that holds cards at round start: the tableau, the stock and the discard.
            // The foundations are not touched.
            var piles = Enumerable.Range(0, state.tableauPileCount).Select(i => state.GetPile(Pile.Type.Tableau, i))
                .Concat(new[] { state.GetPile(Pile.Type.DeckDraw), state.GetPile(Pile.Type.DeckDiscard) }).ToList();
            var cards = piles.SelectMany(p => p.cards).ToList();
            // Each pile is emptied through a copy of its list, since RemoveCards changes
            // pile.cards. The pile's position and height flags are then marked dirty.
            foreach (var pile in piles) { pile.RemoveCards(new System.Collections.Generic.List<Card>(pile.cards)); pile.localCardPositionsAreDirty = pile.heightIsDirty = true; }
            // OrderBy followed by First picks a single lowest-valued card, so only one card is
            // held back.
            var last = cards.OrderBy(c => c.AsPlayingCard.value).First();
            // Suits are numbered in the order their groups first appear, and suit i goes to
            // tableau pile i, so piles 0 to 3 get one suit each.
            foreach (var suit in cards.GroupBy(c => c.AsPlayingCard.suit).Select((g, i) => new { g, i }))
                foreach (Card card in suit.g.OrderByDescending(c => c.AsPlayingCard.value).Where(c => c != last))
                {
                    // The cards are added highest value first, so each pile runs downward, and the
                    // held-back card is missing from its suit.
                    card.face = Card.Face.Up;
                    state.GetPile(Pile.Type.Tableau, suit.i).AddCard(card);
                }
            // The held-back card becomes the stock's only card, face down. The position's one
            // face-down card is therefore in the stock, not the tableau.
            state.GetPile(Pile.Type.DeckDraw).AddCard(last);
            last.face = Card.Face.Down;
        }

        private static int CardsOnFoundations(Jalbelio.BoardV2.SolitaireBoardModel board)
        {
            // There are four foundations, and 52 means every card was sent.
            return Enumerable.Range(0, 4).Sum(i => board.boardController.boardState.GetPile(Pile.Type.Foundation, i).Count);
        }

        [Fact]
        public void With_no_card_face_down_the_round_wins_itself_with_every_card_sent()
        {
            var board = StartRound();
            ListenForRoundEnd();
            LatePosition(board);
            // The user's view is laid out again after the model was changed directly.
            View(board).DistributeCardsToPiles();
            // Drawing the held-back card leaves no face-down card. From there the round must
            // finish by itself within the 60-second wait.
            TapDrawPile(board);
            Assert.True(Engine.RunUntil(() => roundEnd != null, 60f));
            Assert.Equal(ResultType.Won4K, roundEnd.GetResult());
            Assert.Equal(52, CardsOnFoundations(board));
        }

        [Fact]
        public void A_round_that_ends_while_the_AI_plays_leaves_the_AI_not_stuck()
        {
            var board = StartRound();
            var opponent = OpponentBoard();
            ListenForRoundEnd();
            LatePosition(board);
            View(board).DistributeCardsToPiles();
            TapDrawPile(board);
            Assert.True(Engine.RunUntil(() => roundEnd != null, 60f));
            // Five more seconds for the AI to react to the round's end.
            Engine.Run(5f);
            Assert.False(opponent.managers.playerGameData.IsStuck);
        }

        [Fact]
        public void An_opponent_that_sends_every_card_ends_the_round_lost_by_4K()
        {
            StartRound();
            var opponent = OpponentBoard();
            ListenForRoundEnd();
            // No view call and no tap for the opponent's board: the AI plays out the position
            // itself, within up to 300 seconds.
            LatePosition(opponent);
            Assert.True(Engine.RunUntil(() => roundEnd != null, 300f));
            Assert.Equal(ResultType.Lost4K, roundEnd.GetResult());
            Assert.Equal(52, CardsOnFoundations(opponent));
        }

        /// <summary>
        /// The stock drawn through twice: the give-up button shows with the second reset, and the
        /// player taps it.
        /// </summary>
        private static void GiveUp(Jalbelio.BoardV2.SolitaireBoardModel board)
        {
            var draw = board.boardController.boardState.GetPile(Pile.Type.DeckDraw);
            // The tap is the loop's step. resets counts each time the stock is found empty before
            // a tap, so the tap that resets the stock runs for both resets before the condition
            // ends the loop. The button must be absent before every tap, including the one that
            // makes the second reset.
            for (int resets = 0; resets < 2; TapDrawPile(board))
            {
                Assert.Null(Find("Buttons/NewGameButton/Container"));
                if (draw.Count == 0) resets++;
            }
            Player.UiInspector.Tap(Find("Buttons/NewGameButton/Container"));
            // One frame for the tap to take effect.
            Engine.Step();
        }

        [Fact]
        public void Giving_up_behind_a_stuck_opponent_loses_the_round_at_once()
        {
            var board = StartRound();
            var opponent = OpponentBoard();
            // A score of 1 puts the opponent ahead of the user, who only draws in GiveUp.
            opponent.managers.playerGameData.Score = 1;
            // A stopped AI player declares itself stuck.
            opponent.managers.playerAutoController.Stop();
            ListenForRoundEnd();
            GiveUp(board);
            // Giving up marks the user stuck. With the opponent stuck too, the round must end as
            // Lost within 3 seconds.
            Assert.True(board.managers.playerGameData.IsStuck);
            Assert.True(Engine.RunUntil(() => roundEnd != null, 3f));
            Assert.Equal(ResultType.Lost, roundEnd.GetResult());
        }

        [Fact]
        public void A_stuck_opponent_starts_the_end_timer_and_a_level_round_is_a_draw_dealt_again()
        {
            StartRound();
            ListenForRoundEnd();
            OpponentBoard().managers.playerAutoController.Stop();
            // The timer shows once the opponent is stuck.
            Assert.True(Engine.RunUntil(() => Find("Timer/Container/Time") != null, 30f));
            // The opponent's time out: three minutes, with no early end.
            Engine.Run(170f);
            Assert.Null(roundEnd);
            // The rest of the three minutes, with slack, ends the round: 170 seconds passed, and
            // up to 20 more are allowed.
            Assert.True(Engine.RunUntil(() => roundEnd != null, 20f));
            Assert.Equal(ResultType.Draw, roundEnd.GetResult());
            var ended = GameKlondikeBase.Instance;
            // ended is the instance whose round was drawn, so only a round started on another
            // instance counts.
            Assert.True(Engine.RunUntil(() => RoundStarted(ended), 60f));
            AssertDealt(GameKlondikeBase.Instance.GetUserBoard());
        }
}
}
