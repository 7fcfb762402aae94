/*
 * Event types for the sound button. SoundButtonOpened carries no data, and SoundButtonPressed
 * carries an on or off action that only its constructor sets.
 */
using UnityEngine;
using DG.Tweening;
using Jalbelio.Events;

public class VolumeEventChannel : GameEvent
{
	public string channelName = "TournamentChannel";

	public enum SoundButtonAction
	{
		soundOn = 0,
		soundOff = 1
	}

	public class SoundButtonOpened : VolumeEventChannel
	{
		public SoundButtonOpened()
		{

		}
	}

	public class SoundButtonPressed : VolumeEventChannel
	{
		public SoundButtonAction soundActionType { get; private set; }
		public SoundButtonPressed(SoundButtonAction actionType)
		{
			this.soundActionType = actionType;
		}
	}
}
