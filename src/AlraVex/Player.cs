/*
 * Holds one player's profile (name, photo path, country, gender, AI level, use count) and
 * announces each changed property as a PropertyUpdate on the player's own bus, myBus. Listeners
 * tell properties apart by the event's name field. Every constructor first calls LoadData, which
 * runs Init to create aiHelper, managers and gameData, and then LoadLevel to read the stored
 * level. SetLevel passes every level through aiHelper before storing it. Only a local player
 * writes its level back to prefs and announces its Facebook id on the global bus.
 */
using Jalbelio.Base;
using UnityEngine;

namespace AlraVex
{
	/// <summary>
	/// Player class.
	/// </summary>
	public class Player : BelriLin
	{
		protected string uuid = "TODO";
		public enum Gender {
			NotSpecified,
			Male,
			Female
		};

		protected string _firstName = string.Empty;
		protected string _picture = null;
		protected string _facebookId = null;
		protected int _country = 0;
		protected int _level = 0;
		protected int _useCount = 0;
		protected bool _hasAvatar = false;
		protected Gender _gender = Gender.NotSpecified;
		public bool isLocalPlayer;

		// Set this bool if opponent doesn't have unique board.
		// Saves the time of searching for the last unique opponent, if exists.
		public bool isUsingOpponentBoard;

		public PlayerManagers managers;
		public PlayerGameData gameData;

		// default avatar from local db
		public int defaultPictureAvatarIndex = -1;

		// player's ai helper used to store its level
		public PlayerAILevelHelper aiHelper;

		// bus for all props of this player
		public Jalbelio.Events.IEventBus myBus = Jalbelio.Events.EventBus.BusFactory();

		public bool isLdbPlayer = false;

		public Player()
		{
			LoadData();
		}

		public Player(string name)
		{
			LoadData();
			_firstName = name;
		}

		public Player(Opponents opponent)
		{
			LoadData();

			_firstName = OpponentsDBHelper.TryToGetFirstName(opponent.Name);
			_country = opponent.Country;
			_facebookId = opponent.FacebookId;
			_useCount = opponent.UseCount;
			_hasAvatar = (1 == opponent.HasAvatar);
			// Only 1 maps to Male; any other value, including 0, gives Female, so a player built
			// from an opponent record is never NotSpecified.
			_gender = ((1 == opponent.Gender) ? Gender.Male : Gender.Female);

			if (gameData != null)
			{
				gameData.SetBundle((1 == opponent.Bundle));
			}
		}

		public void Init()
		{
			myBus.SetNameForDebug(null);

			// start with easy
			aiHelper = new PlayerAILevelHelper();

			managers = new PlayerManagers();
			gameData = new PlayerGameData(this);

			if (gameData != null)
			{
				// The new PlayerGameData already holds 0, so this call publishes no event.
				gameData.SetLevelTemporaryModifier(0);
			}
		}

		private void LoadData()
		{
			// Init must come first, because LoadLevel throws when aiHelper is null.
			Init(); // must have managers created
			LoadLevel();
		}

		public int GetCountry()
		{
			return _country;
		}

		public void SetCountry(int country)
		{
			if (_country != country)
			{
				// The event takes the old value before the field is overwritten, so listeners get
				// both values.
				var eve = new Jalbelio.Events.PrivateChannel.PropertyUpdate<int>();
				eve.oldValue = _country;
				_country = country;
				eve.newValue = _country;
				eve.name = "country";
				myBus.Publish(eve);
			}
		}

		public string GetFirstName()
		{
			return _firstName;
		}

		public void SetFirstName(string firstName)
		{
			if (_firstName != firstName)
			{
				var eve = new Jalbelio.Events.PrivateChannel.PropertyUpdate<string>();
				eve.oldValue = _firstName;
				_firstName = firstName;
				eve.newValue = _firstName;
				// Listeners that show the name match on the string "name".
				eve.name = "name";
				myBus.Publish(eve);
			}
		}

		public string GetDefaultName()
		{
			return Language.Get("ANONYMOUS_PLAYER_NAME");
		}

		public void SetDefaultName()
		{
			var playerName = GetDefaultName();
			SetFirstName(playerName);
		}

		public string GetPhotoPath()
		{
			return _picture;
		}

		public void SetPhotoPath(string path)
		{
			if (_picture != path)
			{
				var eve = new Jalbelio.Events.PrivateChannel.PropertyUpdate<string>();
				eve.oldValue = _picture;
				_picture = path;
				eve.newValue = _picture;
				eve.name = "avatar";
				myBus.Publish(eve);
			}
		}

		public string GetFacebookId()
		{
			return _facebookId;
		}

		public void SetFacebookId(string facebookId)
		{
			_facebookId = facebookId;

			if (isLocalPlayer)
			{
				// Only the local player's id goes to the global bus; other players only store it.
				Jalbelio.Events.EventBus.Instance.Publish(new PlayerPropertiesChannel.FacebookIdPropertyUpdate(_facebookId));
				Logger.Info("PlayerPropertiesChannel: facebookIdPropertyUpdate - " + _facebookId);
			}
		}

		// Returns true if FB Id is available
		public bool HasFacebookId()
		{
			// Null, empty and "0" all count as having no Facebook id.
			if (_facebookId == null || _facebookId.Length <= 0 || _facebookId == "0")
				return false;
			else
				return true;
		}

		public int GetUseCount()
		{
			return _useCount;
		}

		public void SetUseCount(int use_count)
		{
			_useCount = use_count;
		}

		public bool HasAvatar()
		{
			return _hasAvatar;
		}

		public void SetHasAvatar(bool local_avatar)
		{
			_hasAvatar = local_avatar;
		}

		/// <summary>
		/// The AI level, optionally including the temporary modifier
		/// </summary>
		public int GetLevel(bool withTemporaryModifier = true)
		{
			// Example: with _level 5 and a temporary modifier of -2, this returns 3, while
			// GetLevel(false) returns 5.
			if (withTemporaryModifier && gameData != null)
			{
				return _level + gameData.GetLevelTemporaryModifier();
			}

			return _level;
		}

		/// <summary>
		/// Sets the AI level
		/// </summary>
		public void SetLevel(int level, bool saveOnDisk = true)
		{
			if (aiHelper == null)
			{
				throw new UnityException("aiHelper is null");
			}

			var oldValue = _level;
			// The stored level is the sanitized value, so it may differ from the argument. The
			// change check compares that sanitized value, so a level that sanitizes to the current
			// one publishes nothing.
			_level = aiHelper.SanitizeLevel(level);

			if (oldValue != _level)
			{
				var eve = new Jalbelio.Events.PrivateChannel.PropertyUpdate<int>();
				eve.oldValue = oldValue;
				eve.newValue = _level;
				eve.name = "level";
				myBus.Publish(eve);

				// During construction isLocalPlayer is still false, so the SetLevel call from
				// LoadLevel never writes the loaded value back.
				if (isLocalPlayer)
				{
					Logger.Info("Setting playerLevel to " + _level);
					SaveLevel();
				}
			}
		}

		/// <summary>
		/// Loads the player's level stored inside the player prefs
		/// </summary>
		private void LoadLevel()
		{
			if (aiHelper == null)
			{
				throw new UnityException("aiHelper is null");
			}

			// SaveLevel builds the same key, so a saved level is read back here.
			var prefKey = this.uuid + "_level";
			var value = MHPlayerPrefs.GetPref(prefKey, aiHelper.GetDefaultLevel());
			SetLevel(value, false);
		}

		private void SaveLevel()
		{
			var prefKey = this.uuid + "_level";
			MHPlayerPrefs.SetPref(prefKey, _level);
		}

		public void SetGender(Gender gender)
		{
			if (_gender != gender)
			{
				var eve = new Jalbelio.Events.PrivateChannel.PropertyUpdate<Gender>();
				eve.oldValue = _gender;
				_gender = gender;
				eve.newValue = _gender;
				eve.name = "gender";
				myBus.Publish(eve);
			}
		}

		public Gender GetGender()
		{
			return _gender;
		}

		/// <summary>
		/// Clearing the bus also drops listeners that views attached to this player.
		/// </summary>
		private void OnDestroy()
		{
			// remove all listeners
			myBus.ClearAllEventListeners();
		}

		public override string ToString()
		{
			if (gameData == null)
			{
				// gameData is created in Init, so this only throws if it was set to null later.
				throw new UnityException("gameData is null");
			}

			return "Player " + _firstName + " with country id " + _country + " isLocal " + isLocalPlayer +
				" has score " + gameData.GetPlayerScore() + " and cards sent " + gameData.CardsSent;
		}
	}
}
