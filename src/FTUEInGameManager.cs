/*
 * Places an in-game button that reopens the tutorial after the FTUE. Awake moves this object
 * upward when a sibling XPromo banner slot attaches. Init captures the FTUE storage; if storage
 * says to show the button, it attaches the button prefab and wires a throttled click that opens
 * the after-FTUE screen as a modal. It also hides the button before the game stops.
 */
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.FTUE;
using Jalbelio.Navigation;
using AlraVex;
using static AlraVex.DrabeLia;
using UnityEngine;
using UnityEngine.UI;
using ScreenType = Jalbelio.Navigation.Manager.ScreenType;

public class FTUEInGameManager : MonoBehaviour
{
    private bool attachedButton = false;
    private Button ftueButton;

    /// <summary>
    /// Cast from IFtueStorage, so the provided instance has to be FtueStorageDefaultMobile or the
    /// cast throws.
    /// </summary>
    protected FtueStorageDefaultMobile ftueManager;
    private ThrottleCallback buttonClick;

    void Awake()
    {
        // Searches the parent for a sibling banner; without one the position is never moved.
        Transform xpromo = transform.parent.Find("XPromoBannerInRoundPrefab");

        if (xpromo != null)
        {
            XPromoSlot slot = xpromo.GetComponent<XPromoSlot>();
            slot.AtAttached.AddListener(() => {
                MoveSlotAboveBanner();
            });
        }
    }

    public void Init()
    {        
        EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, (ev) =>
        {
            ftueManager = (FtueStorageDefaultMobile)ev.instance;
        });

        // ShouldShowFtueButton is false while ftueManager is null, so the button appears only if
        // the provider has supplied storage by this point.
        if (ShouldShowFtueButton())
        {            
            AttachFtueButtonOnBoard();
        }
        
    }

    private void AttachFtueButtonOnBoard()
    {
        // Taps go through ThrottleCallback under the given key instead of opening the screen
        // directly.
        buttonClick = new ThrottleCallback(() =>
        {
            EventBus.Instance.Publish(new NavigationChannel.Open(new FTUEScreenAfterFTUE(ScreenType.Modal)));
        }, "FTUEInGmeManagerClick");

        EventBus.Instance.Publish(new SlotChannel.AttachPrefab("TutorialModal", "FtueButton", "ftue_button_slot"));

        // Takes the first Button under this object after the slot prefab attach is published.
        ftueButton = GetComponentInChildren<Button>();
        ftueButton.onClick.AddListener(() =>
        {
            buttonClick.Trigger();
        });
        EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtStopGame);
        attachedButton = true;

    }

    private bool ShouldShowFtueButton()
    {
        return ftueManager != null && ftueManager.ShoudlShowFTUEButton();
    }

    private void MoveSlotAboveBanner()
    {
        Vector3 cSlotPos = transform.localPosition;
        // Raises the slot by 250 local units each time the banner's AtAttached fires, so two
        // attaches move it by 500.
        cSlotPos.y += 250f;
        transform.localPosition = cSlotPos;
    }

    void AtStopGame(GameChannel.BeforeStopGame e)
    {
        // Stop events before the button is attached are ignored.
        if (!attachedButton)
        {
            return;
        }
        if (ftueButton != null)
        {
            ftueButton.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        EventBus.Instance.RemoveAllListeners(this);

    }
}
