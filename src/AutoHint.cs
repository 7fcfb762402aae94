/*
 * Runs an idle timer for the local board and, once the player has been inactive long enough, asks
 * the hint strategy for a move and publishes a hint animation request on the board bus.
 * SetBoardViewModel must be called first: it stores the board, subscribes to board and global
 * events and registers for split-test delay values. Drops, undo, hint and magic actions restart
 * the count, while drags, pauses, auto win and stop events halt it. StartCountingTime resets the
 * shared state and starts a one-second repeating tick that drives ManageTimePassed, which picks
 * the delay and resets the clock after each hint.
 */
using System;
using UnityEngine;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.SplitTests;

public class AutoHint : LanmeLia
{
    /// <summary>
    /// Seconds from timeWhenStarted as of the last tick. It is -1 right after a restart or a sent
    /// hint, and GetSecondsPassed then returns that -1.
    /// </summary>
    protected int timePassed;
	protected int timeWhenStarted;

    private SolitaireBoardKlondikeVM boardViewModel;

    private IEventBus solitaireBoardBus;
	/// <summary>
	/// False until the first hint since the last restart has gone out. It selects first or repeat
	/// delays and gates the AutoHintActionEvent.
	/// </summary>
	public bool afterFirstTime;

	/// <summary>
	/// Delays in seconds. The availableMoves pair applies when the strategy returns a hint of the
	/// enum's default type, and the noMoves pair applies to any other type. Split-test data may
	/// overwrite all four.
	/// </summary>
	public int availableMovesFirstTime = 6;

	public int availableMovesSecondTime = 10;
    
	public int noMovesFirstTime = 10;
    
	public int noMovesSecondTime = 10;
	/// <summary>
	/// Set by StartGame and cleared by stop events. While it is false, StartCountingTime resets the
	/// count but does not start the tick.
	/// </summary>
	protected bool gameRunning;

    /// <summary>
    /// Gate for StartCountingTime, which does nothing while this is false. Handlers that stop the
    /// timer call it before clearing this, and handlers that restart set this first.
    /// </summary>
    protected bool isEnabled;

    /// <summary>
    /// Cleared by PauseAutoHint so board-action handlers ignore events until ResumeAutoHint. The
    /// shop, promo, auto-win, pause and stop handlers do not check it.
    /// </summary>
    protected bool boardListenersActive = true;

    public virtual void SetBoardViewModel(SolitaireBoardKlondikeVM viewModel)
    {
        this.Log("AutoHint", "enabled for player " + viewModel.getModel().player);
        boardViewModel = viewModel;

        // Every board listener added below is registered on this bus, read from the model.
        solitaireBoardBus = boardViewModel.getModel().myBus;
        
        AddListeners();
        
        RequestValuesForSplitTests();
    }

    protected virtual void AddListeners()
    {
        solitaireBoardBus.AddListener<BoardChannel.MovingPileStartDrag>(this, AtMovingPileStartDrag);
        
        solitaireBoardBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
        solitaireBoardBus.AddListener<BoardChannel.MoveCardsFromPileToPile>(this, AtMoveCardsFromPileToPile);
        
        solitaireBoardBus.AddListener<BoardChannel.UndoActionEvent>(this, AtUndoAction);
        solitaireBoardBus.AddListener<BoardChannel.HintActionEvent>(this, AtHintAction);
        solitaireBoardBus.AddListener<BoardChannel.MagicActionEvent>(this, AtMagicAction);
        solitaireBoardBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);

        solitaireBoardBus.AddListener<AutoHintChannel.PauseAutoHint>(this, AtPauseAutoHint);
        solitaireBoardBus.AddListener<AutoHintChannel.ResumeAutoHint>(this, AtResumeAutoHint);
        
        EventBus.Instance.AddListener<XPromoChannel.XPromoClosed>(this, AtXPromoClosed);

        EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtModalFinished);
        
        // Register to game events
        EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
        EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
        EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
        EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
        EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
        EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
    }

    /// <summary>
    /// Subscribes rather than calls. When a provider event delivers a SplitTestsManager with data,
    /// the delays are overwritten from three keys, and the repeat key sets both second-time delays
    /// at once. Otherwise the field initializers stay in force.
    /// </summary>
    private void RequestValuesForSplitTests()
	{
		SplitTestsManager manager = null;
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SplitTestsManager>>(this, delegate(StickyChannel.ProviderRequestAsync<SplitTestsManager> ev)
		{
			manager = ev.instance;
			if (manager != null && manager.HasData())
			{
				availableMovesFirstTime = manager.GetCurrentData().GetValueFor("auto_hint_available_moves_time", "6").AsInt;
				noMovesFirstTime = manager.GetCurrentData().GetValueFor("auto_hint_no_moves_time", "10").AsInt;
				noMovesSecondTime = availableMovesSecondTime = manager.GetCurrentData().GetValueFor("auto_hint_repeat_time", "10").AsInt;
			}
		});
	}
	
    /// <summary>
    /// Resets the idle count. When shouldStart is true and a game is running, it starts a tick
    /// every second beginning at once; when shouldStart is false it only cancels. Clearing
    /// afterFirstTime makes the next hint use the first delay and send the analytics event again.
    /// </summary>
    protected void StartCountingTime(bool shouldStart=true)
    {
	    if (!isEnabled)
		    return;
	    
		afterFirstTime = false;
		if (timePassed > 0) {
			CancelInvoke("ManageTimePassed");
		}
		// -1 marks that no count is in progress until the first tick writes the real value.
		timePassed = -1;
		if (shouldStart) {

			if (!gameRunning)
				return;

			InvokeRepeating("ManageTimePassed", 0f, 1f);
			timeWhenStarted = DateTimeUtil.GetUnixTimestamp();
		} else {
			CancelInvoke("ManageTimePassed");
		}
	}

	public int GetSecondsPassed()
	{
		return timePassed;
	}

	/// <summary>
	/// Example with defaults 6/10/10/10: counting starts at t, and the tick at t+6 passes the first
	/// gate and fetches a default-type hint. It sends the hint and sets afterFirstTime, and since
	/// sending resets the clock, the next hint comes at t+16. If the hint at t+6 is of another
	/// type, the first delay becomes noMovesFirstTime, so nothing is sent before t+10.
	/// </summary>
	protected virtual void ManageTimePassed()
	{
		timePassed = DateTimeUtil.GetUnixTimestamp() - timeWhenStarted;
		int firstDelay = this.availableMovesFirstTime;
		int repeatDelay = this.availableMovesSecondTime;
		if (!this.afterFirstTime)
		{
			if (timePassed < firstDelay)
			{
				return;
			}
		}
		else if (timePassed < repeatDelay)
		{
			return;
		}
		HintPowerUp.Hint nextAvailableMoves = GetNextAvailableMoves();
		// With no strategy or no hint the clock keeps running and the check repeats on the next
		// tick.
		if (nextAvailableMoves == null)
		{
			return;
		}
		if (nextAvailableMoves.GetHintType() == default(HintPowerUp.HintType))
		{
			firstDelay = availableMovesFirstTime;
			repeatDelay = availableMovesSecondTime;
		}
		else
		{
			firstDelay = noMovesFirstTime;
			repeatDelay = noMovesSecondTime;
		}
		if (!this.afterFirstTime)
		{
			if (timePassed >= firstDelay)
			{
				SendEventToAnimateHint(nextAvailableMoves);
				this.afterFirstTime = true;
			}
		}
		else if (timePassed >= repeatDelay)
		{
			SendEventToAnimateHint(nextAvailableMoves);
		}
	}

    /// <summary>
    /// Restarts the clock so the repeat delay counts from this hint. The AutoHintActionEvent goes
    /// out only for the first hint since counting restarted, because callers set afterFirstTime
    /// only after this returns.
    /// </summary>
    protected void SendEventToAnimateHint(HintPowerUp.Hint nextHint)
	{
        this.Log("AutoHint", " hint type is " + nextHint.GetHintType());
        this.Log("AutoHint", " time passed is " + timePassed);
		timePassed = -1;
		timeWhenStarted = DateTimeUtil.GetUnixTimestamp();
		if (!afterFirstTime)
		{
			this.Log("AutoHint", "----- auto hint event should be sent to analytics");
			solitaireBoardBus.Publish<BoardChannel.AutoHintActionEvent>(new BoardChannel.AutoHintActionEvent());
		}
		solitaireBoardBus.Publish(new BoardChannel.HintAnimationRequestEvent(nextHint, false));
        this.Log("AutoHint", "----- auto hint create animation ");
    }

	/// <summary>
	/// Returns null when any link from the view model to the hint strategy is missing, which
	/// ManageTimePassed treats as nothing to show.
	/// </summary>
	protected HintPowerUp.Hint GetNextAvailableMoves()
    {
        // Safety check for null
		if (boardViewModel == null || boardViewModel.getModel() == null || boardViewModel.getModel().player == null || boardViewModel.getModel().player.managers.hintStrategy == null)
			return null;

		return boardViewModel.getModel().player.managers.hintStrategy.getAvailableHint();
	}

    protected virtual void AtStartGame(GameChannel.StartGame e)
	{
        this.Log("AutoHint", "--- AtStartGame on auto hint");

        // The stuck signal arrives on the model's end-game bus, not on the board bus.
        boardViewModel.getModel().endGameManagerBus.AddListener<BoardChannel.UserGotStuck>(this, OnUserGotStuck);
        
        // Both flags are set before StartCountingTime, which would otherwise return early without
        // starting.
        isEnabled = true;
        gameRunning = true;
        
		StartCountingTime();
	}

    /// <summary>
    /// Dragging halts the count, and the drop's AfterCardsReachedDestination restarts it.
    /// StartCountingTime(false) runs before isEnabled is cleared because it does nothing once
    /// disabled.
    /// </summary>
    private void AtMovingPileStartDrag(BoardChannel.MovingPileStartDrag dragStartEvent)
    {
        if (!boardListenersActive)
            return;
        
        this.Log("AutoHint", "--- AtMovingPileStartDrag on auto hint");
        StartCountingTime(false);
        isEnabled = false;
    }
    
    private void AtMoveCardsFromPileToPile(BoardChannel.MoveCardsFromPileToPile moveCardsEvent)
    {
        if (!boardListenersActive)
            return;
        
        // Only rolled-back moves restart counting here; normal moves restart when their cards
        // reach the destination.
        if (moveCardsEvent.isRollback)
        {
            isEnabled = true;
            StartCountingTime();
        }
    }


	private void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination reachedEvent)
	{
		if (!boardListenersActive)
			return;
		
		// Card arrivals before the deal is done are ignored, so dealing does not start the idle
		// count.
		if (!boardViewModel.getModel().dealWasDone)
			return;
		
		this.Log("AutoHint", "--- AtAfterCardsReachedDestination on auto hint");

        isEnabled = true;
        
		StartCountingTime();
	}

	private void AtUndoAction(BoardChannel.UndoActionEvent e)
	{
        if (!boardListenersActive)
	        return;
	    
        this.Log("AutoHint", "--- AtUndoAction on auto hint");
		StartCountingTime();
	}

	/// <summary>
	/// A manual hint restarts the count, so an auto hint does not follow right after it.
	/// </summary>
	private void AtHintAction(BoardChannel.HintActionEvent actionEvent)
	{
		if (!boardListenersActive)
			return;
		
        this.Log("AutoHint", "--- AtHintAction on auto hint");
        StartCountingTime();
	}
	
	private void AtMagicAction(BoardChannel.MagicActionEvent actionEv)
	{
		if (!boardListenersActive)
			return;
		
        this.Log("AutoHint", "--- AtMagicAction on auto hint");
		StartCountingTime();
	}

	private void AtAutoWin(BoardChannel.AutoWin e)
	{
        this.Log("AutoHint", "--- AtPauseGame on auto hint");
        StartCountingTime(false);
        isEnabled = false;
	}


    /// <summary>
    /// These restart without checking boardListenersActive; StartCountingTime still returns early
    /// while isEnabled is false.
    /// </summary>
    private void AtModalFinished(ShopChannel.ShopModalFinished e)
    {
        this.Log("AutoHint", "--- AtModalFinished on auto hint");
        StartCountingTime();
    }
    
    private void AtXPromoClosed(XPromoChannel.XPromoClosed e)
    {
        this.Log("AutoHint", "--- AtXPromoClosed on auto hint");
        StartCountingTime();
    }

    /// <summary>
    /// Only the local player's stuck signal restarts counting.
    /// </summary>
    private void OnUserGotStuck(BoardChannel.UserGotStuck e)
    {
        if (e.user.isLocalPlayer)
        {
            this.Log("AutoHint", "--- OnUserGotStuck on auto hint");
            StartCountingTime();
        }
    }

    /// <summary>
    /// Stops counting and unsubscribes from both buses but leaves gameRunning set.
    /// </summary>
    public void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
    {
        StartCountingTime(false);
        RemoveListeners();    
    }

    private void AtPauseGame(GameChannel.PauseGame e)
    {
        this.Log("AutoHint", "--- AtPauseGame on auto hint");
        StartCountingTime(false);
        isEnabled = false;
    }

    private void AtResumeGame(GameChannel.ResumeGame e)
    {
        this.Log("AutoHint", "--- AtResumeGame on auto hint");
        isEnabled = true;
        StartCountingTime();
    }

    private void AtPauseAutoHint(AutoHintChannel.PauseAutoHint e)
    {
        StartCountingTime(false);
        isEnabled = false;
        boardListenersActive = false;
    }
    
    private void AtResumeAutoHint(AutoHintChannel.ResumeAutoHint e)
    {
        boardListenersActive = true;
        isEnabled = true;
        StartCountingTime();
    }

    private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
    {
        // Exceptions are logged so the stop handler does not throw; AtStopGame repeats the same
        // steps.
        try
        {
            StartCountingTime(false);
            isEnabled = false;
            gameRunning = false;

            RemoveListeners();    
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }
    }

    private void AtStopGame(GameChannel.StopGame e)
    {
        try
        {
            StartCountingTime(false);
            isEnabled = false;
            gameRunning = false;
            
            RemoveListeners();   
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }
    }

    /// <summary>
    /// Removes this instance from both buses, including the split-test listener registered on the
    /// global bus.
    /// </summary>
    private void RemoveListeners()
	{
		solitaireBoardBus.RemoveAllListeners(this);
		EventBus.Instance.RemoveAllListeners(this);
    }
}
