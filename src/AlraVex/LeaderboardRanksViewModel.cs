/*
 * Drives a three-slot leaderboard rank panel. Once a LeaderboardBase provider answers, AutoUpdate
 * chooses between the ranks, no-wins and no-data panels. When the user is listed,
 * PrearrangeSlotsPosition fills each row slot with its rank data at its pre-animation position.
 * TriggerSlotDragAnimation then tweens every row whose order changed to its final slot with
 * DOTween, and raises AtSlotAnimationsFinished once the last tween completes. userRow is set while
 * prearranging and must exist before the swipe reparenting methods or the avatar position query
 * are used. Rank updates on the bus re-run AutoUpdate, and the current leaderboard type comes from
 * a lazily requested ILeaderboardTypes provider.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

namespace AlraVex
{
	[DisallowMultipleComponent]
	public class LeaderboardRanksViewModel : LanmeLia
	{
		protected Animator animator;

		protected GameObject elements;
		protected GameObject errorNoWins;
		protected GameObject errorNoData;
		protected GameObject highlightObject;
		protected GameObject winOnlyUIElements;
		protected GameObject swipeHint;
		protected GameObject parentForSwipeRows;
		protected bool hadSwipeAnimation;
		public LeaderboardBase ldb{ get; protected set; }
		private ILeaderboardTypes ldbTypesManager;

		/// <summary>
		/// Slot views keyed by their orderInModalAfterAnim; in Init a later slot with the same
		/// order replaces an earlier one.
		/// </summary>
		public Dictionary<int, LeaderboardRankRowViewModel> slotsByOrderAfterAnim = new Dictionary<int, LeaderboardRankRowViewModel>();
		/// <summary>
		/// Resting local position of each slot's container, captured once in Init under the same
		/// order key; rows start at the position of their before-order and tween to the position of
		/// their after-order.
		/// </summary>
		public Dictionary<int, Vector3> slotsOriginalLocalPositions = new Dictionary<int, Vector3>();
		/// <summary>
		/// Indexed by a row's orderInModalBeforeAnim in GetUserAvatarOriginalPosition, so with
		/// three entries only orders 0 to 2 resolve.
		/// </summary>
		[SerializeField]
		public List<Vector3> slotsAvatarsFinalPositions = new List<Vector3>()
		{
			new Vector3(-121.4f, 566f, 0f),
			new Vector3(-121.4f, 292.8f, 0f),
			new Vector3(-121.4f, 22.2f, 0f)
		};

		/// <summary>
		/// Shuffled pool of avatar indexes not taken by the user; GetUniqueDefaultAvatar refills it
		/// when it is empty and pops from the front.
		/// </summary>
		protected List<int> defaultAvatarIndexesNotUsed = new List<int>(3);

		protected int availableNrOfAvatars = 4;

		/// <summary>
		/// Sequences still running; the slot-finished event fires when the last one removes itself.
		/// </summary>
		protected List<Sequence> activeAnimations = new List<Sequence>();

		public UnityEvent AtSlotAnimationsFinished;

		public UnityEvent AtEnterAnimationFinished;

		public UnityEvent AtExitAnimationFinished;
		
		public virtual void Init()
		{
			// Child lookups by name; Find returns null for a missing child, so reading .gameObject
			// would then throw.
			elements = transform.Find("Elements").gameObject;
			errorNoWins = transform.Find("ErrorNoWins").gameObject;
			errorNoData = transform.Find("ErrorNoData").gameObject;
			highlightObject = elements.transform.Find("Highlight").gameObject;
			winOnlyUIElements = elements.transform.Find("Win").gameObject;

			var animationListeners = GetComponentsInChildren<LeaderboardAnimationsCallbacks>(true);
			// Only the first callbacks component found, inactive ones included, has its enter and
			// exit events relayed to this component's events.
			animationListeners[0].AtEnterAnimationFinished.AddListener(delegate
			{
				AtEnterAnimationFinished.Invoke();
			});
			animationListeners[0].AtExitAnimationFinished.AddListener(delegate
			{
				AtExitAnimationFinished.Invoke();
			});

			// Inactive slots are included, so every slot is keyed even before the panel is shown.
			foreach (LeaderboardRankRowViewModel slot in GetComponentsInChildren<LeaderboardRankRowViewModel>(true))
			{
				slotsByOrderAfterAnim[slot.orderInModalAfterAnim] = slot;
				slotsOriginalLocalPositions[slot.orderInModalAfterAnim] = slot.GetContainer().localPosition;
			}
			
			animator = elements.GetComponent<Animator>();

			// ldb is set only in AtLeaderboardManager; if that has not run by the time this
			// returns, ldb is still null and the no-data panel is shown.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this,
				AtLeaderboardManager);

			if (ldb == null)
			{
				Logger.Error("LDB noone responded to provider LeaderboardBase");
				ShowErrorNoData();
				return;
			}
		}

		protected ILeaderboardTypes GetLdbTypeManager()
		{
			// While no provider has answered, each call registers another listener and returns
			// null, so callers that dereference the result need the ILeaderboardTypes provider to
			// have answered first.
			if (ldbTypesManager == null)
			{
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(this,
					ev => { ldbTypesManager = ev.instance; });
			}

			return ldbTypesManager;
		}
		
		public virtual void AtLeaderboardManager(StickyChannel.ProviderRequestAsync<LeaderboardBase> ev)
		{
			// The panel refreshes with the new instance before subscribing, so rank updates are
			// handled only once ldb is set.
			ldb = ev.instance;
			AutoUpdate();
			EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, AtRankUpdate);
		}

		/// <summary>
		/// Each of the three Show methods leaves exactly one of the ranks, no-wins and no-data
		/// objects active.
		/// </summary>
		public virtual void ShowErrorNoData()
		{
			elements.SetActive(false);
			errorNoWins.SetActive(false);
			errorNoData.SetActive(true);
		}

		public bool IsErrorNoDataActiveOnScreen()
		{
			return errorNoData.activeInHierarchy;
		}

		public virtual void ShowErrorNoWins()
		{
			elements.SetActive(false);
			errorNoWins.SetActive(true);
			errorNoData.SetActive(false);
		}

		public bool IsErrorNoWinsActiveOnScreen()
		{
			return errorNoWins.activeInHierarchy;
		}

		public virtual void ShowElements()
		{
			elements.SetActive(true);
			errorNoWins.SetActive(false);
			errorNoData.SetActive(false);
		}

		public void ChangeParentForRowsToSwipe(Transform frontTransform)
		{
			// Needs userRow from PrearrangeSlotsPosition. Both the slot the user occupied before
			// the animation and the slot it ends in are lifted under frontTransform, and the
			// after-slot's old parent is remembered so SwipeAnimationFinished can put both back.
			LeaderboardRankRowViewModel userSlotBeforeAnim = slotsByOrderAfterAnim[userRow.orderInModalBeforeAnim];
			LeaderboardRankRowViewModel userSlotAfterAnim = slotsByOrderAfterAnim[userRow.orderInModalAfterAnim];
			parentForSwipeRows = userSlotAfterAnim.GetContainer().parent.gameObject;
			userSlotBeforeAnim.GetContainer().SetParent(frontTransform);
			userSlotAfterAnim.GetContainer().SetParent(frontTransform);
			hadSwipeAnimation = true;
		}

		protected void SwipeAnimationFinished()
		{
			// There is nothing to restore unless ChangeParentForRowsToSwipe ran; the flag stays
			// set afterwards, so later calls reparent again.
			if (!hadSwipeAnimation)
			{
				return;
			}
			LeaderboardRankRowViewModel userSlotBeforeAnim = slotsByOrderAfterAnim[userRow.orderInModalBeforeAnim];
			LeaderboardRankRowViewModel userSlotAfterAnim = slotsByOrderAfterAnim[userRow.orderInModalAfterAnim];
			userSlotBeforeAnim.GetContainer().SetParent(parentForSwipeRows.transform);
			userSlotAfterAnim.GetContainer().SetParent(parentForSwipeRows.transform);
		}

		public void SparkleMe()
		{
			AnimationHelper.StartAllAnimationsInChildren(highlightObject, "HIGHLIGHT_RANKS_UP");
		}

		public virtual void TriggerSlotDragAnimation()
		{
			// Swipe reparenting is undone before the drag tweens start.
			SwipeAnimationFinished();

			// With no leaderboard, or no ranks for the current type, listeners are told straight
			// away that the slot animations are done.
			if (ldb == null || !ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType()))
			{
				AtSlotAnimationsFinished.Invoke();
				return;
			}

			TriggerSlotDragAnimationForRows(ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType()).modalRanks3);
		}

		protected virtual void TriggerSlotDragAnimationForRows(List<LeaderboardRanksRow> ranksToAnimate)
		{
			// User row timeline in seconds: wait 0.5, bring the row to the front, then move for
			// 0.35 (0.28 + 0.07). Meanwhile it scales to 1.2 from 0.5 to 0.78 and back to 1 from
			// 0.78 to 0.85, so move and scale end together at 0.85. Then the row updates its data
			// and the highlight plays, followed by a 1-second hold ending at 1.85. Other moving
			// rows wait 0.5 and move for 0.3, ending at 0.8.
			const float delay = 0.5f;
			const float time = 0.28f;
			const float timeBackToStdSize = 0.07f;
			const float staleTime = time + timeBackToStdSize;
			const float timeNonUser = 0.3f;
			const float finalDelay = 1f;
			Vector3 targetScale = new Vector3(1.2f, 1.2f);

			bool hasAtLeaseOneRankUpAnimation = false;

			foreach (LeaderboardRanksRow rankRow in ranksToAnimate)
			{
				int slotVisibleInModalBeforeAnim = rankRow.orderInModalBeforeAnim;
				int slotVisibleInModalAfterAnim = rankRow.orderInModalAfterAnim;
				// PrearrangeSlotsPosition placed this view at its before-order position, so
				// tweening it to the after-order's resting position shows the rank change.
				LeaderboardRankRowViewModel rowView = slotsByOrderAfterAnim[rankRow.orderInModalAfterAnim];
				bool rowIsUser = rankRow.isUser;

				this.Log($"LDB vm", $"Animate row {slotVisibleInModalBeforeAnim} to {slotVisibleInModalAfterAnim}");
				// Rows that keep their order get no sequence and are not counted in
				// activeAnimations.
				if (slotVisibleInModalBeforeAnim != slotVisibleInModalAfterAnim)
				{
					hasAtLeaseOneRankUpAnimation = true;
					var seq = DOTween.Sequence();
					seq.AppendInterval(delay);
					if (rowIsUser)
					{
						Vector3 moveToLocalPos = slotsOriginalLocalPositions[rankRow.orderInModalAfterAnim];
						// The user row is drawn above its siblings, and the highlight jumps to the
						// destination before the move starts.
						seq.AppendCallback(delegate
						{
							rowView.GetContainer().SetAsLastSibling();
							if (highlightObject.gameObject != null)
							{
								highlightObject.transform.localPosition = moveToLocalPos;
							}
						});
						seq.Append(rowView.GetContainer().DOLocalMove(moveToLocalPos, staleTime));
						// Insert places the scale tweens at absolute times on the sequence
						// timeline, so they overlap the move appended after the delay.
						seq.Insert(delay, rowView.GetContainer().DOScale(targetScale, time));
						seq.Insert(delay+time, rowView.GetContainer().DOScale(Vector3.one, timeBackToStdSize));
						seq.AppendCallback(delegate
						{
							// Exceptions here are caught and logged rather than thrown out of the
							// tween callback.
							try {
								rowView.UpdateWithDataAfterAnim();
								//Star particles
								AnimationHelper.StartAllAnimationsInChildren(highlightObject, "HIGHLIGHT_RANKS_UP");
							} catch(System.Exception ex) {
								Debug.LogError(ex);
							}
						});
						seq.AppendInterval(finalDelay);
					} else {
						seq.Append(rowView.GetContainer().DOLocalMove(slotsOriginalLocalPositions[rankRow.orderInModalAfterAnim], timeNonUser));
					}
					// On completion the row updates its data and the sequence removes itself from
					// activeAnimations through SlotDragAnimationFinished; for the user row this is
					// the second UpdateWithDataAfterAnim call.
					seq.OnComplete(delegate
					{
						try { 
							SlotDragAnimationFinished(seq, rowView); 
						} catch(System.Exception ex) {
							Debug.LogError(ex);
						}
					});
					seq.Play();

					activeAnimations.Add(seq);
				}
			}

			// When no row moved, no OnComplete will fire, so the finished event is raised here.
			if (!hasAtLeaseOneRankUpAnimation)
			{
				AtSlotAnimationsFinished.Invoke();
			}
		}

		public void TriggerInAnimationIfARankUp()
		{
			if (ldb == null)
			{
				return;
			}
			
			// Without an enter animation to play, AtEnterAnimationFinished is raised directly, so
			// listeners get the event even when nothing plays.
			if (HasInAnimationForRankUp())
			{
				AnimationHelper.StartAllAnimationsInChildren(gameObject, "RANKS_IN");
			} else {
				AtEnterAnimationFinished.Invoke();
			}
		}

		public bool HasInAnimationForRankUp()
		{
			// Expects ldb to be set; true only when ranks exist for the current type and that rank
			// data reports the user listed with a rank-up animation.
			return ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType()) &&
					ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType()).UserIsInLeaderboardAndHasRankUpAnimation();
		}

		public bool HasLastWeekData()
		{
			if (ldb == null || !ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType()))
			{
				return false;
			}
			return ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType()).HasLastVersionData();
		}

		public int GetLastWeekRank()
		{
			// Has no guard: needs ldb set and ranks for the current type, as checked by
			// HasLastWeekData.
			return ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType()).GetLastVersionRank();
		}
		
		public long GetLastWeekTournamentsCount()
		{
			return ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType()).GetLastVersionPoints();
		}

		public bool HasRankUpAnimation()
		{
			// Expects ldb to be set. Any row among the three modal ranks whose before and after
			// order differ counts as a rank-up.
			if (!ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType()))
			{
				return false;
			}
			foreach (LeaderboardRanksRow ranksRow in ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType()).modalRanks3)
			{
				if (ranksRow.orderInModalBeforeAnim != ranksRow.orderInModalAfterAnim)
				{
					return true;
				}
			}
			return false;
		}

		protected LeaderboardRanksRow userRow;
		protected LeaderboardRankRowViewModel userRowView;
		public Vector3? GetUserAvatarOriginalPosition()
		{
			// userRow is set only when PrearrangeSlotsPosition meets the user row; for example, a
			// user before-order of 1 gives (-121.4, 292.8, 0).
			if (userRow == null)
			{
				return null;
			}
			return slotsAvatarsFinalPositions[userRow.orderInModalBeforeAnim];
		}

		public void DetachListeners()
		{
			// Removes every bus listener owned by this component, including those added by
			// GetLdbTypeManager and GetUniqueDefaultAvatar. It also drops ldb so the ldb-guarded
			// methods return early; slot lookups through slotsByOrderAfterAnim are no longer
			// possible afterwards.
			EventBus.Instance.RemoveAllListeners(this);
			ldb = null;
			slotsByOrderAfterAnim = null;
		}

		public virtual void SetUserAvatarVisibility(bool visible)
		{
			if (userRowView == null)
			{
				Debug.LogWarning("Cannot find userRowView SetUserAvatarVisibility");
				return;
			}
			
			// Toggles the child named winner under the user's row slot found during prearranging.
			userRowView.transform.Find("winner").gameObject.SetActive(visible);
		}

		public void Release()
		{
			// Without the includeInactive flag, only rows on active objects are released.
			foreach (LeaderboardRankRowViewModel row in GetComponentsInChildren<LeaderboardRankRowViewModel>())
			{
				row.Release();
			}
		}

		protected virtual void PrearrangeSlotsPosition()
		{
			// AutoUpdate calls this only after ranks exist and the user is listed.
			List<LeaderboardRanksRow> ranks = ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType()).modalRanks3;

			// All slots start hidden, so any slot with no matching row stays hidden.
			foreach (LeaderboardRankRowViewModel slot in slotsByOrderAfterAnim.Values)
			{
				slot.SetVisibility(false);
			}

			bool hasRankUpAnim = false;
			// The avatar pool is emptied so each arrangement builds a fresh shuffle.
			defaultAvatarIndexesNotUsed.Clear();
			foreach (LeaderboardRanksRow rankRow in ranks)
			{
				LeaderboardRankRowViewModel rowSlot = slotsByOrderAfterAnim[rankRow.orderInModalAfterAnim];
				RectTransform rowTransform = rowSlot.GetContainer().gameObject.GetComponent<RectTransform>();
				if (rankRow.isUser)
				{
					userRow = rankRow;
					userRowView = rowSlot;
					// When an enter rank-up animation will play, a row moved, and an old rank
					// exists, the user row first shows its old rank; the slot switches to
					// post-animation data through UpdateWithDataAfterAnim.
					if (HasInAnimationForRankUp() && HasRankUpAnimation() && userRow.HasOldRank())
					{
						userRow.visibleRankBeforeAnim = userRow.oldRank;
					}
				}

				if (!rankRow.isUser)
				{
					// Other players get distinct default avatars drawn from the pool, none equal
					// to the user's own.
					rankRow.GetDummyPlayer().defaultPictureAvatarIndex = GetUniqueDefaultAvatar();
				}
				rowSlot.AttachModel(rankRow);

				// The row sits at its before-order position while held in its after-order slot;
				// TriggerSlotDragAnimationForRows moves it.
				rowTransform.localPosition = slotsOriginalLocalPositions[rankRow.orderInModalBeforeAnim];
				rowSlot.SetVisibility(true);

				hasRankUpAnim |= (rankRow.orderInModalBeforeAnim != rankRow.orderInModalAfterAnim);

				Logger.Info("Leaderboard ranks " + rankRow.points + " points " + (rankRow.name == null ? "null" : rankRow.name));

				if (rowSlot.pointsNumber != null)
				{
					Logger.Info("Leaderboard ranks in view " + rowSlot.pointsNumber.text + " activeInHierarchy " + rowSlot.pointsNumber.gameObject.activeInHierarchy);
				}
			}

			hasRankUpAnim = true;
			// hasRankUpAnim is set to true just above, so the win-only elements are shown on every
			// arrangement.
			winOnlyUIElements.SetActive(hasRankUpAnim);
		}

		protected int GetUniqueDefaultAvatar(){
			// An empty pool registers a UserManager listener. That listener gives the user a
			// random index from 0 to availableNrOfAvatars - 1 if it has none, fills the pool with
			// every other index and shuffles it. With 4 avatars and a user index of 2, the pool
			// holds 0, 1 and 3 in random order.
			if (defaultAvatarIndexesNotUsed.Count == 0)
			{
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, ev=>{
					if(ev.instance.userPlayer.defaultPictureAvatarIndex < 0){
						ev.instance.userPlayer.defaultPictureAvatarIndex = Random.Range(0,availableNrOfAvatars);
					}
					for (int i = 0; i < availableNrOfAvatars; i++)
					{
						if(ev.instance.userPlayer.defaultPictureAvatarIndex != i){
							defaultAvatarIndexesNotUsed.Add(i);
						}
					}
					var randomShuffle = new Shuffler<int>(Random.Range(0, 1000000));
					randomShuffle.ShuffleList(defaultAvatarIndexesNotUsed);
				});
			}
			// Reading the front needs a filled pool, so the UserManager provider must have
			// answered during the registration above. Each call removes the index it returns, so
			// three calls in a row return different values.
			int retIndex = defaultAvatarIndexesNotUsed[0];
			defaultAvatarIndexesNotUsed.RemoveAt(0);
			return retIndex;
		}

		protected void SlotDragAnimationFinished(Sequence seq, LeaderboardRankRowViewModel rowView)
		{
			try {
				rowView.UpdateWithDataAfterAnim();

				activeAnimations.Remove(seq);
				// Only the last running sequence to finish raises AtSlotAnimationsFinished.
				if (activeAnimations.Count == 0)
				{
					AtSlotAnimationsFinished.Invoke();
				}
			} catch(System.Exception ex) {
				Debug.LogError(ex);
			}
		}

		protected void AtRankUpdate(LeaderboardChannel.RankUpdate ev)
		{
			AutoUpdate();
		}

		public virtual void AutoUpdate()
		{
			if (ldb == null)
			{
				return;
			}
			// There are three outcomes: ranks with the user listed are arranged and shown, ranks
			// without the user show the no-wins panel, and no ranks show the no-data panel.
			if (ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType()))
			{
				LeaderboardRanksServerData ranks = ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());
				if (ranks.UserIsInLeaderboard())
				{
					PrearrangeSlotsPosition();
					ShowElements();
				} else {
					ShowErrorNoWins();
				}
			} else {
				ShowErrorNoData();
			}
		}
	}
}
