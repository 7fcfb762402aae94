/*
 * Shows a new-game button for a board. The button is hidden and non-interactable after
 * AttachToBoard, shown on EnableNewGameButton, and locked on AutoWin or BeforeStopGame. Clicks go
 * through a ThrottleCallback to ThrottleClick, which marks the player's game as stuck, removes
 * every listener and hides or locks the button. RemoveListeners also drops the board and the
 * trigger, so later clicks do nothing until AttachToBoard runs again.
 */
using Jalbelio.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NewGameButton : Jalbelio.Base.LanmeLia, IPointerClickHandler, IPoolRelease
{
	private AlraVex.SolitaireBoardModel board;
	protected ThrottleCallback eventTrigger;
    private Button _button;
    public bool setInactiveOnClick = true;

    /// <summary>
    /// Looks up the child Button lazily and caches it.
    /// </summary>
    protected Button button {
        get {
            if(_button == null)
            {
                _button = GetComponentInChildren<Button>();
            }
            return _button;
        }
    }

	public void AttachToBoard(AlraVex.SolitaireBoardModel board)
    {
		this.board = board;
		// board must be set first because AddListeners subscribes on board.myBus.
		AddListeners ();
		
		eventTrigger = new ThrottleCallback(ThrottleClick, "NewGameButton");

        gameObject.SetActive(false);

        if(button != null)
        {
            button.interactable = false;
        }
	}

    public void SetButtonStatus(bool enabled)
    {
        gameObject.SetActive(enabled);

        if(button != null)
        {
            button.interactable = enabled;
        }
    }

	protected void ThrottleClick()
	{
		// Runs before RemoveListeners, which sets board to null.
		board.player.gameData.SetStuck(true);
		RemoveListeners();
        if(this != null)
        {
            if(setInactiveOnClick)
            {
                gameObject.SetActive(false);
            }
            else if(button != null)
            {
                button.interactable = false;
            }
        }
	}

	public void OnPointerClick(PointerEventData e)
	{
		if(button != null && !button.interactable)
		{
			return;
		}
		
		if(eventTrigger != null)
		{
			eventTrigger.Trigger();
		}
	}
	
	private void AddListeners()
	{
		this.board.myBus.AddListener<BoardChannel.EnableNewGameButton>(this, delegate(BoardChannel.EnableNewGameButton e)
		{
            gameObject.SetActive(true);
            if(button != null)
            {
                button.interactable = true;
            }
		});

		this.board.myBus.AddListener<BoardChannel.AutoWin>(this, delegate(BoardChannel.AutoWin e)
		{
            if(button != null) 
            {
                button.interactable = false;
            }
		});

		Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, delegate(GameChannel.BeforeStopGame e){
			if(button != null)
            {
                button.interactable = false;
            }
			// do this before board removes all listeners
			RemoveListeners();
		});
	}

	private void RemoveListeners()
	{
		// Unity's null check skips bus calls on a destroyed object, yet the fields are still
		// cleared.
		if(this != null)
		{
			if(board != null && board.myBus != null)
			{
				board.myBus.RemoveAllListeners(this);
			}
			
			Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
		}
	
		board = null;
		eventTrigger = null;
	}
	
	void OnDestroy()
	{
		RemoveListeners();
	}

    /// <summary>
    /// Unsubscribes before the pool takes the object back.
    /// </summary>
    public void ReleaseObject()
    {
        RemoveListeners();
        PoolManager.ReleaseObject(gameObject);
    }
}
