/*
 * Concrete lose modal that plays a chain of slides. A quests slide appears only if the quests
 * changed, a last-week result slide only if allowed, then the start-tournament slide, each with
 * the balance holder. AfterAttach fills slots with the ranks, timer, quests and balance prefabs,
 * and hides or registers the cost UI depending on cooldown_enabled. Animation events call the
 * public methods that advance the chain. The overridden close click first closes any open bubble
 * or quest slide.
 */
using Jalbelio.Events;
using Jalbelio.QuestsV2;
using AlraVex;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardLoseModalWithQuests: LeaderboardLoseModalBase
{
	public GameObject questsSlide;
	public GameObject lastWeekResultSlide;
	public GameObject startTournamentSlide;
	public GameObject balanceHolder;
	public GameObject cooldownHolder;

	public Text lastWeekText;
	public Text cooldownText;

	public GameObject balanceBlocker;
	public GameObject costText;

	protected QuestManager questManager;
	protected QuestsV2ViewModel questViewModel;
	protected TournamentManagerMHModule tournamentModule;

	protected bool questPopupIsOpen = false;
	private bool infoBubbleIsOpened = false;

	/// <summary>
	/// Keeps every slide out of view at y = -2000 until its in-animation runs.
	/// </summary>
	void Awake()
	{
		MoveOffScreen(questsSlide);
		MoveOffScreen(lastWeekResultSlide);
		MoveOffScreen(startTournamentSlide);
		MoveOffScreen(balanceHolder);
	}

	private void MoveOffScreen(GameObject go)
	{
		var pos = go.transform.localPosition;
		pos.y = -2000;
		go.transform.localPosition = pos;
	}

	protected override void AfterAttach()
	{
		tournamentModule = GetMHModule<TournamentManagerMHModule>();

		EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<QuestManager>>(
			this,
			delegate(Jalbelio.Events.StickyChannel.ProviderRequestAsync<QuestManager> ev)
			{
				questManager = ev.instance;
			});

		EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
			"LeaderboardRanks3",
			"LeaderboardSlotsAndTimer",
			"leaderboard_ranks_lose",
			delegate(GameObject go)
			{
				// This ranks view is what ShowModal initialises and CanShowLastWeekSlide reads.
				leaderboardRanks = go.GetComponentInChildren<LeaderboardRanksViewModel>();
			},
				base.gameObject));

		EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
			"LeaderboardResetTimer",
			"Timer",
			"leaderboard_timer_lose",
			null,
			base.gameObject));

		EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
			"QuestsV2",
			"MainPrefab",
			"slot_quests_v2_prefab",
			delegate(GameObject go)
			{
				questViewModel = go.GetComponentInChildren<QuestsV2ViewModel>();
				questViewModel.Init(true, true);
				// The quests close button enters the same out-animation path as a modal close
				// click.
				questViewModel.onCloseButtonClicked += () => QuestSlideClosed();
			},
				base.gameObject));

		EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
			"CurrencyBalance",
			"BalanceHolderPrefab",
			"slot_balance",
			delegate(GameObject go)
			{
				Transform tr = go.transform.Find("ConversionText");
				if (tr != null)
				{
					tr.gameObject.SetActive(false);
				}

				var balanceHolder = go.GetComponent<BalanceHolder>();
				if (balanceHolder != null)
				{
					balanceHolder.AddComponentsInHolders(base.gameObject, null, true, this);
					balanceHolder.SetAdditionalOptions(false, 1);
				}
				else
				{
					// The balance prefab must carry a BalanceHolder; without one, attaching fails
					// loudly.
					throw new UnityEngine.UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
				}
			},
				base.gameObject));

		EventBus.Instance.AddListener<ShopChannel.BalanceInfoBubbleOpened>(this, EnableBlocker);

		// With cooldown enabled, the cost text and cooldown holder go into costObjects so the base
		// hides them when the countdown ends. Otherwise they are hidden now.
		if (tournamentModule != null && tournamentModule.cooldown_enabled.AsBool)
		{
			costObjects.Add(costText);
			costObjects.Add(cooldownHolder);
		}
		else
		{
			costText.SetActive(false);
			cooldownText.gameObject.SetActive(false);
			cooldownHolder.gameObject.SetActive(false);
		}

		// Closing stays blocked until ShowModal decides which slide comes first.
		canClose = false;
	}

	public override void AtModalClickClose(Jalbelio.Events.ModalChannel.AtModalTouchClose e)
	{
		//close balance (shop) popup/bubble
		if (infoBubbleIsOpened)
		{
			EventBus.Instance.Publish<ShopChannel.ShopBlockerPressed>(new ShopChannel.ShopBlockerPressed());
		}
		//close quest instead
		else if (canClose && questPopupIsOpen)
		{
			QuestSlideClosed();
		}
		else
		{
			//close ldb
			ResetGameResultForNoCooldown();
			base.AtModalClickClose(e);
		}
	}

	private void ResetGameResultForNoCooldown()
	{
		// With cooldown disabled, the stored game result is cleared before leaving.
		if (tournamentModule != null && !tournamentModule.cooldown_enabled.AsBool)
		{
			if (tournamentManager != null)
			{
				tournamentManager.SetGameResult(null);
			}
		}
	}

	private void RemoveQuestsPrefab()
	{
		StartCoroutine(RemoveQuestsPrefabCoroutine());
	}

	private IEnumerator RemoveQuestsPrefabCoroutine()
	{
		if (questViewModel != null)
		{
			// Release, then one frame, then destroy.
			questViewModel.Release();
			yield return null;

			Destroy(questViewModel.gameObject);
			questViewModel = null;
		}
	}

	protected override IEnumerator ShowModal()
	{
		// Waits one frame before initialising ranks.
		yield return true;

		if (leaderboardRanks != null)
		{
			leaderboardRanks.Init();
		}

		if (countdown != null)
		{
			// Another frame passes before the countdown starts ticking.
			yield return null;
			countdown.StartCount();
		}

		// questManager must already have been delivered by the provider request in AfterAttach.
		if (questManager.DidQuestsChanged())
		{
			// In quests mode the close button is hidden, and a close click routes to
			// QuestSlideClosed because questPopupIsOpen is set.
			myModalView.HideCloseButton();
			questPopupIsOpen = true;
			canClose = true;
			questsSlide.SetActive(true);
			balanceHolder.SetActive(true);
			AnimationHelper.StartAllAnimationsInChildren(questsSlide, "QUESTS_IN");
			AnimationHelper.StartAllAnimationsInChildren(balanceHolder, "BALANCE_IN");
			EventBus.Instance.Publish<QuestChannel.QuestModalOpened>(new QuestChannel.QuestModalOpened(this));
		}
		else
		{
			canClose = true;
			// With no quest change, the chain jumps straight to the step after the quests slide.
			QuestOutAnimationFinished();
		}
	}

	private void EnableBlocker(ShopChannel.BalanceInfoBubbleOpened e)
	{
		// The bubble state drives the first branch of AtModalClickClose.
		infoBubbleIsOpened = e.bubbleOpened;
		if (balanceBlocker != null)
		{
			balanceBlocker.SetActive(e.bubbleOpened);
		}
	}

	public void OnBlockerClick()
	{
		EventBus.Instance.Publish<ShopChannel.ShopBlockerPressed>(new ShopChannel.ShopBlockerPressed());
	}

	//called from animation
	public void QuestInAnimationFinished()
	{
		if (questViewModel != null)
		{
			questViewModel.InAnimationFinished();
		}
	}

	private void QuestSlideClosed()
	{
		// The QUESTS_OUT animation's event calls QuestOutAnimationFinished, which continues the
		// chain.
		AnimationHelper.StartAllAnimationsInChildren(questsSlide, "QUESTS_OUT");
		AnimationHelper.StartAllAnimationsInChildren(balanceHolder, "BALANCE_OUT");
		EventBus.Instance.Publish<QuestChannel.QuestModalClosed>(new QuestChannel.QuestModalClosed(this));
	}

	//called from animation
	public void QuestOutAnimationFinished()
	{
		// Drops the quests prefab, restores closing, then shows the last-week slide or goes
		// straight to the start-tournament slide.
		RemoveQuestsPrefab();
		myModalView.ShowCloseButton();
		canClose = true;
		questPopupIsOpen = false;

		if (CanShowLastWeekSlide())
		{
			lastWeekText.text = GetLastWeekText();
			lastWeekResultSlide.SetActive(true);
			AnimationHelper.StartAllAnimationsInChildren(lastWeekResultSlide, "LAST_WEEK_IN");
		}
		else
		{
			LastWeekSlideOutAnimationFinished();
		}
	}

	//called from animation
	public void LastWeekSlideInAnimationFinished()
	{
	}

	//called from animation
	public void LastWeekSlideClosed()
	{
		AnimationHelper.StartAllAnimationsInChildren(lastWeekResultSlide, "LAST_WEEK_OUT");
	}

	//called from animation
	public void LastWeekSlideOutAnimationFinished()
	{
		// Last step of the chain: the start-tournament slide appears together with the balance
		// holder.
		startTournamentSlide.SetActive(true);
		balanceHolder.SetActive(true);
		AnimationHelper.StartAllAnimationsInChildren(startTournamentSlide, "START_TOURNAMENT_IN");
		AnimationHelper.StartAllAnimationsInChildren(balanceHolder, "BALANCE_IN");
	}

	protected override void TournamentCooldownTimerValueChanged(string newValue)
	{
		// Receives each countdown step as clock text.
		cooldownText.text = newValue;
	}
}
