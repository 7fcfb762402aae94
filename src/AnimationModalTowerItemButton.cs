/*
 * Controls whether the attached UI Button can be pressed, enabling it shortly after a game starts
 * and disabling it just before the game stops. Start finds the Button on the same GameObject and
 * registers the game-start and before-stop handlers on the event bus with this object as owner.
 * OnDestroy removes those listeners.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

public class AnimationModalTowerItemButton : LanmeLia
{
    private Button itemButton;

    private void Start()
    {
        base.Start();
        
        itemButton = base.gameObject.GetComponent<Button>();
        // The button stays disabled until the StartGame event arrives, so it can't be clicked
        // earlier.
        itemButton.enabled = false;
        
        EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtGameStart);
        EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
    }

    public void OnButtonPressed()
    {
        this.Log("AnimationModalTowerItemButton pressed...");
    }

    private void AtTournamentRoundStart(NavigationChannelTournament.TournamentRoundStart e)
    {
        if (itemButton != null)
        {
            itemButton.enabled = true;
        }
    }
    
    private void AtTournamentRoundEnd(NavigationChannelTournament.TournamentRoundEnd e)
    {
        if (itemButton != null)
        {
            itemButton.enabled = false;
        }
    }
    
    private void AtGameStart(GameChannel.StartGame e)
    {
        // The 0.1-second interval delays enabling the button. The callback runs later, so it
        // checks the Button again, because Unity's == reports a destroyed component as null.
        Sequence seq = DOTween.Sequence();
        seq.AppendInterval(0.1f);       //give the notification animation time to run
        seq.AppendCallback(() =>
        {
            if (itemButton != null)
            {
                itemButton.enabled = true;
            }
        });
        seq.Play();
    }
    
    private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
    {
        if (itemButton != null)
        {
            itemButton.enabled = false;
        }
    }

    private void OnDestroy()
    {
        // All listeners were registered with this object as owner, so RemoveAllListeners(this)
        // drops every one of them.
        if (this != null)
        {
            // unregister everything when destroyed
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
