using Jalbelio.Events;
using UnityEngine;

/// <summary>
/// Events of the tournament tree screen.
/// </summary>
public class TournamentTreeChannel : GameEvent
{
	/// <summary>
	/// The local player's avatar reached its next slot; round is zero-based.
	/// </summary>
	public class LocalPlayerAvatarAnimationFinished : TournamentTreeChannel
	{
		public Vector3 positionWhereFinished;
		public int round;

		public LocalPlayerAvatarAnimationFinished(Vector3 positionWhereFinished, int round)
		{
			this.positionWhereFinished = positionWhereFinished;
			this.round = round;
		}
	}
}
