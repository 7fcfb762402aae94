/*
 * Drives a tournament bracket screen for a three-round tree. It spawns an empty avatar in every
 * bracket slot, fills the slots with player matches from the current tournament model (or from a
 * fixed bracket when dummy data is on in a debug build), and animates winners forward. Init is a
 * coroutine and must run first: it resolves the tournament, finds the child objects, scrolls the
 * tree, adds the ribbon, builds the slot map in PopulateMatchTree, runs the MyCustomInit hook and
 * then StartTheDo. StartTheDo picks a path by round. Round 1 loads avatars with random delays.
 * Rounds 2 and 3 fly clones of the previous winners into their new slots. A finished tournament
 * flies the champion to the cup and fades the tree out. Completion callbacks lead into
 * WaitAndClose, which waits a round-specific delay and notifies TreeModal. OnDestroy clears the
 * shared references, and pending clone callbacks check that to stop work after teardown.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Base;
using System.Collections;
using System.Collections.Generic;
using Jalbelio.TelvoZo;
using Jalbelio.Solitaire.Championships;
using Jalbelio.Solitaire;

namespace AlraVex
{
[DisallowMultipleComponent]
	public class TreeViewModel : Jalbelio.Base.LanmeLia
	{

		/// <summary>
		/// Only honoured in debug builds, because Init forces it off otherwise. When set, matches
		/// come from the fixed bracket in GetRoundMatches and the round comes from dummyRound
		/// instead of the tournament.
		/// </summary>
		public bool useDummyData = false;
		/// <summary>
		/// With dummy data, 4 is treated as a finished tournament by every finish check, and 1 to 3
		/// select the matching branch of StartTheDo. Any other value reaches the default case there
		/// and throws.
		/// </summary>
		public int dummyRound = 2;

		public AvatarView avatarPrefab;

		/// <summary>
		/// Selects the three-leg trajectory in GenerateAvatarCloneTrajectoryComplex instead of the
		/// single eased move.
		/// </summary>
		public bool complicatedAvatarAnimation = false;
		public bool addRibbon = true;
		/// <summary>
		/// Found in Init only after PopulateMatchTree has finished. StartTheDo shows it only when
		/// the tournament is finished.
		/// </summary>
		private GameObject winnerGO;
		/// <summary>
		/// Optional. When it is missing, FadeOutTreeAndClose moves the winner to the canvas centre
		/// instead.
		/// </summary>
		private Transform winnerFinalPositionContainer;

		/// <summary>
		/// Keys are read through GetAnimationTiming, so an absent key throws. Negative minimums are
		/// clamped by Mathf.Max(0, ...) at the call sites. Random.Range(-1, 5) gives 0 for about
		/// one value in six, so roughly a sixth of opponents appear at once. Random.Range(-2, 12)
		/// does the same for about one in seven.
		/// </summary>
		public Dictionary<string, float> animationTimings = new Dictionary<string, float>()
		{
			{"min_loading", -1},
			{"max_loading", 5},
			{"min_progress", -2},
			{"max_progress", 12},
			{"winner_duration", 2.5f},
			{"wait_before_round1", 1.0f},
			{"wait_before_round2", 1.5f},
			{"wait_before_round3", 1.5f},
			{"wait_before_round4", 0.5f},
			{"fade_out_tree", 2.0f},
			{"move_cup_center", 0.4f},
		};

		/// <summary>
		/// Because max_progress is 0, Random.Range(-2, 0) is never positive, so every opponent
		/// progress delay clamps to 0 in this set.
		/// </summary>
		public Dictionary<string, float> fasterAnimationTimings = new Dictionary<string, float>()
		{
			{"min_loading", -1},
			{"max_loading", 2},
			{"min_progress", -2},
			{"max_progress", 0},
			{"winner_duration", 1.0f},
			{"wait_before_round1", 0.5f},
			{"wait_before_round2", 0.5f},
			{"wait_before_round3", 0.5f},
			{"wait_before_round4", 0.25f},
			{"fade_out_tree", 1.4f},
			{"move_cup_center", 0.4f},
		};

		/// <summary>
		/// Uses the faster table only when the SinglePlayerHelperMHModule exists and its enabled
		/// flag is true. Otherwise the normal table is used.
		/// </summary>
		protected float GetAnimationTiming(string key)
		{
			SinglePlayerHelperMHModule m = GetMHModule<SinglePlayerHelperMHModule>();
			if (m == null || !m.enabled.AsBool)
				return animationTimings[key];
			return fasterAnimationTimings[key];
		}

		/// <summary>
		/// Maps round number 1..maxRounds to slot-bound entries in bracket order. Entry r of a
		/// round pairs with element r of GetRoundMatches for that round.
		/// </summary>
		protected Dictionary<int, List<PlayerMatchInTree>> playerMatchesTreeByRound;

		private GameObject animationsChild;
		/// <summary>
		/// With 3 rounds the bracket has 4, 2 and 1 matches. The champion slot is addressed
		/// separately through the fixed round4 names.
		/// </summary>
		protected int maxRounds = 3;

		//may be null
		protected TournamentModel tournament;
		/// <summary>
		/// Avatar spawned into the round4 slot, used as the destination of the final cup flight.
		/// </summary>
		private AvatarView winnerAvatar;
		private TreeBracketManager bracketManager;
		private TweenPositionAnimator treePositionAnimator;

		/// <summary>
		/// When true and the tournament is finished, Init hides the cup instead of adding a ribbon,
		/// and FadeOutTreeAndClose leaves the cup where it is.
		/// </summary>
		public bool isWithTransition = false;
		public bool shouldScroll = true;

		/// <summary>
		/// Must be run with StartCoroutine before anything reads tournament or
		/// playerMatchesTreeByRound, since every later step depends on what it sets up.
		/// </summary>
		public IEnumerator Init()
		{
			// Release builds always read from the real tournament, whatever the inspector says.
			if (!Debug.isDebugBuild)
			{
				useDummyData = false;
			}

		if(!useDummyData)
		{
			// The null check runs right after registration, so the listener must have set
			// tournament by the time AddListener returns; otherwise Init throws.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, delegate (StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev) {
				tournament = (TournamentModel) ev.instance.GetCurrentTournamentModel();
			});
			if (tournament == null)
				throw new UnityException("TVM cannot get current tournament");
		}

			bracketManager = gameObject.GetComponent<TreeBracketManager>();
			animationsChild = transform.Find("TourneyTree/Animations").gameObject;
			treePositionAnimator = gameObject.transform.Find("TourneyTree").gameObject.GetComponent<TweenPositionAnimator>();

			// Happens before the slots are populated, so the tree is already offset when the
			// avatars appear.
			if (shouldScroll)
				VerticalScrollAuto();

			// In a transition, a finished tournament gets a hidden cup and no ribbon, while an
			// unfinished one still gets the round ribbon.
			if (isWithTransition)
			{
				var needsTreeAnimation = useDummyData ? GetCurrentRound() == 4 : tournament.IsFinishedWithFinalePlayed();
				//if transition and! needstree then do not spawn any ribbon
				if (!needsTreeAnimation)
					GenerateRibbon();
				else
					HideCup();
			}
			else
			{
				GenerateRibbon();
			}


			// Spawns 14 slot avatars (8 + 4 + 2 player slots), yielding one frame after each.
			yield return StartCoroutine(PopulateMatchTree());

			// Looked up after population; StartTheDo needs winnerGO.
			winnerGO = gameObject.transform.Find("TourneyTree/Winner").gameObject;
			winnerFinalPositionContainer = transform.Find("WinnerFinalPosition");

			// One frame passes before the subclass hook runs, then StartTheDo chooses the
			// animation path.
			yield return null;

			//do custom child init
			yield return StartCoroutine(MyCustomInit());

			//do the actual init
			yield return StartCoroutine(StartTheDo());
	}

	/// <summary>
	/// Default hook only waits one frame. Overrides run after all slots exist and before
	/// StartTheDo.
	/// </summary>
	protected virtual IEnumerator MyCustomInit()
	{
		yield return null;
	}

	/// <summary>
	/// Builds the tracking label from the round whose tree is being reported. With round 2 in
	/// progress it yields "Tree 1"; for a finished tournament at round 4 it yields "Tree 4".
	/// </summary>
	protected string GetTreeRoundAction()
	{
		int roundForReportingAction = HasFinishedTournament() ? GetCurrentRound() : GetCurrentRound() - 1;
		string action = string.Format("Tree {0}", roundForReportingAction);
		return action;
	}

	/// <summary>
	/// Builds playerMatchesTreeByRound by locating each slot in the prefab, spawning an empty
	/// avatar there and linking every later-round entry to the two entries that feed it. A missing
	/// slot or handler throws.
	/// </summary>
	protected IEnumerator PopulateMatchTree()
	{
		string treeRound = GetTreeRoundAction();
		BreadcrumbsTimeTracker.Instance.Track(treeRound, "Open");
		playerMatchesTreeByRound = new Dictionary<int, List<PlayerMatchInTree>>();

		for (int round = 1; round <= maxRounds; round++)
		{
			// For maxRounds 3: round 1 gets 2^2 = 4 matches, round 2 gets 2, round 3 gets 1.
			var matchesInRound = Mathf.Max(1, (int) Mathf.Pow(2, (maxRounds - round)));
			playerMatchesTreeByRound[round] = new List<PlayerMatchInTree>();

			// Counts across matches, so slot names run round1_player0 to round1_player7 in round
			// 1.
			int playerIndexInRound = 0;

			for (int matchIndex = 0; matchIndex < matchesInRound; matchIndex++)
			{
				PlayerMatchInTree matchInTree = new PlayerMatchInTree();
				playerMatchesTreeByRound[round].Add(matchInTree);

				// Runs twice per match. An even index fills side 1 and an odd index fills side 2.
				for (int playerIndexInMatch = matchIndex * 2; playerIndexInMatch < matchIndex * 2 + 2; playerIndexInMatch++)
				{

					// For round 2, player 3 this reads
					// TourneyTree/Round2/round2_player3/round2_player3_tree_slot.
					string objectName = "TourneyTree/Round" + round + "/round" + round + "_player" + playerIndexInRound + "/round" + round + "_player" + playerIndexInRound + "_tree_slot";
					Transform avatarTR = transform.Find(objectName);
					if (avatarTR == null)
					{
						throw new UnityException("Tree prefab malformed, cannot find " + objectName);
					}
					
					TreeAvatarSlotHandler treeAvatarSlotHandler = avatarTR.gameObject.GetComponent<TreeAvatarSlotHandler>();
					if (treeAvatarSlotHandler == null)
					{
						throw new UnityException("Tree prefab malformed, cannot find component TreeAvatarSlotHandler  on " + avatarTR.gameObject);
					}

					if (playerIndexInMatch % 2 == 0)
					{
						matchInTree.treeAvatarSlotHandler1 = treeAvatarSlotHandler;
						// The avatar is attached by publishing the slot object's name, so slot
						// object names must be ones the slot system can resolve.
						matchInTree.avatarView1 = GenerateAvatarForPlayer(avatarTR.gameObject.name).GetComponent<AvatarView>();

						if (round > 1)
						{
							// Match m of round n is fed by matches 2m and 2m+1 of round n-1. For
							// example, round 2 match 1 links to round 1 matches 2 and 3.
							matchInTree.previousMatch1 = playerMatchesTreeByRound[round - 1][Mathf.FloorToInt(matchIndex * 2)];
						}
					}
					else
					{
						matchInTree.treeAvatarSlotHandler2 = treeAvatarSlotHandler;
						matchInTree.avatarView2 = GenerateAvatarForPlayer(avatarTR.gameObject.name).GetComponent<AvatarView>();
						if (round > 1)
						{
							matchInTree.previousMatch2 = playerMatchesTreeByRound[round - 1][Mathf.FloorToInt(matchIndex * 2) + 1];
						}
					}
					playerIndexInRound++;
					// One frame per slot spreads the pooled spawns across frames.
					yield return null;
				}
			}
		}

		// Champion avatar, spawned after the tree so it exists before the cup animation needs it.
		winnerAvatar = GenerateAvatarForPlayer("round4_player0_tree_slot").GetComponent<AvatarView>();
		BreadcrumbsTimeTracker.Instance.Track(treeRound, "Holders appear");
	}

	/// <summary>
	/// A finished tournament fills all three rounds without load delays and then flies the champion
	/// to the cup. Otherwise the current round decides what animates.
	/// </summary>
	protected virtual IEnumerator StartTheDo()
	{
		this.Log("TVM", "Do the do");

		var isAfterRound3 = useDummyData ? (GetCurrentRound() == 4) : tournament.IsFinishedWithFinalePlayed();
		if (isAfterRound3)
		{			
			winnerGO.SetActive(true);
			PopulateRoundAvatars(1, false);
			yield return null;
			PopulateRoundAvatars(2, false);
			yield return null;
			PopulateRoundAvatars(3, false);

			AnimateWinnerToCup();

			yield return null;
		}
		else
		{
			winnerGO.SetActive(false);
			switch (GetCurrentRound())
			{
				// Round 1 has no earlier winners, so avatars load with random delays and the load
				// callbacks start WaitAndClose.
				case 1:
					BreadcrumbsTimeTracker.Instance.Track(GetTreeRoundAction(), "Loading players");
					PopulateRoundAvatars(1, true);
					break;
				// Earlier rounds are filled instantly, then the previous round's winners fly into
				// the new round's slots.
				case 2:
					PopulateRoundAvatars(1, false);
					yield return null;
					AnimateWinnersBetweenRounds(2);
					break;
				case 3:
					PopulateRoundAvatars(1, false);
					yield return null;
					PopulateRoundAvatars(2, false);
					yield return null;
					AnimateWinnersBetweenRounds(3);
					break;
				// Reached for any round outside 1 to 3 while the tournament is not finished.
				default:
					throw new UnityException("TVM + Does not know what to do with round");
			}
		}
	}

	public int GetCurrentRound()
	{
		if (useDummyData)
			return dummyRound;
		return tournament.GetRoundNumber();
	}

	public bool HasFinishedTournament()
	{
		// Dummy data treats round 4 as finished; real data asks the tournament whether the final
		// has been played.
		var needsTreeAnimation = useDummyData ? GetCurrentRound() == 4 : tournament.IsFinishedWithFinalePlayed();
		return needsTreeAnimation;
	}

	public TournamentType GetTournamentType()
	{
		return tournament.GetTournamentType();
	}

		/// <summary>
		/// Shifts the tree so the previous round's column sits at the left edge. In round 3 it
		/// aligns to Round2; a finished tournament aligns to WinnerLeftPosition. Round 1 leaves the
		/// tree unmoved.
		/// </summary>
		private void VerticalScrollAuto()
		{
		if (GetCurrentRound() <= 1)
			return;

		RectTransform matchesHolder = transform.Find("TourneyTree/Round" + (GetCurrentRound() - 1)).gameObject.GetComponent<RectTransform>();

		var needsTreeAnimation = useDummyData ? (GetCurrentRound() == 4) : tournament.IsFinishedWithFinalePlayed();
		if (needsTreeAnimation)
		{
			matchesHolder = transform.Find("TourneyTree/WinnerLeftPosition").gameObject.GetComponent<RectTransform>();
		}
		// Negating the holder's left offset moves the tree left by that amount, with no tween.
		MoveTreeAt(new Vector3(- matchesHolder.offsetMin.x, 0), 0);
		}

		/// <summary>
		/// Writes offsetMin of the TourneyTree rect directly.
		/// </summary>
		private void MoveTreeAt(Vector3 newPosition, float duration = 0)
		{
			RectTransform rectTransform = transform.Find("TourneyTree").gameObject.GetComponent<RectTransform>();
			rectTransform.offsetMin = newPosition;
		}

		/// <summary>
		/// Tweens the tree horizontally so the holder's bottom-left corner lands where the tree's
		/// pivot was. If the corner is at x 5 and the tree at x 2, diffX is 3 and the target x is
		/// -1. The holder follows the current round except when round is maxRounds + 1.
		/// </summary>
		private void MoveTreeAtRound(int round, float duration = 0)
		{
		RectTransform matchesHolder = transform.Find("TourneyTree/Round" + (GetCurrentRound() - 1)).gameObject.GetComponent<RectTransform>();
		if (round == maxRounds + 1)
		{
			matchesHolder = transform.Find("TourneyTree/WinnerLeftPosition").gameObject.GetComponent<RectTransform>();
		}

		Vector3[] corners = new Vector3[4]; matchesHolder.GetWorldCorners(corners);
		Vector3 cornerLeftBottom = corners[0];
		float diffX = cornerLeftBottom.x - treePositionAnimator.transform.position.x;
		Vector3 targetPosition = treePositionAnimator.transform.position;
		targetPosition.x -= diffX;

		// The finish callback does nothing. Any running tween is force-stopped first so the new
		// linear one starts from the current position.
		BoardChannel.AtFinish onAnimationFinish = delegate (bool atsuccess) {
		};
		//stop animation first
		treePositionAnimator.ForceStopIfRunning(true);
		//animate now
		treePositionAnimator.AnimateAtPosition(new TweenPositionAnimatorStep(targetPosition, duration, DG.Tweening.Ease.Linear), onAnimationFinish);
	}

		/// <summary>
		/// Writes the round's match data into its tree entries and attaches each player to the
		/// matching avatar. A shared counter goes up per player and down in each load callback.
		/// During round-1 loading, WaitAndClose starts once the counter reaches 0 or less.
		/// </summary>
		private void PopulateRoundAvatars(int round, bool loadingForRound1 = true)
		{
		// Only the current round gets random delays. Earlier rounds are shown at once.
		bool isCurrentRound = round == GetCurrentRound();

			List<PlayerMatch> roundMatches = GetRoundMatches(round);

		// Captured by both callbacks below, so it counts loads still outstanding across the whole
		// round.
		int waitloadingForRound1Count = 0;
			BoardChannel.AtFinish avatarIdentityPlayerLoaded = delegate (bool atSuccess) {
				waitloadingForRound1Count--;
			if (waitloadingForRound1Count <= 0)
				{
					string treeRound = GetTreeRoundAction();
					// A round filled as the previous round logs "All players loaded" when its
					// count reaches zero.
					if (round == GetCurrentRound() - 1)
					{
						BreadcrumbsTimeTracker.Instance.Track(treeRound, "All players loaded");
					}

					if (loadingForRound1)
				{
					BreadcrumbsTimeTracker.Instance.Track(treeRound, "All players loaded");
					this.Log("TreeViewModel", "starting wait and close");
					StartCoroutine(WaitAndClose());
				}
			}
			};

			BoardChannel.AtFinish avatarIdentityLocalPlayerLoaded = delegate (bool atSuccess) {
				waitloadingForRound1Count--;
			if (loadingForRound1 && waitloadingForRound1Count <= 0)
				{
					this.Log("TreeViewModel", "starting wait and close");
					StartCoroutine(WaitAndClose());
				}
			};

			//populate match holders with match data from game
			for (int r = 0; r < roundMatches.Count; r++)
			{
				PlayerMatch matchInGame = roundMatches[r];
				PlayerMatchInTree matchInTree = playerMatchesTreeByRound[round][r];

				matchInTree.match = matchInGame;

				foreach (Player avatarPlayer in matchInGame.GetPlayerList())
				{
					waitloadingForRound1Count++;

					{
						bool isPlayer1 = (avatarPlayer == matchInGame.GetPlayer1());
						float toLoadTime = 0.0f;

						// The local player always appears at once. Other current-round players
						// wait between 0 and max_loading seconds after clamping.
						if (loadingForRound1 && !avatarPlayer.isLocalPlayer && isCurrentRound)
						{
							toLoadTime = Mathf.Max(0, Random.Range(GetAnimationTiming("min_loading"), GetAnimationTiming("max_loading"))); ;
						}

						// Marks the local player's opponent, whose load uses the local-match
						// callback during round-1 loading.
						bool callCallbackForSynch = matchInGame.IsLocalPlayerMatch() && !avatarPlayer.isLocalPlayer;
						var avatarIdentityPlayerLoadedFinalCallback = loadingForRound1 && callCallbackForSynch && isCurrentRound ? avatarIdentityLocalPlayerLoaded : avatarIdentityPlayerLoaded;

					NodeTransitionCommonElement nte = null;
					if (isPlayer1)
						{
							matchInTree.avatarView1.AttachModelWithDelay(matchInGame.GetPlayer1(), toLoadTime, avatarIdentityPlayerLoadedFinalCallback, loadingForRound1);

						if (loadingForRound1 && matchInGame.IsLocalPlayerMatch())
						{
							// Tags the local match's avatars with a transition id, "user_avatar"
							// for the local player and "opponent_avatar" for the opponent.
							nte = matchInTree.avatarView1.gameObject.AddComponent<NodeTransitionCommonElement>();
						}
					}
					else
					{
							matchInTree.avatarView2.AttachModelWithDelay(matchInGame.GetPlayer2(), toLoadTime, avatarIdentityPlayerLoadedFinalCallback, loadingForRound1);

						if (loadingForRound1 && matchInGame.IsLocalPlayerMatch())
						{
							nte = matchInTree.avatarView2.gameObject.AddComponent<NodeTransitionCommonElement>();
						}
					}

					if (nte != null)
						{
							nte.commonId = avatarPlayer.isLocalPlayer ? "user_avatar" : "opponent_avatar";
					}
					}
				}
			}
		}

		/// <summary>
		/// Generates an empty avatar
		/// </summary>
		/// <returns>The avatar that will be inside a avatar holder</returns>
		/// <param name="slotName">Slot name.</param>
		private GameObject GenerateAvatarForPlayer(string slotName)
		{
			BoardChannel.AtFinish emptyCallback = delegate (bool success) {
			};

			return GenerateAvatarForPlayer(null, slotName, 0f, emptyCallback);
		}

		/// <summary>
		/// No slot name and no delay. Used for clones that the caller parents and positions itself.
		/// </summary>
		private GameObject GenerateAvatarForPlayer(Player player, string slotName)
		{
			BoardChannel.AtFinish emptyCallback = delegate (bool success) {
			};

			return GenerateAvatarForPlayer(player, slotName, 0f, emptyCallback);
		}

		/// <summary>
		/// Spawns the Avatar prefab from the pool. A null player gives an unmasked empty avatar,
		/// and a delay of zero or less attaches the player at once without the callback. A null
		/// slot name leaves the avatar unattached.
		/// </summary>
		private GameObject GenerateAvatarForPlayer(Player player, string slotName, float loadingTime, BoardChannel.AtFinish finishLoadingCallback)
		{
		GameObject avatar = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("Avatar", "Avatar"));		

			if (player != null)
			{
					if (loadingTime <= 0.0f)
				{
						avatar.GetComponent<AvatarView>().AttachModel(player);
				}
				else
				{
						avatar.GetComponent<AvatarView>().AttachModelWithDelay(player, loadingTime, finishLoadingCallback);
				}
			}
			else
			{
				avatar.GetComponent<AvatarView>().SetMask(false);
			}

			if (slotName != null)
			{
				EventBus.Instance.Publish<SlotChannel.AttachGameObject>(new SlotChannel.AttachGameObject(avatar.GetComponent<Insertable>(), slotName));
			}
			return avatar;
		}

		/// <summary>
		/// Binds the new round's match data to its entries without touching avatars, so
		/// AnimateWinnersBetweenRounds can read winners and local-match flags.
		/// </summary>
		protected void FillNewMatches(int round)
		{
			List<PlayerMatch> roundMatches = GetRoundMatches(round);
			for (int r = 0; r < roundMatches.Count; r++)
			{
				PlayerMatch match = roundMatches[r];
				PlayerMatchInTree matchInTree = playerMatchesTreeByRound[round][r];
				matchInTree.match = match;
			}
		}

		/// <summary>
		/// Tweens the tree to the next column over winner_duration and waits that same time before
		/// WaitAndClose.
		/// </summary>
		protected IEnumerator MoveTreeNextRoundAndClose()
		{
			MoveTreeAtRound(GetCurrentRound() + 1, GetAnimationTiming("winner_duration"));
			yield return new WaitForSeconds(GetAnimationTiming("winner_duration"));
			this.Log("TreeViewModel", "starting wait and close");
			StartCoroutine(WaitAndClose());
		}

	/// <summary>
	/// For every match of the new round, picks the winning avatar from each feeding match,
	/// highlights it, shows loading on the destination slots and flies a clone into each. Only the
	/// local player's match counts arrivals, and its second arrival starts WaitAndClose.
	/// </summary>
	protected virtual void AnimateWinnersBetweenRounds(int newRound)
	{
		FillNewMatches(newRound);
		int myFutureMatchPlayersReady = 0;
		BoardChannel.AtFinish opponentFlipCallback = delegate (bool atSuccess) {
		};

		BoardChannel.AtFinish localFlipCallback = delegate (bool atSuccess) {
			myFutureMatchPlayersReady++;
			if (myFutureMatchPlayersReady >= 2)
			{
				string treeRound = GetTreeRoundAction();
				BreadcrumbsTimeTracker.Instance.Track(treeRound, "Opponent transition end");
				this.Log("TreeViewModel", "starting wait and close");
				StartCoroutine(WaitAndClose());
			}
		};

		foreach (PlayerMatchInTree match in playerMatchesTreeByRound[newRound])
		{
			//determine which is somone's new match
			AvatarView newAvatarView1;
			AvatarView animateAvatarView1 = match.avatarView1;
			if (match.previousMatch1 == null)
				throw new UnityException("TVM previousMatch1 was null");
			if (match.previousMatch1.match == null)
				throw new UnityException("TVM previousMatch1.match was null");
			if (match.previousMatch1.match.GetWinner() == null)
				throw new UnityException("TVM previousMatch1.match has no winner");
			if (match.previousMatch1.match.GetPlayer1() == null)
				throw new UnityException("TVM previousMatch1.match has no player1");
			// Winners are compared to player 1 by reference. A match won by player 2 sends
			// avatarView2 forward.
			if (match.previousMatch1.match.GetWinner() == match.previousMatch1.match.GetPlayer1())
			{
				newAvatarView1 = match.previousMatch1.avatarView1;
			}
			else
			{
				newAvatarView1 = match.previousMatch1.avatarView2;
			}

			//determine which is somone's new match
			AvatarView newAvatarView2;
			AvatarView animateAvatarView2 = match.avatarView2;

			{
				if (match.previousMatch2.match.GetWinner() == match.previousMatch2.match.GetPlayer1())
				{
					newAvatarView2 = match.previousMatch2.avatarView1;
				}
				else
				{
					newAvatarView2 = match.previousMatch2.avatarView2;
				}
			}

			newAvatarView1.SetHightlight(true);
			newAvatarView2.SetHightlight(true);


			// Matches without the local player get a no-op callback, so they never trigger
			// closing.
			var callback = match.match.IsLocalPlayerMatch() ? localFlipCallback : opponentFlipCallback;

			animateAvatarView1.SetLoadingVisible(true);
			animateAvatarView2.SetLoadingVisible(true);
			bool isLocalPlayerMatch = match.match.IsLocalPlayerMatch();
			StartCoroutine(WaitMatchAndAnimateWinner(newAvatarView1, animateAvatarView1, callback, isLocalPlayerMatch, newRound));
			StartCoroutine(WaitMatchAndAnimateWinner(newAvatarView2, animateAvatarView2, callback, isLocalPlayerMatch, newRound));

			// Destination avatars in the local match are tagged with ids that follow the model of
			// the arriving winner.
			if (isLocalPlayerMatch)
			{
				NodeTransitionCommonElement nte = animateAvatarView1.gameObject.AddComponent<NodeTransitionCommonElement>();
				nte.commonId = newAvatarView1.GetModel().isLocalPlayer ? "user_avatar" : "opponent_avatar";

				nte = animateAvatarView2.gameObject.AddComponent<NodeTransitionCommonElement>();
				nte.commonId = newAvatarView2.GetModel().isLocalPlayer ? "user_avatar" : "opponent_avatar";
				BreadcrumbsTimeTracker.Instance.Track(GetTreeRoundAction(), "User transition start");
			}
		}
	}

	/// <summary>
	/// Waits one frame. A non-local winner then waits a clamped random progress delay, 0 to 12
	/// seconds in the normal table, before its clone starts flying.
	/// </summary>
	protected virtual IEnumerator WaitMatchAndAnimateWinner(AvatarView avatarToAnimate, AvatarView avatarEnd, BoardChannel.AtFinish callback, bool isLocalPlayerMatch, int round = 0)
	{
		yield return null;
		if (!avatarToAnimate.GetModel().isLocalPlayer)
		{
			yield return StartCoroutine(Delay(Mathf.Max(0, Random.Range(GetAnimationTiming("min_progress"), GetAnimationTiming("max_progress")))));
			if (isLocalPlayerMatch)
			{ 
				BreadcrumbsTimeTracker.Instance.Track(GetTreeRoundAction(), "Opponent decided");
			}
		}

		GenerateAvatarCloneAndAnimate(avatarToAnimate, avatarEnd, GetAnimationTiming("winner_duration"), callback, round);
		yield return null;
	}

	/// <summary>
	/// Generates a clone of an AvatarView and animates him from start to end
	/// </summary>
	/// <param name="avatarToAnimate">Avatar to animate.</param>
	/// <param name="avatarEnd">Avatar end.</param>
	/// <param name="duration">Duration.</param>
	/// <param name="callback">Callback.</param>
	protected virtual void GenerateAvatarCloneAndAnimate(AvatarView avatarToAnimate, AvatarView avatarEnd, float duration, BoardChannel.AtFinish callback, int round)
	{
		//clone the avatar
		//put clone on avatar base position
		GameObject cloneGO = GenerateAvatarForPlayer(avatarToAnimate.GetModel(), null);
		// The clone is parented under Animations/slot and reset locally before the tween places it
		// in world space.
		cloneGO.transform.SetParent(animationsChild.transform.Find("slot"));
		cloneGO.name = avatarToAnimate.name + " Clone";
		GameObjectHelper.ResetLocalPositionScaleRotation(cloneGO);

		AvatarView finalCloneAv = cloneGO.GetComponent<AvatarView>();
		finalCloneAv.SetHightlight(true);

		List<TweenPositionAnimatorStep> steps = new List<TweenPositionAnimatorStep>();
		// The zero-duration first step snaps the clone to the source avatar's world position.
		steps.Add(new TweenPositionAnimatorStep(avatarToAnimate.transform.position, 0, DG.Tweening.Ease.Linear));

		if (complicatedAvatarAnimation)
			GenerateAvatarCloneTrajectoryComplex(avatarToAnimate, avatarEnd, duration, steps);
		else
			GenerateAvatarCloneTrajectoryDirect(avatarToAnimate, avatarEnd, duration, steps);

		// Once the clone arrives, the local player's flight publishes its destination with round -
		// 1 (3 for the cup flight, which passes round 4). The clone is released, then the
		// destination gets the model. After teardown the early return skips the callback; any
		// exception is logged and the callback still fires.
		BoardChannel.AtFinish onCloneAnimationFinish = delegate (bool success) {
			try
			{
				if (avatarToAnimate != null && avatarToAnimate.GetModel() != null && avatarToAnimate.GetModel().isLocalPlayer)
				{
					EventBus.Instance.Publish<TournamentTreeChannel.LocalPlayerAvatarAnimationFinished>(new TournamentTreeChannel.LocalPlayerAvatarAnimationFinished(avatarEnd.gameObject.transform.position, round - 1));
				}
				cloneGO.GetComponent<AvatarView>().ReleaseObject();

				//after object is done
				if (bracketManager == null || avatarToAnimate == null || avatarToAnimate.GetModel() == null)
				{
					Logger.Warn("Avatar animation finished after tree was destroyed!");
					return;
				}

				avatarEnd.AttachModel(avatarToAnimate.GetModel());
				avatarEnd.SetHightlight(true);
				avatarEnd.SetLoadingVisible(false);

				// Moves the bracket highlight from the source avatar to the destination avatar.
				bracketManager.Hightlight(avatarToAnimate, true);
				bracketManager.Hightlight(avatarEnd, false);
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
			}
			callback.Invoke(true);
		};

		TweenPositionAnimator avatarHolderAnimator = cloneGO.GetComponent<TweenPositionAnimator>();
		// Stops any tween still running on the pooled clone before starting the new steps.
		avatarHolderAnimator.ForceStopIfRunning(false);
		avatarHolderAnimator.AnimateAtPosition(steps, onCloneAnimationFinish);
	}

	/// <summary>
	/// A single OutCubic move over the whole duration.
	/// </summary>
	private void GenerateAvatarCloneTrajectoryDirect(AvatarView avatarToAnimate, AvatarView avatarEnd, float duration, List<TweenPositionAnimatorStep> steps)
	{
		steps.Add(new TweenPositionAnimatorStep(avatarEnd.transform.position, duration, DG.Tweening.Ease.OutCubic));
	}

	/// <summary>
	/// Builds a horizontal, vertical, pause, horizontal path, with leg times in proportion to leg
	/// lengths. Start (0,0), end (4,-3), duration 2.5: 2.0 s split over legs 2, 3, 2 gives 0.57,
	/// 0.86 and 0.57 s, plus a 0.5 s pause.
	/// </summary>
	private void GenerateAvatarCloneTrajectoryComplex(AvatarView avatarToAnimate, AvatarView avatarEnd, float duration, List<TweenPositionAnimatorStep> steps)
	{
		List<float> dists = new List<float>();
		List<float> distsRatio = new List<float>();
		List<float> subDur = new List<float>();
		float totalSize = 0;

		duration -= 0.5f;
		//from A -> B -> C -> D, size is A-B, B-C. C-D
		dists.Add((avatarEnd.transform.position.x - avatarToAnimate.transform.position.x) / 2);
		dists.Add(Mathf.Abs(avatarEnd.transform.position.y - avatarToAnimate.transform.position.y));
		dists.Add((avatarEnd.transform.position.x - avatarToAnimate.transform.position.x) / 2);

		foreach (float dist in dists)
		{
			totalSize += dist;
		}

		foreach (float dist in dists)
		{
			distsRatio.Add(dist / totalSize);
		}

		foreach (float ratio in distsRatio)
		{
			subDur.Add(duration * ratio);
		}

		steps.Add(new TweenPositionAnimatorStep(new Vector3(avatarToAnimate.transform.position.x + dists[0], avatarToAnimate.transform.position.y), subDur[0], DG.Tweening.Ease.Linear));
		steps.Add(new TweenPositionAnimatorStep(new Vector3(avatarToAnimate.transform.position.x + dists[0], avatarEnd.transform.position.y), subDur[1], DG.Tweening.Ease.Linear));

		//little pause right before moving to avatar
		steps.Add(new TweenPositionAnimatorStep(new Vector3(avatarToAnimate.transform.position.x + dists[0], avatarEnd.transform.position.y), 0.5f, DG.Tweening.Ease.Linear));

		steps.Add(new TweenPositionAnimatorStep(avatarEnd.transform.position, subDur[2], DG.Tweening.Ease.Linear));
	}

	/// <summary>
	/// Dummy mode builds a fixed 8-player bracket in which the local player wins all three rounds.
	/// New objects are created on each call, and rounds outside 1 to 3 return an empty list.
	/// </summary>
	private List<PlayerMatch> GetRoundMatches(int round)
	{
		if (useDummyData)
		{
			Player player0 = new Player("1");
			Player player1 = new Player("2");
			Player player2 = new Player("3");
			Player player3 = new Player("4");
			Player player4 = new Player("5");
			Player player5 = new Player("6");
			Player player6 = new Player("7");
			Player player9 = new Player();
			player9.isLocalPlayer = true;

			PlayerMatch match0 = new PlayerMatch(player0, player9);
			match0.SetWinner(player9);
			PlayerMatch match1 = new PlayerMatch(player1, player2);
			match1.SetWinner(player2);
			PlayerMatch match2 = new PlayerMatch(player3, player4);
			match2.SetWinner(player4);

			PlayerMatch match3 = new PlayerMatch(player5, player6);
			match3.SetWinner(player5);

			PlayerMatch match4 = new PlayerMatch(match0.GetWinner(), match1.GetWinner());
			match4.SetWinner(player9);
			PlayerMatch match5 = new PlayerMatch(match2.GetWinner(), match3.GetWinner());
			match5.SetWinner(match2.GetWinner());

			PlayerMatch match6 = new PlayerMatch(match4.GetWinner(), match5.GetWinner());
			match6.SetWinner(player9);

			switch (round)
			{
				case 1:
					return new List<PlayerMatch>() { match0, match1, match2, match3 };
				case 2:
					return new List<PlayerMatch>() { match4, match5 };
				case 3:
					return new List<PlayerMatch>() { match6 };
			}
			return new List<PlayerMatch>();
		}

		return tournament.GetPlayerMatches(round);
		}

	/// <summary>
	/// Waits the current round's delay; a finished tournament uses the round-4 key, 0.5 s in the
	/// normal table. Then notifies TreeModal when the component is present.
	/// </summary>
	protected virtual IEnumerator WaitAndClose()
	{
		float toWait = GetAnimationTiming("wait_before_round" + GetCurrentRound());
		if (HasFinishedTournament())
		{
			toWait = GetAnimationTiming("wait_before_round4");
		}

		yield return StartCoroutine(Delay(toWait));

		TreeModal modal = gameObject.GetComponent<TreeModal>();
		if (modal != null)
			modal.TreeFinished();

		BreadcrumbsTimeTracker.Instance.Track(GetTreeRoundAction(), "Close");
	}

		#region RIBBON
		/// <summary>
		/// Instantiated rather than pooled and parented to this object. It shows the round start
		/// text, or the win text when the tournament is finished.
		/// </summary>
		private void GenerateRibbon()
		{
			if (!addRibbon)
				return;

			GameObject ribbon = UnityEngine.Object.Instantiate(ResourceLoader.LoadPrefab("TopRibbon", "Ribbon"));
			ribbon.transform.SetParent(transform);
			GameObjectHelper.ResetLocalPositionScaleRotation(ribbon);

			string messageToPrintRibbon = Language.Get("GAME_START_ROUND", new Dictionary<string, string>() { { "round_number", GetCurrentRound().ToString() } });
			var needsTreeAnimation = useDummyData ? (GetCurrentRound() == 4) : tournament.IsFinishedWithFinalePlayed();
			if (needsTreeAnimation)
			{
				messageToPrintRibbon = Language.Get("GAME_YOU_WIN");
			}

			ribbon.GetComponent<RibbonViewModel>().Init(messageToPrintRibbon, RibbonViewModel.Backgrounds.TournamentRed);
		}
		#endregion

		/// <summary>
		/// Used when a transition will show the cup flight.
		/// </summary>
		private void HideCup()
		{
			GameObject cup = transform.Find("TourneyTree/Winner/round4_player0/Cup").gameObject;
			cup.SetActive(false);
		}

	/// <summary>
	/// Announces the cup animation, picks the final's winning avatar and flies a clone into the
	/// champion slot. On arrival the champion is tagged, any score transition starts and the tree
	/// fades out.
	/// </summary>
	private void AnimateWinnerToCup()
	{
			EventBus.Instance.Publish<TournamentChannel.TournamentTreeCupAnimationStarted>(new TournamentChannel.TournamentTreeCupAnimationStarted());

			//determine which is somone's new match
			PlayerMatchInTree lastMatch = playerMatchesTreeByRound[maxRounds][0];
			AvatarView animateAvatarView;
			if (lastMatch.match.GetWinner() == lastMatch.match.GetPlayer1())
			{
				animateAvatarView = lastMatch.avatarView1.GetComponent<AvatarView>();
			}
			else
			{
				animateAvatarView = lastMatch.avatarView2.GetComponent<AvatarView>();
			}

			BoardChannel.AtFinish callback = delegate (bool atSuccess) {
			NodeTransitionCommonElement nte = winnerAvatar.gameObject.AddComponent<NodeTransitionCommonElement>();
				nte.commonId = "user_avatar";

			GameTopHolderManager gth = GetComponent<GameTopHolderManager>();
			if (gth != null)
					gth.StartScoreTransitionAnimation();

			StartCoroutine(FadeOutTreeAndClose());
			};

			BreadcrumbsTimeTracker.Instance.Track(GetTreeRoundAction(), "User transition start");
			// Passing false skips the "Opponent decided" tracking, and maxRounds + 1 makes the
			// arrival event carry round 3.
			StartCoroutine(WaitMatchAndAnimateWinner(animateAvatarView, winnerAvatar, callback, false, maxRounds + 1));
		}

		/// <summary>
		/// Fades the three round columns and the final bracket line to alpha 0. Halfway through,
		/// the champion slot moves to its final spot and WaitAndClose starts when it lands. With
		/// fade_out_tree 2.0 the move begins after 1.0 s and lasts 0.4 s.
		/// </summary>
		protected IEnumerator FadeOutTreeAndClose()
		{
			string treeRound = GetTreeRoundAction();
			BreadcrumbsTimeTracker.Instance.Track(treeRound, "Fade out start");
			//play animation to fade away

			AnimationHelper.FadeCanvasObjectAndChilds(transform.Find("TourneyTree/Round1").gameObject, 0.0f, GetAnimationTiming("fade_out_tree"));
			AnimationHelper.FadeCanvasObjectAndChilds(transform.Find("TourneyTree/Round2").gameObject, 0.0f, GetAnimationTiming("fade_out_tree"));
			AnimationHelper.FadeCanvasObjectAndChilds(transform.Find("TourneyTree/Round3").gameObject, 0.0f, GetAnimationTiming("fade_out_tree"));
			AnimationHelper.FadeCanvasObjectAndChilds(transform.Find("TourneyTree/Winner/round4_player0/round4_player0_bracket_in").gameObject, 0.0f, GetAnimationTiming("fade_out_tree"));

			yield return new WaitForSeconds(GetAnimationTiming("fade_out_tree") / 2);


			GameObject avatarSlotGO = transform.Find("TourneyTree/Winner/round4_player0/round4_player0_tree_slot").gameObject;

			BoardChannel.AtFinish atFinishMovingToCenter = delegate (bool success) {
				this.Log("TreeViewModel", "starting wait and close");
				StartCoroutine(WaitAndClose());
			};

			Vector3 avatarDestination;
			if (winnerFinalPositionContainer != null)
			{
				avatarDestination = winnerFinalPositionContainer.position;
			}
			else
			{
				avatarDestination = AnimationHelper.GetCanvasPositionOfCenterScreen(GetMyCanvas());
			}

			TweenPositionAnimator avatarSlotAnimator = avatarSlotGO.GetComponent<TweenPositionAnimator>();
			TweenPositionAnimatorStep avatarSlotLanding = new TweenPositionAnimatorStep(avatarDestination, GetAnimationTiming("move_cup_center"));
			avatarSlotAnimator.AnimateAtPosition(avatarSlotLanding, atFinishMovingToCenter);

			if (!isWithTransition){ //only moving te cup from the left side, if this is not a transition, we can seen accurately
				BoardChannel.AtFinish emptyCallback = delegate (bool success) {
				};
				GameObject cupSlotGO = transform.Find("TourneyTree/Winner/round4_player0/Cup").gameObject;

				// A quarter of the top-left screen point in world space, with x zeroed, so only a
				// vertical offset is added to the canvas centre.
				Vector3 cupAdjustmentToBottomLeftVerticalCenterOfAvatar = Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height, 0)) * 0.25f;
				cupAdjustmentToBottomLeftVerticalCenterOfAvatar.x = 0;
				Vector3 cupDestination = AnimationHelper.GetCanvasPositionOfCenterScreen(GetMyCanvas()) + cupAdjustmentToBottomLeftVerticalCenterOfAvatar;

				TweenPositionAnimator cupAnimator = cupSlotGO.GetComponent<TweenPositionAnimator>();
				TweenPositionAnimatorStep cupLanding = new TweenPositionAnimatorStep(cupDestination, GetAnimationTiming("move_cup_center"));

				cupAnimator.AnimateAtPosition(cupLanding, emptyCallback);
			}
		}

		/// <summary>
		/// Checks for a finished tournament while tournament is still set, and releases slot
		/// avatars to the pool only in that case. Nulling bracketManager lets late clone callbacks
		/// see the teardown and return early.
		/// </summary>
		void OnDestroy()
		{
		bool hasFinished = HasFinishedTournament();
		if (playerMatchesTreeByRound != null)
		{
			for (int i = 1; i <= maxRounds; i++)
			{
				if (playerMatchesTreeByRound != null && playerMatchesTreeByRound.ContainsKey(i))
				{
					foreach (var match in playerMatchesTreeByRound[i])
					{
						if (hasFinished)
						{
							match.avatarView1.ReleaseObject();
							match.avatarView2.ReleaseObject();
						}
						match.avatarView1 = null;
						match.avatarView2 = null;

						match.match = null;
						match.previousMatch1 = null;
						match.previousMatch2 = null;

						match.treeAvatarSlotHandler1 = null;
						match.treeAvatarSlotHandler2 = null;
					}
				}
			}
		}

		playerMatchesTreeByRound = null;
		animationsChild = null;
		tournament = null;
		winnerAvatar = null;
		bracketManager = null;
		treePositionAnimator = null;
		}
	}
}
