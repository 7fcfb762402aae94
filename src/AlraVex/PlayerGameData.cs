using System.Collections.Generic;
using Jalbelio.Base;

namespace AlraVex
{
	/// <summary>
	/// Keeps data about player that are specific to the game only
	/// All modifications should reflect in an event dispatched by the model
	/// </summary>
	public class PlayerGameData : BelriLin
	{
		private Player player;

		/// <summary>
		/// Added to the stored level by Player.GetLevel; a value of 0 means no adjustment.
		/// </summary>
		private int _levelTemporaryModifier = 0;

		private bool _stuck = false;

		private bool _bundle = false;

		private long _score;

		/// <summary>
		/// Keyed by Card, so a card carries at most one entry.
		/// </summary>
		public IDictionary<Card, long> trackPoints;			// payment points for traceback
		public int CardsSent
		{
			get;
			set;
		}

		public int CardsSentFirst
		{
			get;
			set;
		}
		public int CardsSentByAiHelper
		{
			get;
			set;
		}

		public int KingsBonus
		{
			get;
			set;
		}

		public SolitaireBoardModel board;

		public PlayerGameData(Player player)
		{
			this.player = player;
			this.trackPoints = new Dictionary<Card, long>();
		}

		public int GetLevelTemporaryModifier()
		{
			return _levelTemporaryModifier;
		}

		public void SetLevelTemporaryModifier(int newValue)
		{
			if (this._levelTemporaryModifier != newValue)
			{
				var eve = new Jalbelio.Events.PrivateChannel.PropertyUpdate<int>();
				eve.oldValue = this._levelTemporaryModifier;
				this._levelTemporaryModifier = newValue;
				eve.newValue = this._levelTemporaryModifier;
				eve.name = "level_modifier";
				// Events go on the owning player's bus, so listeners on that Player see game-data
				// changes too.
				player.myBus.Publish(eve);
			}
		}

		/// <summary>
		/// Sets the stuck state 
		/// </summary>
		public void SetStuck(bool stuck)
		{
			if (_stuck != stuck)
			{
				var eve = new Jalbelio.Events.PrivateChannel.PropertyUpdate<bool>();
				eve.oldValue = _stuck;

				_stuck = stuck;

				eve.newValue = _stuck;
				eve.name = "stuck";
				player.myBus.Publish(eve);

				// Only the change to stuck notifies the end-game manager, and it needs board to be
				// set by then or this throws.
				if (stuck)
				{
					board.endGameManagerBus.Publish(new BoardChannel.UserGotStuck(player));
				}
			}
		}

		/// <summary>
		/// Gets the stuck state
		/// </summary>
		public bool IsStuck()
		{
			return _stuck;
		}

		/// <summary>
		/// Sets the bundle bool on game data 
		/// </summary>
		public void SetBundle(bool bundle)
		{
			_bundle = bundle;
		}

		/// <summary>
		/// Returns true if player's model have bundle true
		/// </summary>
		public bool IsBundle()
		{
			return _bundle;
		}

		/// <summary>
		/// Sets the player's score.
		/// </summary>
		public void SetPlayerScore(long score)
		{
			_score = score;
		}

		/// <summary>
		/// Adds to the player's score.
		/// </summary>
		public void AddPlayerScore(int addPoints)
		{
			// The score is a long while each addition is an int, so many additions cannot overflow
			// an int total.
			_score += addPoints;
		}

		/// <summary>
		/// Gets the player's score
		/// </summary>
		public long GetPlayerScore()
		{
			return _score;
		}
	}
}
