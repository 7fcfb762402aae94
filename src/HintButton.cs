/*
 * Drives the hint button. Clicks are throttled and published on the board bus as a hint action,
 * while hint-state events on that bus decide whether the button is lit and interactable.
 * Split-test values can hide the button or keep it permanently lit. AttachToBoardBus must run
 * first, and the subscriptions end at auto-win or before the game stops.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Jalbelio.SplitTests;

public class HintButton : LanmeLia, IPointerClickHandler
{
    public bool lighted;
    public Sprite bulbActive;
    public Sprite bulbInactive;

    private IEventBus boardBus;

    protected Image ImageLightBulb;
    protected Image ImageRays;
    private ThrottleCallback clickEvent;
    protected Button button;
    protected bool isHintAvailable = true;
    protected bool isAlwaysHighlighted = true;

    public bool defaultHighlightState = true;

    public virtual void AttachToBoardBus(IEventBus bus)
	{
		boardBus = bus;
        
		// Both child images are optional; a missing one is skipped when the state is shown.
		var tr = this.gameObject.transform.Find("ImageLightBulb");
		if (tr != null)
		{
			ImageLightBulb = tr.GetComponent<Image>();
		}
        
		tr = this.gameObject.transform.Find("ImageRays");
		if (tr != null)
		{
			ImageRays = tr.GetComponent<Image>();
		}
        
		button = gameObject.GetComponent<Button>();
        
        // The publish checks boardBus because it is nulled at auto-win and game stop, while clicks
        // can still arrive afterwards.
        clickEvent = new ThrottleCallback(delegate
        {
            if (boardBus != null)
            {
                boardBus.Publish(new BoardChannel.HintActionEvent());
            }
        }, "HintButton");
        clickEvent.debug = true;
        
        RequestValuesForSplitTests();
        AddListeners();
	}

    private void RequestValuesForSplitTests()
    {
        SplitTestsManager splitTestsManager = null;
        // SetActive and the always-lit check below read the fields right after this listener is
        // registered, so they reflect split-test values only if the handler has already run.
        // Otherwise both keep their initial true. defaultHighlightState is only the fallback when
        // split data exists but lacks the key.
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SplitTestsManager>>(this, delegate (StickyChannel.ProviderRequestAsync<SplitTestsManager> ev)
        {
            splitTestsManager = ev.instance;
            if (splitTestsManager != null && splitTestsManager.HasData())
            {
                isHintAvailable = splitTestsManager.GetCurrentData().GetValueFor("hint_button_available", "TRUE").AsBool;
                isAlwaysHighlighted = splitTestsManager.GetCurrentData().GetValueFor("hint_button_always_highlighted", defaultHighlightState ? "TRUE" : "FALSE").AsBool;
            }
        });

        gameObject.SetActive(isHintAvailable);
        if (isAlwaysHighlighted)
        {
            AtHintState(new BoardChannel.HintStateEvent(HintPowerUp.HintState.Lighted));
        }
    }

    private void AddListeners()
    {
        boardBus.AddListener<BoardChannel.HintStateEvent>(this, AtHintState);
        boardBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
        EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
    }

    private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
    {
        EventBus.Instance.RemoveAllListeners(this);
        if (boardBus != null)
        {
            boardBus.RemoveAllListeners(this);
            boardBus = null;
        }
    }

    protected virtual void AtHintState(BoardChannel.HintStateEvent stateEvent)
    {
        // Unity's overloaded null check also catches a destroyed object.
        if (gameObject == null)
            return;
        
        if (stateEvent.state == HintPowerUp.HintState.Lighted)
        {
            lighted = true;
        }
        else
        {
            lighted = false;
        }

        // Always-highlighted overrides every state, including the Disabled state sent at auto-win.
        if (isAlwaysHighlighted)
        {
            lighted = true;
        }
        
        // Interactable is changed only while the button is active.
        if ((button != null) && (button.IsActive()))
        {
            button.interactable = lighted;
        }
        
        if (ImageLightBulb != null)
        {
            ImageLightBulb.sprite = lighted ? bulbActive : bulbInactive;
        }
        
        if (ImageRays != null)
        {
            ImageRays.enabled = lighted;
        }
    }

    /// <summary>
    /// Shows the disabled state, then drops all subscriptions so later state events cannot relight
    /// the button; an always-highlighted button still stays lit.
    /// </summary>
    private void AtAutoWin(BoardChannel.AutoWin e)
    {
        AtHintState(new BoardChannel.HintStateEvent(HintPowerUp.HintState.Disabled));
        EventBus.Instance.RemoveAllListeners(this);
        if (boardBus != null)
        {
            boardBus.RemoveAllListeners(this);
            boardBus = null;
        }
    }

    public void OnPointerClick(PointerEventData e)
    {
        // Clicks on an active but non-interactable button are ignored; with no Button, or an
        // inactive one, the click still goes through.
        if (button != null && button.IsActive() && !button.interactable)
            return;
        
        if (clickEvent != null)
        {
            clickEvent.Trigger();
        }
    }
}
