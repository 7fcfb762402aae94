/*
 * Base behaviour for the leaderboard-lose modal, driven by modal lifecycle events. On attach it
 * subscribes to providers and to shop and cooldown events, publishes CooldownStarted, and builds a
 * countdown over the remaining cooldown seconds. It then calls the AfterAttach hook. Subclasses
 * fill in the ShowModal, timer-tick and timer-finished hooks. Close clicks are accepted only while
 * canClose is set, and either route through a cross-promo interstitial or reset the navigation
 * stack. Detach stops the countdown and removes every bus listener this object added.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Timers;
using AlraVex;
using UnityEngine;

public class LeaderboardLoseModalBase : LanmeLia, IModalEventListener
{
	protected TournamentManager tournamentManager;
	protected ModalViewModel myModalView;
	/// <summary>
	/// Set while the shop or an interstitial is showing; a close click in that state only clears
	/// the flag and does not navigate.
	/// </summary>
	protected bool anotherModalIsOn = false;
	protected SmarterCountdown countdown;
	protected LeaderboardRanksViewModel leaderboardRanks;
	/// <summary>
	/// Set true only by AtModalInAnimationFinished, or by subclasses; hide, exit and each accepted
	/// close click clear it.
	/// </summary>
	protected bool canClose = false;
	/// <summary>
	/// When true, CanShowLastWeekSlide returns true and GetLastWeekText uses fixed sample numbers.
	/// Attach resets it to false.
	/// </summary>
	protected bool forceShowLastWeekSlide = false;

	public int timerSlotYOffsetForNoData = 170;

	/// <summary>
	/// Objects that are hidden when the countdown reaches Finished; subclasses add to it.
	/// </summary>
	protected System.Collections.Generic.List<GameObject> costObjects =
		new System.Collections.Generic.List<GameObject>(5);

	public void AtModalAttach(Jalbelio.Events.ModalChannel.AtModalAttach e)
	{
		forceShowLastWeekSlide = false;
		myModalView = e.modalViewModel;

		// tournamentManager is dereferenced further down in this method, so this sticky request
		// must deliver its instance during AddListener.
		EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(
			this,
			delegate(Jalbelio.Events.StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev) {
				tournamentManager = ev.instance as TournamentManager;
			});

		EventBus.Instance.Publish<TournamentChannel.CooldownStarted>(new TournamentChannel.CooldownStarted());

		EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this,
			delegate(ShopChannel.ShopModalOpened ev) {
				anotherModalIsOn = true;
			});
		EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this,
			delegate(ShopChannel.ShopModalFinished ev) {
				anotherModalIsOn = false;
			});

		// CooldownFinished comes from the start buttons after a skip; it cancels the
		// CooldownCleared notification and finishes the modal.
		EventBus.Instance.AddListener<TournamentChannel.CooldownFinished>(this,
			delegate(TournamentChannel.CooldownFinished ev) {
				canClose = false;
				EventBus.Instance.Publish<Jalbelio.Notifications.NotificationsChannel.CancelNotification>(new Jalbelio.Notifications.NotificationsChannel.CancelNotification(Jalbelio.Notifications.NotificationType.CooldownCleared));
				myModalView.Finish();
			});

		// The lambda writes this local. The check below only sees a value delivered synchronously;
		// otherwise the count stays 0 and the cooldown is reset.
		int tournamentsPlayed = 0;
		EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<StatsManager>>(
			this,
			delegate(Jalbelio.Events.StickyChannel.ProviderRequestAsync<StatsManager> ev) {
				tournamentsPlayed = ev.instance.GetTournamentsPlayed();
			});

		// Players with 0 or 1 tournaments played get their cooldown cleared before the countdown
		// is built.
		if (tournamentsPlayed <= 1)
		{
			Logger.Info("We reset the cooldown, because #222 no CD first tournament");
			tournamentManager.ResetCooldown();
		}

		countdown = new SmarterCountdown("LeaderboardLoseCooldown");
		// The target is read after the possible reset above, so a first-tournament player counts
		// down from whatever the reset leaves.
		countdown.countToSeconds = tournamentManager.GetCooldownSecondsRemained();
		Logger.Info("LDB cooldown found " + tournamentManager.GetCooldownSecondsRemained().ToString());
		countdown.StepChanged.AddListener(
			delegate(SmarterCountdown instance)
			{
				TournamentCooldownTimerValueChanged(instance.GetCurrentStepAsClock());
			});

		countdown.StatusChanged.AddListener(
			delegate(SmarterCountdown.Status newStatus)
			{
				Logger.Info("LLM" + newStatus.ToString());
				// On Finished, the cost objects are hidden before the subclass hook runs.
				if (newStatus == SmarterCountdown.Status.Finished)
				{
					if(costObjects != null)
					{
						foreach (var costObj in costObjects)
						{
							costObj.SetActive(false);
						}
					}

					TournamentCooldownTimerFinished();
				}
			});

		// Runs last, so overrides can rely on tournamentManager and countdown already being set.
		AfterAttach();
	}

	protected virtual void AfterAttach()
	{
	}

	public void AtModalShow(Jalbelio.Events.ModalChannel.AtModalShow e)
	{
		StartCoroutine(ShowModal());
	}

	protected virtual System.Collections.IEnumerator ShowModal()
	{
		yield break;
	}

	public void AtModalClickOverlay(Jalbelio.Events.ModalChannel.AtModalClickOverlay e)
	{
	}

	public void AtModalHide(Jalbelio.Events.ModalChannel.AtModalHide e)
	{
		canClose = false;
	}

	public void AtModalDetach(Jalbelio.Events.ModalChannel.AtModalDetach e)
	{
		// The listeners registered in AtModalAttach are all removed here, so a later attach
		// registers them afresh.
		if (countdown != null)
		{
			countdown.StopCount();
			countdown = null;
		}

		if(leaderboardRanks != null)
		{
			leaderboardRanks.DetachListeners();
		}

		CancelInvoke();
		EventBus.Instance.RemoveAllListeners(this);
	}

	public void AtModalEnter(Jalbelio.Events.ModalChannel.AtModalEnter e)
	{
	}

	public void AtModalExit(Jalbelio.Events.ModalChannel.AtModalExit e)
	{
		canClose = false;
	}

	public void AtModalInAnimationFinished(Jalbelio.Events.ModalChannel.AtModalInAnimationFinished e)
	{
		canClose = true;
	}

	public void AtModalOutAnimationFinished(Jalbelio.Events.ModalChannel.AtModalOutAnimationFinished e)
	{
	}

	public virtual void AtModalClickClose(Jalbelio.Events.ModalChannel.AtModalTouchClose e)
	{
		// Clicks are ignored until the in-animation finishes, and each accepted click consumes the
		// permission.
		if (!canClose)
		{
			return;
		}

		canClose = false;

		if (anotherModalIsOn)
		{
			anotherModalIsOn = false;
		}
		else
		{
			// When an interstitial is actually shown, the stack reset waits for XPromoClosed. When
			// none is valid or none shows, the reset happens at once.
			if (CrossPromo.MHCrossPromo.GetInstance().HasAnyValidInterstitials(CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_IN_COOLDOWN_LOST))
			{
				bool showing = CrossPromo.MHCrossPromo.GetInstance().ShowAnyInterstitialType(CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_IN_COOLDOWN_LOST);
				if (showing)
				{
					anotherModalIsOn = true;

					EventBus.Instance.AddListener<Jalbelio.Events.XPromoChannel.XPromoClosed>(this,
						delegate(Jalbelio.Events.XPromoChannel.XPromoClosed ev)
						{
							EventBus.Instance.Publish<Jalbelio.Navigation.NavigationChannel.ResetStack>(
								new Jalbelio.Navigation.NavigationChannel.ResetStack());
						});
				}
				else
				{
					anotherModalIsOn = false;

					EventBus.Instance.Publish<Jalbelio.Navigation.NavigationChannel.ResetStack>(
						new Jalbelio.Navigation.NavigationChannel.ResetStack());
				}
			}
			else
			{
				EventBus.Instance.Publish<Jalbelio.Navigation.NavigationChannel.ResetStack>(
					new Jalbelio.Navigation.NavigationChannel.ResetStack());
			}
		}
	}

	/// <summary>
	/// Also clears listeners when the object is destroyed without a detach event.
	/// </summary>
	private void OnDestroy()
	{
		EventBus.Instance.RemoveAllListeners(this);
	}

	protected bool CanShowLastWeekSlide()
	{
		//force it if needed
		if (forceShowLastWeekSlide)
		{
			return true;
		}

		if (leaderboardRanks == null)
		{
			return false;
		}

		// Newbie means no weekly points, or at most 1. For example, 1 point gives newbie and 5
		// points does not; with no weekly ranks the value stays true.
		var newbie = true;
		if (leaderboardRanks.ldb.HasRanksFor(Jalbelio.Leaderboard.LeaderboardTypes.Types.GLOBAL_WEEKLY))
		{
			var weeklyPoints = leaderboardRanks.ldb
												.GetLatestRank(Jalbelio.Leaderboard.LeaderboardTypes.Types.GLOBAL_WEEKLY)
												.GetCurrentVersionPoints();
			newbie = (!weeklyPoints.HasValue || (weeklyPoints.HasValue && weeklyPoints <= 1));
		}
		// Also requires last-week data and at least one tournament played last week.
		return leaderboardRanks.HasLastWeekData() && newbie && leaderboardRanks.GetLastWeekTournamentsCount() > 0;
	}

	protected string GetLastWeekText()
	{
		//show test data, if needed
		if (forceShowLastWeekSlide)
		{
			// Sample values: 10 tournaments, rank 2.
			return Language.Get("LDB_LAST_WEEK", new System.Collections.Generic.Dictionary<string, string>()
			{
				{"tournaments_count", "10"},
				{"rank", "2"}
			});
		}

		// On this non-forced path, leaderboardRanks must be non-null. CanShowLastWeekSlide returns
		// true here only in that case.
		return Language.Get("LDB_LAST_WEEK", new System.Collections.Generic.Dictionary<string, string>()
			{
				{"tournaments_count", leaderboardRanks.GetLastWeekTournamentsCount().ToString()},
				{"rank", leaderboardRanks.GetLastWeekRank().ToString()}
			});
	}

	protected virtual void TournamentCooldownTimerValueChanged(string newValue)
	{
	}

	protected virtual void TournamentCooldownTimerFinished()
	{
	}
}
