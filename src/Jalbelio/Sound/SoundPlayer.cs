/*
 * Turns game and UI events into sound requests published on a sound manager's event bus. Once the
 * global EventBus delivers a SoundManager provider, Init stores its soundBus, optionally registers
 * every clip path, subscribes to UI, currency and tournament events, and then announces itself as
 * a provider. StartGame subscribes to the local board bus and to each player's board bus that
 * exists; StopGame removes those subscriptions and stops the looping attract sound. Handlers end
 * in Play, PlayThrottled or StopSound, which publish messages keyed by the SoundName's ToString
 * text.
 */
using System.Collections;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.BoardMessages;
using DRADAFEN;
using AlraVex;
using UnityEngine;

namespace Jalbelio.Sound
{
	public class SoundPlayer : LanmeLia
	{
		/// <summary>
		/// When true, clips are registered right before each play instead of all at once in
		/// LoadDefaultSounds.
		/// </summary>
		public bool loadOnDemand = true;
		/// <summary>
		/// Maps a sound to the clip path sent in RegisterSoundClip. Sounds with no entry here
		/// (MagicAttractAnimation, PurchaseSuccessful, Popup) are never registered by this class
		/// and are only played or stopped by name.
		/// </summary>
		private Dictionary<SoundName, string> soundPathDictionary = new Dictionary<SoundName, string>()
		{
			{ SoundName.ButtonPush, "button_push"},
			{ SoundName.CardDraw, "draw_card"  },
			{ SoundName.PlaceCard, "place_card"  },
			{ SoundName.ScorePoint, "score_point"  },
			{ SoundName.OpponenetScorePoint, "opponent_score_point"  },
			{ SoundName.Win, "win"  },
			{ SoundName.Lose, "lose"  },
			{ SoundName.Draw, "draw"  },
			{ SoundName.Hint, "hint"  },
			{ SoundName.Undo, "undo"  },
			{ SoundName.Magic, "magic"  },
			{ SoundName.EndRoundAnimationIn, "end_round_animation_in"  },
			{ SoundName.EndRoundAnimationOut, "end_round_animation_out"  },
			{ SoundName.MagicGoesInInventory, "magic_goes_in_inventory"  },
			{ SoundName.FlipDeck, "shuffle_cards" },
			{ SoundName.Countdown, "321 numbers" },
			{ SoundName.CountdownGo, "321_go" },
			{ SoundName.WinTournament, "win_tournament" },
			{ SoundName.WrongCardMove, "wrong_card_move" },
			{ SoundName.ClearCooldownWithMagic, "clear_cooldown_with_magic" },
			{ SoundName.Error, "error" },
			{ SoundName.FourKings, "4_kings" },	
			{ SoundName.LosePoint, "lose_point" },	
		};

		/// <summary>
		/// Set only inside Init's provider callback; Play, StopSound and RegisterSound all publish
		/// on it, so none of them can run before that callback.
		/// </summary>
		private IEventBus soundManagerBus = null;
		/// <summary>
		/// Holds the local board's bus for the current game, or null between games.
		/// </summary>
		private List<IEventBus> boardBus;
		/// <summary>
		/// Buses of every player whose board is non-null at game start; only score updates are
		/// heard on them.
		/// </summary>
		List<IEventBus> opponentsEventBus;

		public enum SoundName
		{
			ButtonPush,
			CardDraw,
			PlaceCard,
			ScorePoint,
			OpponenetScorePoint,
			Win,
			Lose,
			Draw,
			Hint,
			Undo,
			Magic,
			EndRoundAnimationIn,
			EndRoundAnimationOut,
			MagicAttractAnimation,
			FourKings,
			FlipDeck,
			Countdown,
			CountdownGo,
			WinTournament,
			PurchaseSuccessful,
			MagicGoesInInventory,
			WrongCardMove,
			ClearCooldownWithMagic,
			Error,
			Popup,
			LosePoint
		}

		#region Monobehaviour Methods
		private void Start()
		{
			base.Start();
			// Init is deferred by one frame through the coroutine; see the note in InitDelayed.
			StartCoroutine(InitDelayed());
		}

		private IEnumerator InitDelayed()
		{
			yield return null; //wait one frame in case we removed some listeners onDestroy and wanna add them again
			Init();
		}

		private void Init()
		{
			// soundManagerBus must be stored first, because both LoadDefaultSounds and any sound
			// triggered by the new listeners publish on it. This class is published as a provider
			// only after it is fully wired.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SoundManager>>(this, ev =>
			{
				soundManagerBus = ev.instance.soundBus;
				LoadDefaultSounds();
				AddListeners();
				EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<SoundPlayer>(this));
			});
		}
		#endregion

		private void LoadDefaultSounds()
		{
			// With on-demand loading, registration happens inside Play(SoundName) instead.
			if (loadOnDemand)
				return;
			
			foreach (KeyValuePair<SoundName, string> pair in soundPathDictionary)
			{
				RegisterSound(pair.Key, pair.Value);
			}
		}

		private void RegisterSound(SoundName soundName, string path)
		{
			// The key is the enum name, so it matches the key later used by PlayAudioClip and
			// StopAudioClip.
			soundManagerBus.Publish(new SoundChannel.RegisterSoundClip(soundName.ToString(), path));
		}

		#region EventListeners
		protected virtual void AddListeners()
		{
			eventBus.AddListener<SoundChannel.ButtonClickSoundEvent>(this, AtButtonClick);					
			eventBus.AddListener<ModalChannel.AtModalTouchClose>(this, AtModalTouchClose);						
			eventBus.AddListener<BoardChannel.AnimateBeingBehind>(this, AtBeingBehind);					
			eventBus.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);									
			eventBus.AddListener<GameChannel.TheGameHasFinished>(this, AtGameHasFinished);						
			eventBus.AddListener<TournamentChannel.GameResultsModalAnimationInStarted>(this, AtResultsModalAnimationInStarted);	
			eventBus.AddListener<TournamentChannel.GameResultsModalAnimationOutStarted>(this, AtResultModalAnimationOutStarted);	
			eventBus.AddListener<TournamentChannel.GameStartModalAnimationInStarted>(this, AtGameStartModalAnimationInStarted);	
			eventBus.AddListener<TournamentChannel.GameStartModalAnimationOutStarted>(this, AtGameStartModalAnimationOutStarted);	
			eventBus.AddListener<TournamentChannel.StartGameModalCountdownTick>(this, AtGameStartModalCountdownTick);			
			eventBus.AddListener<TournamentChannel.StartGameModalCountdownFinished>(this, AtGameStartModalCountdownFinished);	
			eventBus.AddListener<TournamentChannel.GameResultsModalScoreAnimationStarted>(this, AtResultsModalScoreAnimationStarted);
			eventBus.AddListener<TournamentChannel.TournamentTreeCupAnimationStarted>(this, AtTournamentTreeCupAnimationStarted);
			eventBus.AddListener<TournamentChannel.ShopHelpBubbleClicked>(this, AtShopPupUp);
			eventBus.AddListener<GameChannel.StartGame>(this, AtGameStart);										
			eventBus.AddListener<GameChannel.StopGame>(this, AtGameEnd);										
			eventBus.AddListener<VolumeEventChannel.SoundButtonPressed>(this, AtVolumeButtonEvent);				
			eventBus.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>>(this, AtMagicQuantityUpdate);	
			eventBus.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>>(this, AtTWCDQuantityUpdate);	
			eventBus.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.Diamonds>>(this, AtDiamondsQuantityUpdate);	
			eventBus.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.Reshuffle>>(this, AtReshuffleQuantityUpdate);	
			eventBus.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.PiggyBank>>(this, AtPiggyBankQuantityUpdate);	
			eventBus.AddListener<CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.PiggyBank>>(this, AtPiggyBankVisualQuantityUpdate);	
			eventBus.AddListener<CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Magic>>(this, AtMagicVisualQuantityUpdate);			
			eventBus.AddListener<FTUENavigationChannel.FTUEPageChangeStarted>(this, AtFTUEPageChangeStarted);	
			eventBus.AddListener<HorizontalScrollSnapChannel.PageChangeStarted>(this, AtAchievementPageChangeStarted);	
		}

		private void RemoveListeners()
		{
			// The inherited eventBus is cleared in every case, but the sound manager's bus only
			// once Init has set it.
			if (soundManagerBus != null)
				soundManagerBus.RemoveAllListeners(this);
			eventBus.RemoveAllListeners(this);
		}
		#endregion

		#region Game Over

		private void PlayGameResultAudioClip(ResultType resultType)
		{
			// Won and Won4K share the Win clip, Lost and Lost4K share Lose; any other result plays
			// nothing.
			switch (resultType)
			{
				case ResultType.Won:
				case ResultType.Won4K:
					Play(SoundName.Win);
					break;
				case ResultType.Lost:
				case ResultType.Lost4K:
					Play(SoundName.Lose);
					break;
				case ResultType.Draw:
					Play(SoundName.Draw);
					break;
			}
		}

		private void AtTournamentEnd(TournamentChannel.TournamentEnded e)
		{
			if (e.userWon)
				Play(SoundName.WinTournament);
		}

		private void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
		{
			// Only canceled and failed purchases play the Error clip; every other result is
			// silent.
			switch (e.result)
			{
				case PurchaseResult.success:
				case PurchaseResult.notValid: //don't play error sound, not an error at all
				case PurchaseResult.skippedFlow:
					break;
				
				case PurchaseResult.canceled:
				case PurchaseResult.failed:
					Play(SoundName.Error);
					break;
			}
		}
		#endregion

		#region Board Events
		private void AtGameStart(GameChannel.StartGame e)
		{
			isInGame = true;
			// Fresh lists replace the previous game's buses, so listeners are attached only to the
			// buses named in this StartGame event.
			boardBus = new List<IEventBus>(1);
			boardBus.Add(e.boardBus);
			opponentsEventBus = new List<IEventBus>();
			for (int i = 0; i < e.players.Count; i++)
				if (e.players[i].gameData.board != null)
					opponentsEventBus.Add(e.players[i].gameData.board.myBus);
			AddGameEventListeners();
		}

		private void AtGameEnd(GameChannel.StopGame e)
		{
			isInGame = false;
			RemoveGameEventListeners();
			// The attract sound is looped in AtBeingBehind, so it has to be stopped explicitly or
			// it would keep playing after the game.
			StopSound(SoundName.MagicAttractAnimation);
		}

		void AddGameEventListeners()
		{
			if (boardBus != null)
				foreach (IEventBus b in boardBus)
				{
					b.AddListener<BoardChannel.MoveCardsFromPileToPile>(this, AtMoveCardsFromPileToPile);			
					b.AddListener<BoardChannel.DeckReset>(this, AtDeckReset);					
					b.AddListener<BoardChannel.TouchCardFailed>(this, AtTouchCardFailed);				
					b.AddListener<BoardChannel.HintActionEvent>(this, AtHintAction);		
					b.AddListener<BoardChannel.WhichCardWillMoveWithMagic>(this, AtWhichCardWillMoveWithMagic);		
					b.AddListener<BoardChannel.ScoreUpdateEvent>(this, AtScoreUpdate);				
					b.AddListener<BoardMessagesChannel.ShowMessage>(this, AtShowBoardMessage);
				}
			if (opponentsEventBus != null && opponentsEventBus.Count > 0)
				for (int i = 0; i < opponentsEventBus.Count; i++)
					opponentsEventBus[i].AddListener<BoardChannel.ScoreUpdateEvent>(this, AtScoreUpdate);
		}
				
		void RemoveGameEventListeners()
		{
			if (boardBus != null)
				foreach (IEventBus b in boardBus)
				{
					// RemoveAllListeners(this) drops every handler this object added to the bus,
					// not only the ones added in AddGameEventListeners.
					b.RemoveAllListeners(this);
				}
			boardBus = null;
			// An empty opponents list is left in place; the next AtGameStart replaces it anyway.
			if (opponentsEventBus != null && opponentsEventBus.Count > 0)
			{
				for (int i = 0; i < opponentsEventBus.Count; i++)
					opponentsEventBus[i].RemoveAllListeners(this);
				opponentsEventBus = null;
			}
		}
		void AtMoveCardsFromPileToPile(BoardChannel.MoveCardsFromPileToPile e)
		{
			// Undo moves play only the Undo clip and skip all pile checks below.
			if (e.moveCardSource == BoardChannel.MoveCardSource.UNDO)
			{
				Play(SoundName.Undo);
				return;
			}
			if (!e.isRollback)
			{
				// The three checks below test a single toPile type, so at most one of them plays.
				// Example: Deck_Draw to Deck_Discard plays a throttled CardDraw, a move to a
				// Foundation plays PlaceCard unless it came from AUTO_END, which stays silent.
				if (e.fromPile.pileType == CardPileType.Deck_Draw && e.toPile.pileType == CardPileType.Deck_Discard)
					PlayThrottled(SoundName.CardDraw);
				if (e.toPile.pileType == CardPileType.Pile)
					Play(SoundName.PlaceCard);
				if (e.toPile.pileType == CardPileType.Foundation && e.moveCardSource != BoardChannel.MoveCardSource.AUTO_END)
					Play(SoundName.PlaceCard);
			}
			else
			{
				// A rolled-back move plays WrongCardMove unless it was a short swipe.
				if (!e.isShortSwipe)
					PlayThrottled(SoundName.WrongCardMove);
			}
		}

		void AtDeckReset(BoardChannel.DeckReset e)
		{
			Play(SoundName.FlipDeck);
		}
		
		void AtTouchCardFailed(BoardChannel.TouchCardFailed e)
		{
			PlayThrottled(SoundName.WrongCardMove);
		}

		/// <summary>
		/// Set by AtGameStart and AtGameEnd; read only by AtMagicQuantityUpdate.
		/// </summary>
		bool isInGame = false;

		void AtMagicQuantityUpdate(CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic> e)
		{
			// The two checks are independent. Example: quantity -1 outside a game plays
			// ClearCooldownWithMagic; quantity 3 with ShouldPlaySound true plays
			// MagicGoesInInventory whether or not a game is running.
			if (isInGame == false && e.quantity < 0)
				Play(SoundName.ClearCooldownWithMagic);
			if (e.quantity > 0 && e.ShouldPlaySound())
				Play(SoundName.MagicGoesInInventory);
		}

		void AtTWCDQuantityUpdate(CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown> e)
		{
			if (e.quantity > 0 && e.ShouldPlaySound())
				Play(SoundName.MagicGoesInInventory);
		}

		void AtDiamondsQuantityUpdate(CurrenciesChannel.UpdateCurrencyQuantity<Currency.Diamonds> e)
		{
			// Diamonds and Reshuffle gains go through the throttle, so rapid repeated updates give
			// one sound per 0.2-second window.
			if (e.quantity > 0 && e.ShouldPlaySound())
				PlayThrottled(SoundName.MagicGoesInInventory);
		}

		void AtReshuffleQuantityUpdate(CurrenciesChannel.UpdateCurrencyQuantity<Currency.Reshuffle> e)
		{
			if (e.quantity > 0 && e.ShouldPlaySound())
				PlayThrottled(SoundName.MagicGoesInInventory);
		}

		protected void AtPiggyBankQuantityUpdate(CurrenciesChannel.UpdateCurrencyQuantity<Currency.PiggyBank> e)
		{
			if (e.quantity > 0 && e.ShouldPlaySound())
				Play(SoundName.MagicGoesInInventory);
		}
		
		protected void AtPiggyBankVisualQuantityUpdate(CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.PiggyBank> e)
		{
			// Only a positive visual difference plays a sound; zero or negative changes are
			// silent.
			if(e.GetDifference() > 0)
				Play(SoundName.MagicGoesInInventory);
		}

		protected void AtMagicVisualQuantityUpdate(CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Magic> e)
		{
			if (e.GetDifference() > 0)
				Play(SoundName.MagicGoesInInventory);
		}

		void AtScoreUpdate(BoardChannel.ScoreUpdateEvent e)
		{
			// Handles score updates from both the local board bus and the opponent buses. For the
			// local player, isPositive picks ScorePoint or LosePoint; any other player's update
			// plays the opponent clip.
			if (e.player.isLocalPlayer)
			{
				if (e.isPositive())
					Play(SoundName.ScorePoint);
				else
					Play(SoundName.LosePoint);
			}
			else
			{
				Play(SoundName.OpponenetScorePoint);
			}
		}

		void AtHintAction(BoardChannel.HintActionEvent e)
		{
			Play(SoundName.Hint);
		}

		void AtMagicAction(BoardChannel.MagicActionEvent e)
		{
			Play(SoundName.Magic); 
		}

		void AtWhichCardWillMoveWithMagic(BoardChannel.WhichCardWillMoveWithMagic e)
		{
			Play(SoundName.Magic); 
		}

		void AtBeingBehind(BoardChannel.AnimateBeingBehind e)
		{
			// The same event both starts the looping sound and stops it, depending on
			// shouldAnimate.
			if (e.shouldAnimate)
				Play(SoundName.MagicAttractAnimation, loop: true);
			else
				StopSound(SoundName.MagicAttractAnimation);
		}
		#endregion

		#region UI Events
		void AtButtonClick(SoundChannel.ButtonClickSoundEvent e)
		{
			Play(SoundName.ButtonPush);
		}

		private void AtModalTouchClose(ModalChannel.AtModalTouchClose e)
		{
			Play(SoundName.ButtonPush);
		}

		private void AtResultsModalAnimationInStarted(TournamentChannel.GameResultsModalAnimationInStarted e)
		{
			// The 0.6-second delay goes to the sound manager in PlayAudioClip; no waiting happens
			// here.
			Play(SoundName.EndRoundAnimationIn, delay:0.6f);
		}

		private void AtResultModalAnimationOutStarted(TournamentChannel.GameResultsModalAnimationOutStarted e)
		{
			Play(SoundName.EndRoundAnimationOut);
		}

		private void AtGameStartModalAnimationInStarted(TournamentChannel.GameStartModalAnimationInStarted e)
		{
			Play(SoundName.EndRoundAnimationIn);
		}

		private void AtGameStartModalAnimationOutStarted(TournamentChannel.GameStartModalAnimationOutStarted e)
		{
			Play(SoundName.EndRoundAnimationOut);
		}

		void AtGameStartModalCountdownTick(TournamentChannel.StartGameModalCountdownTick e)
		{
			Play(SoundName.Countdown);
		}

		void AtGameStartModalCountdownFinished(TournamentChannel.StartGameModalCountdownFinished e)
		{
			Play(SoundName.CountdownGo);
		}

		void AtResultsModalScoreAnimationStarted(TournamentChannel.GameResultsModalScoreAnimationStarted e)
		{
			PlayGameResultAudioClip(e.resultType);
		}
		
		void AtResultsModalKingBonusAnimationStarted(TournamentChannel.GameResultsModalKingBonusAnimationStarted e)
		{
			Play(SoundName.FourKings);
		}

		void AtTournamentTreeCupAnimationStarted(TournamentChannel.TournamentTreeCupAnimationStarted e)
		{
			Play(SoundName.WinTournament);
		}

		void AtVolumeButtonEvent(VolumeEventChannel.SoundButtonPressed e)
		{
			// Any action other than soundOn turns effects off. The setting is published on the
			// global EventBus, not on the sound manager's bus.
			bool soundIsOn = e.soundActionType == VolumeEventChannel.SoundButtonAction.soundOn;
			EventBus.Instance.Publish(new SoundChannel.SetSoundEffectsSetting(soundIsOn));
		}

		void AtShopPupUp(TournamentChannel.ShopHelpBubbleClicked e)
		{
			// Both flags must be true; closing the bubble or opening it with playSound false stays
			// silent.
			if (e.open && e.playSound)
				Play(SoundName.ButtonPush);
		}

		private void AtGameHasFinished(GameChannel.TheGameHasFinished e)
		{
			// Only a Won4K result plays FourKings here; other results are handled by
			// PlayGameResultAudioClip.
			if (e.gameResult.GetResult() == ResultType.Won4K)
				Play(SoundName.FourKings);
		}

		private void AtFTUEPageChangeStarted(FTUENavigationChannel.FTUEPageChangeStarted e)
		{
			Play(SoundName.CardDraw);
		}

		private void AtAchievementPageChangeStarted(HorizontalScrollSnapChannel.PageChangeStarted e)
		{
			Play(SoundName.CardDraw);
		}

		void AtShowBoardMessage(BoardMessagesChannel.ShowMessage e)
		{
			// The message id is passed straight through to Play with no mapping of its own.
			Play(e.messageId);
		}

		#endregion

		public void Play(SoundName soundName, float volume = 1.0f, bool loop = false, float delay = 0f)
		{
			// With on-demand loading, a registration message is published on every call; this
			// class keeps no record of which clips are already registered.
			if (loadOnDemand && soundPathDictionary.ContainsKey(soundName))
				RegisterSound(soundName, soundPathDictionary[soundName]);
			Play(soundName.ToString(), volume, loop, delay);
		}

		protected void Play(string soundName, float volume = 1.0f, bool loop = false, float delay = 0f)
		{
			// The string is the lookup key, matching the name given in RegisterSoundClip.
			soundManagerBus.Publish(new SoundChannel.PlayAudioClip(soundName, volume, loop, delay));
		}

		void StopSound(SoundName soundName)
		{
			soundManagerBus.Publish(new SoundChannel.StopAudioClip(soundName.ToString()));
		}

		/// <summary>
		/// One flag shared by all throttled sounds, so a throttled CardDraw also blocks a throttled
		/// WrongCardMove for the same 0.2 seconds.
		/// </summary>
		bool playingThrottledSound = false;
		public void PlayThrottled(SoundName soundName, float volume = 1.0f, bool loop = false, float delay = 0f)
		{
			// Calls made while the flag is set are dropped, not queued. Example: two failed
			// touches 0.1 s apart play WrongCardMove once.
			if (playingThrottledSound)
				return;
			StartCoroutine(PlayThrottledRoutine(soundName, volume, loop, delay));
		}

		IEnumerator PlayThrottledRoutine(SoundName soundName, float volume = 1.0f, bool loop = false, float delay = 0f)
		{
			// The flag is set before Play and cleared only after the 0.2-second wait, which fixes
			// the length of the throttle window.
			playingThrottledSound = true;
			Play(soundName, volume, loop, delay);
			yield return new WaitForSeconds(0.2f);
			playingThrottledSound = false;
		}
	}
}
