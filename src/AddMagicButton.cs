/*
 * Opens the magic shop screen when this object is clicked, but ignores the click while the board
 * model reports an animation or while a shop modal is open. AttachToBoardBus must run first: it
 * caches the Button and subscribes to the board bus for magic state and to the global bus for shop
 * open and close events. Accepted clicks go through one ThrottleCallback with a one-second
 * throttle.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using AlraVex;
using UnityEngine;
using UnityEngine.EventSystems;

public class AddMagicButton : LanmeLia, IPointerClickHandler
{
	public SolitaireBoardModel boardModel;
	private IEventBus boardBus;
	private UnityEngine.UI.Button myButton;
    private ThrottleCallback callback;
    private bool pointerDownCalled;

    /// <summary>
    /// Cleared by ShopModalOpened and set again by ShopModalFinished; it starts true so clicks work
    /// before any shop event arrives.
    /// </summary>
    private bool canPressButton = true;

    public void AttachToBoardBus(IEventBus bus)
	{
		boardBus = bus;
		// AtMagicStateEvent dereferences myButton, so the button is fetched before the listeners
		// are added.
		myButton = GetComponent<UnityEngine.UI.Button>();
		AddListeners();
	}

	private void AddListeners()
	{
		boardBus.AddListener<BoardChannel.MagicStateEvent>(this, AtMagicStateEvent);
        EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopOpened);
        EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopClosed);
    }

    private void AtShopOpened(ShopChannel.ShopModalOpened e)
    {
        canPressButton = false;
    }

    private void AtShopClosed(ShopChannel.ShopModalFinished e)
    {
        canPressButton = true;
    }

    public void OnPointerClick(PointerEventData e)
    {
        pointerDownCalled = true;
        if (boardModel.IsBoardBusyWithAnimation() || !canPressButton)
        {
            return;
        }
        if (pointerDownCalled)
        {
            if (callback == null)
            {
                // Created on the first accepted click and then reused, so its one-second throttle
                // applies across later clicks.
                callback = new ThrottleCallback(() => {
                    EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.MagicShopMetaScreen()));
				}, "AddMagicButtonClick");
                callback.throttleTime = 1f;
            }
            callback.Trigger();
            pointerDownCalled = false;
        }
    }
    
    protected void AtMagicStateEvent(BoardChannel.MagicStateEvent stateEvent)
	{
		// Only the Enabled magic state makes the button interactable; every other state disables
		// it.
		myButton.interactable = (stateEvent.state == MagicPowerUp.MagicState.Enabled);
	}
}
