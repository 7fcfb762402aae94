/*
 * Modal that grants a fixed Magic reward for the weekly leaderboard. On attach it adds a currency
 * balance holder, listens for the Magic animation and the leaderboard provider, fills the texts
 * and wires the Get button. A click clears the weekly reward, publishes the animation start point
 * and adds the Magic. The modal finishes when the currency animation reports it is done. Closing
 * without claiming triggers the same click, and detaching removes all listeners.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using Jalbelio.Modals;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LeaderboardRewardModal : LanmeLia, IModalEventListener
{
    private LeaderboardManager ldbManager;
    /// <summary>
    /// Guards against granting the reward twice, whether the click comes from the button or from
    /// closing the modal.
    /// </summary>
    private bool alreadyRewarded = false;
    private ModalViewModel myModalView;
    /// <summary>
    /// Shown in the ribbon as the amount, a space and the localized Magic text, and also the
    /// quantity granted on click.
    /// </summary>
    private int rewardAmount = 5;
    public void AtModalAttach(ModalChannel.AtModalAttach e)
    {
        myModalView = e.modalViewModel;

        EventBus.Instance.Publish(new SlotChannel.AttachPrefab("CurrencyBalance", "BalanceHolderPrefab", "slot_balance", (GameObject go) => {
            BalanceHolder balanceHolder = go.GetComponent<BalanceHolder>();
            if (balanceHolder != null)
            {
                balanceHolder.AddComponentsInHolders(gameObject, null, true, this);
            }
            else
            {
                // Thrown inside the attach callback when the balance prefab lacks its
                // BalanceHolder component.
                throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
            }
        }, gameObject));

        EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Magic>>(this, AtAnimationFinished);
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, (StickyChannel.ProviderRequestAsync<LeaderboardBase> ev) => {
            // The provider instance is cast directly, so it must be a LeaderboardManager.
            ldbManager = (LeaderboardManager)ev.instance;
        });

        Text magicText = transform.Find("RewardRibbon/Text").GetComponent<Text>();
        magicText.text = rewardAmount.ToString() + " " + Language.Get("MAGIC_TEXT");
        transform.Find("TitleRibbon/RibbonText").GetComponent<Text>().text = Language.Get("LDB_REWARD_TITLE");
        Button button = transform.Find("GetButton").GetComponent<Button>();

        button.onClick.AddListener(() => {
            // A click before the provider has answered throws instead of granting the reward.
            if (ldbManager == null)
            {
                throw new UnityException("Click on get ldb reward but no ldb manager yet");
            }

            if (alreadyRewarded) return;

            // The button is disabled and the flag set before granting, so any repeated click
            // returns early.
            button.interactable = false;
            alreadyRewarded = true;
            // The animation start point is published before the weekly reward is cleared and the
            // quantity update is sent.
            SetMagicAnimationPositionForItem(magicText.transform.position);
            ldbManager.ClearLastVersionReward(LeaderboardTypes.Types.GLOBAL_WEEKLY);
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(rewardAmount, CurrencyUpdateSource.Reward));
        });
    }

    public void AtModalShow(ModalChannel.AtModalShow e)
    {

    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
    {

    }

    public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
    {
        Button button = transform.Find("GetButton").GetComponent<Button>();
        // Both checks skip the simulated click once the reward was taken.
        if (!alreadyRewarded && button.interactable)
        {
            // Button.OnPointerClick runs the onClick listener only for an active, interactable
            // button, so the grant goes through the same path as a real click.
            button.OnPointerClick(new PointerEventData(EventSystem.current));
        }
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

    public void AtAnimationFinished(ShopChannel.CurrencyAnimationFinished<Currency.Magic> e)
    {
        // The modal closes only after the currency animation finishes, not when the button is
        // clicked.
        myModalView.Finish();
    }

    private void SetMagicAnimationPositionForItem(Vector3 pos)
    {
        EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Magic>(pos));
    }
}
