/*
 * Declares the debug channel's event types as nested subclasses of DebugChannel, so each one is a
 * GameEvent whose public members are set by the publisher. Most are data holders with a single int
 * value, or have no fields at all. GetAllFunctions carries a callback that expects a
 * name-to-action map; DebugModalVM publishes it with its AtAllFunctions handler. AILevel derives a
 * total from three parts.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;


namespace Jalbelio.Events{
	public class DebugChannel : GameEvent{

		/// <summary>
		/// An instance field, so every nested event inherits the "DebugChannel" value.
		/// </summary>
		public string channelName = "DebugChannel";

		public class EnabledMenu : DebugChannel
		{
			public EnabledMenu ()
	{
	}
		}

		public class DisabledMenu : DebugChannel
		{
			public DisabledMenu ()
			{
			}
		}
			
		public class PublishedEvent : DebugChannel
		{
			public string eventName{ get; set; }
			public PublishedEvent ()
			{
			}
		}
			
		public class CrossPromoParams : DebugChannel

		{
			public int hasFacebook {
				get;
				set;
			}
			
			public int magicQty {
				get;
				set;
			}
			
			public int diamondsQty {
				get;
				set;
			}
			
			public int aiLevel {
				get;
				set;
			}
			
			public int payingStatus {
				get;
				set;
			}
			
			public int deviceType {
				get;
				set;
			}
			
			public int lifetime {
				get;
				set;
			}
			public CrossPromoParams ()
			{
			}
		}
		public class ShuffleModelData : DebugChannel
		{
			public ShuffleModel value {
				get;
				set;
			}

			public ShuffleModelData ()
			{
			}
		}

		public class MagicBalance : DebugChannel
		{
			public int value {
				get;
				set;
			}

			public MagicBalance ()
			{
			}
		}

        public class DailyCooldown : DebugChannel
        {
            public int value
            {
                get;
                set;
            }

            public DailyCooldown()
            {
            }
        }

        public class Lifetime : DebugChannel
		{
			public int value {
				get;
				set;
			}

			public Lifetime ()
			{
			}
		}

		public class NumPlayedGames : DebugChannel
		{
			public int value {
				get;
				set;
			}

			public NumPlayedGames ()
			{
			}
		}

		public class FTUEStep : DebugChannel
		{
			public int value {
				get;
				set;
			}

			public FTUEStep ()
			{
			}
		}

		public class TournamentWins : DebugChannel
		{
			public int value {
				get;
				set;
			}

			public TournamentWins ()
			{
			}
		}

		public class TournamentsPlayed : DebugChannel
		{
			public int value {
				get;
				set;
			}

			public TournamentsPlayed ()
			{
			}
		}

		public class CurrentModal : DebugChannel
		{
			public string modalName { get; set; }
			/// <summary>
			/// Nullable, so a publisher can leave toggle unset as well as true or false.
			/// </summary>
			public bool? toggle { get; set; }
			public CurrentModal ()
			{
			}
		}
		
		/// <summary>
		/// Carries both a plain function and functionWithParam; nothing here requires either one to
		/// be set.
		/// </summary>
		public class AddDebugFunction : DebugChannel
		{
			public string name {
				get;
				set;
			}

			public UnityAction function{ get; set; }

            public UnityAction<string> functionWithParam { get; set; }

		}

        public class AddDebugFunctionWithParam : DebugChannel
        {
            public string name
            {
                get;
                set;
            }

            public UnityAction<string> functionWithParam { get; set; }
            /// <summary>
            /// The default string that goes with functionWithParam.
            /// </summary>
            public string defaultParamvalue { get; set; }

        }

        public class ShowVolumeButton : DebugChannel
		{
		}
		
		public class RemoveDebugFunction : DebugChannel
		{
			public string name {
				get;
				set;
			}
		}
		
		/// <summary>
		/// Carries a name field, just like RemoveDebugFunction.
		/// </summary>
		public class ClearAllDebugFunctions : DebugChannel
		{
			public string name {
				get;
				set;
			}
		}
		
		public class GetAllFunctions : DebugChannel
		{
            /// <summary>
            /// The callback is fixed at construction; the private setter stops it being replaced
            /// later.
            /// </summary>
            public GetAllFunctions(Action<Dictionary<string, UnityAction>> callback)
			{
				this.callback = callback;
			}
            public Action<Dictionary<string, UnityAction>> callback { get; private set; }
		}

		public class TriggerMagicHint : DebugChannel
		{
			
		}

		public class TowerSeed : DebugChannel
		{
			public int towerSeed;

			/// <summary>
			/// The seed is given at construction and kept in a public field.
			/// </summary>
			public TowerSeed(int towerSeed)
			{
				this.towerSeed = towerSeed;
			}
		}
		
		public class AILevel : DebugChannel
		{
			public int baseValue = 0;
			public int roundModifier = 0;
			public int dynamicModifier = 0;

			public AILevel(int baseValue, int roundModifier, int dynamicModifier)
			{
				this.baseValue = baseValue;
				this.roundModifier = roundModifier;
				this.dynamicModifier = dynamicModifier;
			}

            /// <summary>
            /// Recomputed on each read from the public, mutable fields. Example: base 3, round 1
            /// and dynamic -2 give a total of 2.
            /// </summary>
            public int total
            {
                get
                {
                    return baseValue + roundModifier + dynamicModifier;
                }
            }
		}

		public class CloseDetectiveMagicModal : DebugChannel
		{
		}
	}
}
