/*
 * Declares the FtueChannel events that report first-time-user-experience progress on the EventBus,
 * and an FtueMHModule that picks a storage backend at app start. The events carry step updates as
 * old and new values under a progress key, completion, v2 step numbers, a practice-closed signal
 * and a named completed step. On AtStartApp the module builds an IFtueStorage from its storageId
 * property and, when enabled, publishes it as a sticky async provider for others to request.
 */
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.Tower;
using System;
using UnityEngine;

namespace Jalbelio.Framework.FTUE
{
	public class FtueChannel : GameEvent
	{
		public string channelName = "FtueChannel";

		public class FtueStepUpdated : FtueChannel
		{
			/// <summary>
			/// isFromOverwrite defaults to false when the caller omits it.
			/// </summary>
			public FtueStepUpdated(string progressKey, int oldValue, int newValue, bool isFromOverwrite = false)
			{
				this.progressKey = progressKey;
				this.oldValue = oldValue;
				this.newValue = newValue;
				this.isFromOverwrite = isFromOverwrite;
			}

			public string progressKey { get; protected set; }
			public int oldValue { get; protected set; }
			public int newValue { get; protected set; }
			public bool isFromOverwrite { get; protected set; }
		}

		public class FtueFinished : FtueChannel
		{
			public FtueFinished(string progressKey)
			{
				this.progressKey = progressKey;
			}

			public string progressKey { get; protected set; }
		}

		public class FtueV2Step : FtueChannel
		{
			/// <summary>
			/// eventNumber defaults to 0 when omitted.
			/// </summary>
			public FtueV2Step(int gameNumber, FtueV2EventType eventType, int eventNumber = 0)
			{
				this.gameNumber = gameNumber;
				this.eventType = eventType;
				this.eventNumber = eventNumber;
			}

			public int gameNumber { get; private set; }
			public FtueV2EventType eventType { get; private set; }
			public int eventNumber { get; private set; }
		}

		public class AfterPracticeClosed : FtueChannel
		{

		}

		public class FtueStepComplete : FtueChannel
		{
			public string step;

			public FtueStepComplete(string step)
			{
				this.step = step;
			}

		}
	}

	[System.Serializable]
	public class FtueMHModule : MHModule
	{
		[NonSerialized]
		protected IFtueStorage storage = null;

		/// <summary>
		/// Only "default" and "tower" are accepted by AtStartApp; any other value throws there.
		/// </summary>
		public MHModuleProperty storageId = new MHModuleProperty("storageId", "default");
		public MHModuleProperty ftue_v2_enabled = new MHModuleProperty("ftue_v2_enabled", true);
		public MHModuleProperty first_game_fixed_shuffle_id = new MHModuleProperty("first_game_fixed_shuffle_id", 5323);
		public MHModuleProperty ai_use_magic_in_first_game = new MHModuleProperty("ai_use_magic_in_first_game", false);
		public MHModuleProperty ftue_finished_reward = new MHModuleProperty("ftue_finished_reward", 0);

		/// <summary>
		/// "default" maps to FtueStorageDefaultMobile and "tower" to FtueStorageTower; "instant"
		/// and unknown ids throw a UnityException, which stops the module's start.
		/// </summary>
		public override void AtStartApp()
		{
			switch (storageId.AsString)
			{
				case "default":
					storage = new FtueStorageDefaultMobile();
					break;
				case "tower":
					storage = new FtueStorageTower();
					break;
				case "instant":
					throw new UnityException("instant FTUE storage no longer supported");
				default:
					throw new UnityException("FTUEMHModule doesnot know about " + storageId.AsString);
			}

			// The storage is built even when the module is disabled, but it is published to
			// IFtueStorage requesters only when enabled is true.
			if (storage != null && enabled.AsBool)
			{
				EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<IFtueStorage>(storage));
			}
		}
	}
}
