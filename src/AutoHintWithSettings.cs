/*
 * Auto hint that follows the user's auto-hint setting, read when a board is set, at game start and
 * on each setting-change event. With the setting on it behaves exactly like AutoHint. With it off
 * the idle timer keeps running, but only Magic hints are animated, timed by the noMoves delays.
 */
using UnityEngine;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Base;

public class AutoHintWithSettings : AutoHint
{
    private bool autoHintEnabled;

	public override void SetBoardViewModel(SolitaireBoardKlondikeVM viewModel)
	{
		base.SetBoardViewModel(viewModel);
		
		SetAutoHintOption(UserProfileSettings.AutoHintSetting);
	}

	protected override void AddListeners()
	{
		base.AddListeners();
		
		EventBus.Instance.AddListener<UserProfileSettingsChannel.AutoHint>(this, AtAutoHintOptionChanged);
	}

	protected override void AtStartGame(GameChannel.StartGame e)
	{
		base.AtStartGame(e);

		SetAutoHintOption(UserProfileSettings.AutoHintSetting);
	}

	private void AtAutoHintOptionChanged(UserProfileSettingsChannel.AutoHint ev)
	{
		SetAutoHintOption(ev.value);
	}

	private void SetAutoHintOption(bool value)
	{
        autoHintEnabled = value;
	}

	protected override void ManageTimePassed()
	{
        if (autoHintEnabled)
        {
            base.ManageTimePassed();
        }
        else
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
            
    		// Any hint that is not Magic is skipped without resetting the clock, so the check
    		// repeats every second.
    		if (nextAvailableMoves == null || nextAvailableMoves.GetHintType() != HintPowerUp.HintType.Magic)
    		{
    			return;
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
	}
}
