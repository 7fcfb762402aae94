/*
 * Runs the modal that announces a move to a new leaderboard and the reward earned on the last one.
 * On attach it collects its view model and, through bus provider requests, the tower leaderboard
 * manager and the player storage. On show it reads the last leaderboard's score, rank and rewards
 * and passes them to the view model. Finish, called from the view model, drops the listeners,
 * closes the modal and clears the last-leaderboard data, and the out-animation handler then
 * publishes the closing events.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Modals;
using Jalbelio.Events;
using Jalbelio.Leaderboard;

public class NewLeaderboardMenuModal : LanmeLia, IModalEventListener
{
    private ModalViewModel myModalView;
    private NewLeaderboardMenuViewModel viewModel;
    private TowerLeaderboardManager ldbManager;
    private PlayerStorageTowerBase storage;
    bool resetStack;

    public NewLeaderboardMenuModal() : base()
    {
    }

    void Start()
    {
        base.Start();
    }

    public void AtModalAttach(ModalChannel.AtModalAttach e)
    {
        myModalView = e.modalViewModel;
        viewModel = GetComponent<NewLeaderboardMenuViewModel>();
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, (ev) =>
        {
            // The cast throws if the provided leaderboard is not a TowerLeaderboardManager;
            // AtModalShow dereferences ldbManager and passes storage on, so both callbacks must
            // have run before it.
            ldbManager = (TowerLeaderboardManager)ev.instance;
        });

        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, (ev) =>
        {
            storage = ev.instance;
        });
    }

    public void AtModalShow(ModalChannel.AtModalShow e)
    {
        LeaderboardTypes.Types rewardLdbType = GetRewardLdbType(true);
        int rewardAmount = ldbManager.GetLastLeaderboardReward(rewardLdbType);
        int playerPref = MHPlayerPrefs.GetPref("moveToNewLeaderboardRewardPPKey", 0);
        // A non-positive reward from the manager falls back to the stored preference: a reward of
        // 0 with a stored 150 shows and pays 150.
        int rewardAmountToShow = rewardAmount > 0 ? rewardAmount : playerPref;

        long score = ldbManager.GetLastLeaderboardScore(rewardLdbType);
        int rank = ldbManager.GetLastLeaderboardRank(rewardLdbType);
        int secondaryRewardAmount = ldbManager.GetLastLeaderboardSecondaryReward(rewardLdbType);
        string secondaryRewardType = ldbManager.GetLastLeaderboardSecondaryRewardType(rewardLdbType);

        viewModel.SetStorageInstance(storage);
        viewModel.SetText(ldbManager.GetLastResultText(score, rank, rewardAmountToShow, secondaryRewardAmount, secondaryRewardType));
        viewModel.SetSecondaryRewardAmount(secondaryRewardAmount, secondaryRewardType);
        viewModel.SetRewardAmount(rewardAmountToShow);
    }

    /// <summary>
    /// Checks the daily tower board first, then the daily event board, and takes the first that has
    /// last data and a positive score; if neither qualifies it logs an error and falls back to
    /// TOWER_DAILY.
    /// </summary>
    LeaderboardTypes.Types GetRewardLdbType(bool checkEvents)
    {
        List<LeaderboardTypes.Types> ldbTypesToCheck = new List<LeaderboardTypes.Types>();
        ldbTypesToCheck.Add(LeaderboardTypes.Types.TOWER_DAILY);
        ldbTypesToCheck.Add(LeaderboardTypes.Types.TOWER_EVENT_DAILY);

        foreach (var ldbType in ldbTypesToCheck)
        {
            if (ldbManager.HasLastLeaderboardData(ldbType) && ldbManager.GetLastLeaderboardScore(ldbType) > 0)
            {
                return ldbType;
            }
        }
        Logger.Error("New Leaderboard Menu could not find any valid leaderboard type, using default text!");
        return ldbTypesToCheck[0];
    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e){}
    public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
    {
        // Closing the modal runs the same path as the play button, so the reward is paid on close
        // as well.
        viewModel.Play();
    }

    public void AtModalHide(ModalChannel.AtModalHide e){}
    public void AtModalDetach(ModalChannel.AtModalDetach e){}
    public void AtModalEnter(ModalChannel.AtModalEnter e){}
    public void AtModalExit(ModalChannel.AtModalExit e){}
    public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) 
    {
        EventBus.Instance.Publish(new LeaderboardChannel.NewLeadearboardModalOpened());
    }

    public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) 
    {
        // Set by Finish; when it is true, the play-pressed event is published before the closed
        // event.
        if (resetStack)
        {
            EventBus.Instance.Publish(new GameChannel.NewLeaderboardPlayPressed(false));
        }
        EventBus.Instance.Publish(new LeaderboardChannel.NewLeadearboardModalClosed());
    }

    public void Finish(bool resetStack)
    {
        EventBus.Instance.RemoveAllListeners(this);
        // Stored before the modal finishes so the out-animation handler can read it.
        this.resetStack = resetStack;
        myModalView.Finish();
        // Runs after the values for this modal were already read in AtModalShow, so clearing them
        // here does not change what was shown or paid.
        ldbManager.ClearLastLeaderboardData();
    }
}
