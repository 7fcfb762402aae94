/*
 * On every game start, stops the auto controller of each player whose isLocalPlayer is false and
 * leaves local players untouched.
 */
using UnityEngine;
using Jalbelio.Events;

public class AutoStopOpponent : MonoBehaviour
{
    void Start()
    {
        EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
    }

    void AtStartGame(GameChannel.StartGame e)
    {
        foreach (AlraVex.Player p in e.players)
        {
            if (!p.isLocalPlayer)
            {
                p.managers.playerAutoController.Stop();
            }
        }
    }
}
