/*
 * When a game starts, overwrites each player's score: the local player gets myScoreAtStart and
 * every other player gets oppScoreAtStart.
 */
using UnityEngine;
using Jalbelio.Base;
using AlraVex;
using Jalbelio.Events;

// to use in TABLE scene.
public class AutoFakeScores : MonoBehaviour
{
	/// <summary>
	/// Byte fields limit the preset scores to 0 through 255.
	/// </summary>
	public byte myScoreAtStart;
	public byte oppScoreAtStart;
	void Start()
	{
		EventBus.Instance.AddListener<GameChannel.StartGame> (this, AtStartGame);
	}

	void AtStartGame(GameChannel.StartGame e)
	{
		foreach(var player in e.players)
		{
			if (player.isLocalPlayer)
			{
				player.gameData.SetPlayerScore(myScoreAtStart);
			}
			else
			{
				player.gameData.SetPlayerScore(oppScoreAtStart);
			}
		}
	}
}
