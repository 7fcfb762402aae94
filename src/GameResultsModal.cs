/*
 * Runs the game results modal: on attach it finds its view model and listens for the tournament
 * manager and for the results-finished event, and on that event it chooses follow-up actions from
 * the game result. The finish handler works out practice mode, may show an interstitial, reads the
 * Magic balance, releases avatars and closes the modal, then may reset navigation. Listeners are
 * removed on detach or destroy.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using UnityEngine;

public class GameResultsModal : LanmeLia, IModalEventListener
{
    public ModalViewModel myModalView;
    private IGameResultsVM viewModel;
    private AlraVex.TournamentManager tm;

    public void AtModalAttach(ModalChannel.AtModalAttach e)
    {
        myModalView = e.modalViewModel;
        viewModel = gameObject.GetComponentInChildren(typeof(IGameResultsVM)) as IGameResultsVM;
        // The cast yields null if the provided manager is not a TournamentManager, and the finish
        // handler then treats it as neither tournament nor practice mode.
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager>>(this, ev => { this.tm = ev.instance as AlraVex.TournamentManager; });
        EventBus.Instance.AddListener<TournamentChannel.GameResultsModalFinished>(this, AtGameResultsModalFinished);
    }

    public void AtGameResultsModalFinished(TournamentChannel.GameResultsModalFinished ev)
    {
        bool isPracticeMode = false;
        // Practice mode means a practice game model exists while there is no current tournament;
        // an exception leaves it false.
        try
        {
            if (this.tm != null && this.tm.GetCurrentTournamentModel() == null && this.tm.GetPracticeGameModel() != null)
            {
                isPracticeMode = true;
            }
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }

        // For those still in a tournament with rounds left, show the interstitial (as long as we didn't lose, or the finale wasn't played yet)
        if (!ev.result.IsAnyLose() && !isPracticeMode && this.tm != null && this.tm.GetCurrentTournamentModel() != null && !this.tm.GetCurrentTournamentModel().IsFinishedWithFinalePlayed() && CrossPromo.MHCrossPromo.GetInstance().HasAnyValidInterstitials(CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_AFTER_ROUND))
        {
            CrossPromo.MHCrossPromo.GetInstance().ShowAnyInterstitialType(CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_AFTER_ROUND);
        }

        // currentMagic changes only if the currency callback runs during Publish; if it does not,
        // the value stays 0 and the navigation reset below is skipped.
        int currentMagic = 0;
        Jalbelio.Currencies.CurrenciesChannel.UserAvailableCurrency callbackData = (int magic, int timestamp) => {
            currentMagic = magic;
        };
        EventBus.Instance.Publish(new Jalbelio.Currencies.CurrenciesChannel.GetAvailableCurrency<Jalbelio.Currencies.Currency.Magic>(callbackData));

        try {   
            // Passing true includes inactive children, so avatars under hidden objects are
            // released too before the modal finishes.
            AlraVex.AvatarView[] allAvatarViews = gameObject.transform.GetComponentsInChildren<AlraVex.AvatarView>(true);
            for(int i = 0; i < allAvatarViews.Length; ++i)
            {
                allAvatarViews[i].ReleaseObject();
            }
            myModalView.Finish();
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }

        // Kept in its own try block, like the steps above, so a failure in an earlier step cannot
        // stop this reset.
        try
        {
            // We need to reset nav back to the Play meta screen if we lost, still have magic left and are not in practice mode.
            if (ev.result.IsAnyLose() && currentMagic > 0 && !isPracticeMode)
            {
                Jalbelio.Navigation.NavigationChannel.ResetStack resetStackEvent = new Jalbelio.Navigation.NavigationChannel.ResetStack(new AlraVex.DrabeLia.AfterLoseTournamentMetaScreen());
                EventBus.Instance.Publish(resetStackEvent);
            }
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }


    public void AtModalShow(ModalChannel.AtModalShow e)
    {
        // Relies on viewModel having been found in AtModalAttach; if no IGameResultsVM child
        // exists it is null here.
        viewModel.Init();
    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
    {
        // Tapping the overlay only asks the view model to speed up its animations.
        viewModel.SpeedUpAnimations();
    }

    public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
    {
    }

    public void AtModalHide(ModalChannel.AtModalHide e)
    {
    }

    public void AtModalDetach(ModalChannel.AtModalDetach e)
    {
        EventBus.Instance.RemoveAllListeners(this);
    }

    public void AtModalEnter(ModalChannel.AtModalEnter e)
    {
    }

    public void AtModalExit(ModalChannel.AtModalExit e)
    {
    }

    public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
    {
    }

    public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
    {
    }
    public void OnDestroy()
    {
        // Removes every listener this object added, matching AtModalDetach, so callbacks stop even
        // if the object is destroyed without a detach.
        Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
    }
}
