/*
 * Builds the leaderboard lose screen on top of LeaderboardLoseModalBase. AfterAttach attaches the
 * ranks, reset timer and optional balance prefabs, looks up the slides and cost objects in the
 * prefab hierarchy, and listens for the tournament-without-cooldown manager. ShowModal then runs
 * as a coroutine that spreads its steps over frames: rank init, countdown start, timer
 * repositioning, the last-week slide or the second slide, and finally the close button. The second
 * slide is the free-tournament variant when the manager reports free tournaments and the prefab
 * has that slide; otherwise it is the plain cost slide.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio;
using AlraVex;
using static DRADAFEN.IAPChannel;
using DRADAFEN;

public class LeaderboardLoseModal : LeaderboardLoseModalBase
{
	Text cooldownText;

	protected GameObject slide1;
	protected GameObject slide2;
	protected GameObject resetTimerSlot;

	protected GameObject slide2TWNCD;

	public Text lastWeekText;
	protected TournamentWithoutCooldownManager tournamentWNCDManager;
	public bool hasBalanceSlot = false;

	protected override void AfterAttach()
	{
		EventBus.Instance.Publish(new SlotChannel.AttachPrefab("LeaderboardRanks3", "LeaderboardSlotsAndTimer", "leaderboard_ranks_lose", null, gameObject));
		EventBus.Instance.Publish(new SlotChannel.AttachPrefab("LeaderboardResetTimer", "Timer", "leaderboard_timer_lose", null, gameObject));
		if(hasBalanceSlot) {
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab("CurrencyBalance", "BalanceHolderPrefab", "slot_balance",
				(go) => {
					BalanceHolder balanceHolder = go.GetComponent<BalanceHolder>();

				if (balanceHolder != null)
				{
					balanceHolder.AddComponentsInHolders(gameObject, null, true, this);
				}
				else
				{
					throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
				}
			}, gameObject));
		}

		// Stores whatever manager instance the provider event delivers; ShowSlide2 checks it for
		// null.
		EventBus.Instance.AddListener<ProviderRequestAsync<TournamentWithoutCooldownManager>>(this, (ev) =>{
			tournamentWNCDManager = ev.instance;
		});

		// A missing ranks object is logged rather than thrown, which leaves leaderboardRanks
		// unset; ShowModal and RearrangeViewsIfNeeded check it for null.
		try {
			GameObject ranks = transform.Find("RanksSlot/LeaderboardSlotsAndTimer").gameObject;
			leaderboardRanks = ranks.GetComponent<LeaderboardRanksViewModel>();
		}
		catch(System.Exception ex) {
			Debug.LogException(ex);
		}

		GameObject timeToNext = gameObject.transform.Find("Reset/Slide2/TimeToNext").gameObject;
		cooldownText = timeToNext.transform.Find("CooldownText").GetComponent<Text>();

		slide1 = gameObject.transform.Find("Reset/Slide1").gameObject;
		slide2 = gameObject.transform.Find("Reset/Slide2").gameObject;

		costObjects.Add(slide2.transform.Find("CostText").gameObject);
		costObjects.Add(timeToNext);

		// The free-tournament slide is optional. When present, its balance and cost entries join
		// costObjects, its balance label shows the free-tournament count followed by X, and it
		// starts hidden. Any exception in this block is logged and the modal carries on.
		try {
			Transform slide2TWNCDTransfom = gameObject.transform.Find("Reset/Slide2TWNCD");
			if(slide2TWNCDTransfom != null) {
				slide2TWNCD = slide2TWNCDTransfom.gameObject;
				costObjects.Add(slide2TWNCD.transform.Find("balance_twncd").gameObject);
				costObjects.Add(slide2TWNCD.transform.Find("CostText").gameObject);
				slide2TWNCD.transform.Find("balance_twncd/Balance").gameObject.GetComponent<Text>().text = tournamentWNCDManager.GetAvailableFreeTournaments() + " X";
				slide2TWNCD.SetActive(false);
			}
		}
		catch(System.Exception e) {
			Debug.Log("Cannot find TWNCD objects in prefab.");
			Debug.LogException(e);
		}
		slide2.SetActive(false);

		resetTimerSlot = gameObject.transform.Find("Reset/TimerSlot").gameObject;

		lastWeekText = gameObject.transform.Find("Reset/Slide1/ResetPanel/Text").gameObject.GetComponent<Text>();
	}



	/// <summary>
	/// Each yield moves the next step to a later frame, with one extra frame before the countdown
	/// starts.
	/// </summary>
	protected override IEnumerator ShowModal()
	{
		yield return null;

		if(leaderboardRanks != null) {
			leaderboardRanks.Init();
		}

		if(countdown != null) {
			yield return null;
			countdown.StartCount();
		}

		RearrangeViewsIfNeeded();

		yield return null;

		ShowLastWeekSlide();

		yield return null;
		myModalView.ShowCloseButton();
	}

	/// <summary>
	/// When the ranks view shows its no-wins error, the timer slot moves vertically by
	/// timerSlotYOffsetForNoData.
	/// </summary>
	void RearrangeViewsIfNeeded()
	{
		if(leaderboardRanks != null && leaderboardRanks.IsErrorNoWinsActiveOnScreen()) {
			Vector3 timerSlotPos = resetTimerSlot.transform.localPosition;
			timerSlotPos.y += timerSlotYOffsetForNoData;
			resetTimerSlot.transform.localPosition = timerSlotPos;
		}
	}


	void ShowLastWeekSlide()
	{
		if(CanShowLastWeekSlide()) {
			lastWeekText.text = GetLastWeekText();
			slide1.SetActive(true);
		} else {
			ShowSlide2();
		}
	}

	/// <summary>
	/// Only plays the SLIDE1_OUT animations; the second slide appears when
	/// Slide1FinishedOutAnimation is called.
	/// </summary>
	public void AtNextButtonClick()
	{
		AnimationHelper.StartAllAnimationsInChildren(gameObject, "SLIDE1_OUT");
	}

	public void Slide1FinishedOutAnimation()
	{
		ShowSlide2();
	}

	void ShowSlide2()
	{
		// Falls back to the plain slide when the manager was not supplied, the prefab lacks the
		// free-tournament slide, or no free tournaments are available.
		if(tournamentWNCDManager != null && slide2TWNCD != null && tournamentWNCDManager.CheckAvailableFreeTournaments()) {
			slide2TWNCD.SetActive(true);
		} else {
			slide2.SetActive(true);
		}
	}

	/// <summary>
	/// Does nothing when the cooldown text was not found.
	/// </summary>
	protected override void TournamentCooldownTimerValueChanged(string newValue)
	{
		if(cooldownText != null) {
			cooldownText.text = newValue;
		}
	}
}
