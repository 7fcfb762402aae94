/*
 * Runs a first-time-user modal that gives the player a Magic currency reward and keeps them on the
 * Magic button until they use it. When attached, it caches the board and the modal view,
 * subscribes to the board's magic-action event and locks Undo, Reshuffle, New Game and Menu input.
 * Once the in-animation finishes, it animates the currency gain and starts a repeating hint
 * animation. After a short delay it moves the menu bar's Magic button into the popup, and it
 * records the popup as seen. The first magic action on the board calls Finish, which stops the
 * loop, returns the button and closes the modal.
 */
using DG.Tweening;
using Jalbelio.BoardV2;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Modals;
using Jalbelio.Tower;
using AlraVex;
using UnityEngine;
using static Jalbelio.BoardV2.BoardV2Channel;
using SolitaireBoardModel = Jalbelio.BoardV2.SolitaireBoardModel;

public class DetectiveMagicFTUEModal : LanmeLia, IModalEventListener
{
    /// <summary>
    /// Parent that the menu bar's Magic button is moved under while the modal is open.
    /// </summary>
    public Transform newMagicHolder;
    /// <summary>
    /// Its world position is sent as the origin of the pack-received effect.
    /// </summary>
    public GameObject ribbonGO;
    /// <summary>
    /// Used only for the visual counter update; for example, a balance of 4 and an amount of 1
    /// animates the counter from 4 to 5.
    /// </summary>
    public int amountOfMagic = 1;

    /// <summary>
    /// Set by Finish so that later magic events or calls return early and the modal view is
    /// finished once.
    /// </summary>
    private bool modalClosing;
    private bool listenersAdded = false;
    private SolitaireBoardModel myBoard;
    private ModalViewModel myModalView;
    private DashboardEventsManager dashboardEventsManager;
    /// <summary>
    /// Looping hint sequence; while it is non-null, AnimateMagicButton will not start a second one.
    /// </summary>
    private Sequence loopTimer;

    public void AtModalAttach(ModalChannel.AtModalAttach e)
    {
        myModalView = e.modalViewModel;
        // The board has to be read before AddListeners and DisableTowerUI, which both use it.
        myBoard = GameKlondikeBase.Instance.GetUserBoard();

        AddListeners();
        DisableTowerUI();
    }

    private void AddListeners()
    {
        if (listenersAdded == true)
            return;

        if (myBoard != null)
        {
            myBoard.myBus.AddListener<BoardV2Channel.MagicActionEvent>(this, AtMagicActionEvent);
        }

        // The instance is stored when a provider answers; GetDetectiveMagicManager reads it later,
        // so it has to have arrived by then.
        EventBus.Instance.AddListener<ProviderRequestAsync<DashboardEventsManager>>(this, (ev) => { dashboardEventsManager = ev.instance; });
    }

    public void AtModalShow(ModalChannel.AtModalShow e)
    {

    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
    {
      
    }

    public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
    {
       
    }

    public void AtModalHide(ModalChannel.AtModalHide e) { }

    public void AtModalDetach(ModalChannel.AtModalDetach e)
    {
      
    }

    public void AtModalEnter(ModalChannel.AtModalEnter e) { }

    public void AtModalExit(ModalChannel.AtModalExit e) { }

    public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
    {
        // The reward is given only after the show animation, so the button move and the hint play
        // on a visible popup.
        GiveUserMagic();
    }

    public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) { }

    private void AtMagicActionEvent(BoardV2Channel.MagicActionEvent e)
    {
        // Any magic use on the board counts as completing this step and closes the modal.
        Finish();
    }

    private DetectiveMagicEventManager GetDetectiveMagicManager()
    {
       IDashboardEventInternalManager eventInternalManager = dashboardEventsManager.GetEventInternalManager("magic_discover");

        if (eventInternalManager != null)
        {
            DetectiveMagicEventManager detectiveManager = (DetectiveMagicEventManager)eventInternalManager;
            return detectiveManager;
        }

        return null;
    }

    public void GiveUserMagic()
    {

        // The balance is requested through the bus; the callback publishes a visual update from
        // that balance to the balance plus amountOfMagic, tagged as an FTUE reward.
        EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(new CurrenciesChannel.UserAvailableCurrency((magic, timestamp) => 
        {
            EventBus.Instance.Publish(new CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Magic>(magic, magic + amountOfMagic, CurrencyUpdateSource.FTUEReward));
        })));

        EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Magic>(ribbonGO.transform.position));

        AnimateMagicButton();

        // The button moves into the popup 0.2 seconds after the reward effects are published.
        Sequence sequence = DOTween.Sequence();
        sequence.AppendInterval(0.2f);
        sequence.AppendCallback(() => { MoveMagicButtonIntoPopup(); });
        sequence.Play();

        // If no manager is registered for the magic_discover bundle, the seen step is not
        // recorded.
        DetectiveMagicEventManager ftueManager = GetDetectiveMagicManager();

        if (ftueManager != null)
        {
            ftueManager.MarkPopupSeen();
        }

    }

    private void MoveMagicButtonIntoPopup()
    {
        if (GameKlondikeBase.Instance != null)
        {
            // Expects the running game to be the tower variant; any other type makes the cast
            // throw.
            GameTowerBoardV2 towerGame = (GameTowerBoardV2)GameKlondikeBase.Instance;
            MenuBarTower menuBar = towerGame.GetMenuBar();
            menuBar.MoveMagicButtonTo(newMagicHolder);
        }
    }

    private void MoveMagicButtonBackToMenuBar()
    {
        if (GameKlondikeBase.Instance != null)
        {
            GameTowerBoardV2 towerGame = (GameTowerBoardV2)GameKlondikeBase.Instance;
            MenuBarTower menuBar = towerGame.GetMenuBar();
            menuBar.MoveMagicButtonBack();
        }
    }

    private void AnimateMagicButton()
    {
        if (loopTimer != null)
            return;

        loopTimer = DOTween.Sequence();

        // Each loop plays the hint animation on the Magic button and then waits 3 seconds; while
        // this component is disabled, the animation is skipped but the loop keeps running.
        loopTimer.AppendCallback(() => {

            if (enabled == true)
            {
                if (GameKlondikeBase.Instance != null)
                {
                    AnimationHelper.StartAllAnimationsInChildren(((GameTowerBoardV2)GameKlondikeBase.Instance).GetMenuBar().GetMagicButton(), "Hint_image");
                }
            }

        });

        loopTimer.AppendInterval(3.0f);
        // A loop count of -1 repeats without end until Finish kills the sequence.
        loopTimer.SetLoops(-1);
        loopTimer.Play();
    }

    public void DisableTowerUI ()
    {
        DetectiveMagicEventManager ftueManager = GetDetectiveMagicManager();
        // The same manager object is passed with each of the four locks.
        myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Undo, ftueManager);
        myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Reshuffle, ftueManager);
        myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.NewGame, ftueManager);
        myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Menu, ftueManager);
    }

    public void Finish()
    {
        if (modalClosing == true)
            return;

        if (loopTimer != null)
        {
            // The loop is killed before the button moves back, so no further hint fires on it.
            loopTimer.Kill();
            loopTimer = null;
        }

        MoveMagicButtonBackToMenuBar();
        // Drops this object's global subscriptions, including the provider listener, before the
        // board-bus ones.
        EventBus.Instance.RemoveAllListeners(this);

        if (myBoard != null)
        {
            myBoard.myBus.RemoveAllListeners(this);
        }

        // myModalView must have been set by AtModalAttach before this call.
        modalClosing = true;
        myModalView.Finish();
    }
}
