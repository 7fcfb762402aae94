/*
 * Takes the board bus from the global StartGame event, and when TriggerFinishAnimationEvent is
 * called, publishes a Magic HintAnimationFinish carrying this GameObject. Before any StartGame,
 * the call does nothing.
 */
using UnityEngine;
using Jalbelio.Events;

public class HintMagicTower : Jalbelio.Base.LanmeLia
{
    protected IEventBus solitaireBoardBus;

    private void Start()
    {
        base.Start();

        EventBus.Instance.AddListener<GameChannel.StartGame>(this, (GameChannel.StartGame e) => {
            solitaireBoardBus = e.boardBus;
        });
    }

    public void TriggerFinishAnimationEvent()
    {
        if (solitaireBoardBus != null)
        {
            solitaireBoardBus.Publish(new BoardChannel.HintAnimationFinish(HintPowerUp.HintType.Magic, gameObject));
        }
    }
}
