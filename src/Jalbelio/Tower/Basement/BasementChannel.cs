/*
 * Defines the basement event messages as nested subclasses of BasementChannel, which itself
 * derives from GameEvent. Each nested type is one kind of message. Its public fields are the
 * payload and are set through its constructors. Types with no fields carry their meaning by type
 * alone. The code here only declares these payloads; it neither sends nor handles them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Events;

namespace Jalbelio.Tower.Basement
{
	/// <summary>
	/// Base of every nested message type below, so each of them is both a BasementChannel and a
	/// GameEvent.
	/// </summary>
	public class BasementChannel : GameEvent
	{
		public class NewBestFloorReached : BasementChannel
		{
			public int newFloorReached;

			public NewBestFloorReached(int newFloorReached)
			{
				this.newFloorReached = newFloorReached;
			}
		}

		public class InventoryPopupOpened : BasementChannel
		{
			public BasementPlayerStorage.InventoryItem itemType;
			/// <summary>
			/// Starts as true from this initializer. The one-argument constructor leaves it so, and
			/// only the two-argument form can set it to false.
			/// </summary>
			public bool sendTrackingEvent = true;

			public InventoryPopupOpened(BasementPlayerStorage.InventoryItem itemType)
			{
				this.itemType = itemType;
			}

			public InventoryPopupOpened(BasementPlayerStorage.InventoryItem itemType, bool sendTrackingEvent)
			{
				this.itemType = itemType;
				this.sendTrackingEvent = sendTrackingEvent;
			}
		}

		public class ScrapsInfoPopupOpened : BasementChannel
		{
		}

		public class ScrapsStartOverFlow : BasementChannel
		{
			public bool unusedScraps;
			public bool hoardingScraps;

			public ScrapsStartOverFlow(bool unusedScraps, bool hoardingScraps)
			{
				this.unusedScraps = unusedScraps;
				this.hoardingScraps = hoardingScraps;
			}
		}

		public class LightCardAnimationStart : BasementChannel
		{
		}

		public class LightCardAnimationFinished : BasementChannel
		{
		}

		public class LightCardObjectAnimationStart : BasementChannel
		{
			public BoardV2.LightCard card;

			public LightCardObjectAnimationStart(BoardV2.LightCard card)
			{
				this.card = card;
			}
		}

		public class LightCardObjectAnimationEnd : BasementChannel
		{
			public BoardV2.LightCard card;

			public LightCardObjectAnimationEnd(BoardV2.LightCard card)
			{
				this.card = card;
			}
		}

		public class GeneratorFixed : BasementChannel
		{
		}

		public class UpdatePowerVisually : BasementChannel
		{
			public bool animated;

			public UpdatePowerVisually(bool animated)
			{
				this.animated = animated;
			}
		}

		public class PowerValueUpdated : BasementChannel
		{
			/// <summary>
			/// Both value-update messages take the old value before the new one in their
			/// constructors; the assignment order inside those constructors has no effect.
			/// </summary>
			public int oldValue;
			public int newValue;

			public PowerValueUpdated(int oldValue, int newValue)
			{
				this.newValue = newValue;
				this.oldValue = oldValue;
			}
		}

		public class ScrapsValueUpdated : BasementChannel
		{
			public int oldValue;
			public int newValue;

			public ScrapsValueUpdated(int oldValue, int newValue)
			{
				this.newValue = newValue;
				this.oldValue = oldValue;
			}
		}

		public class PrepareForScrapsPayoutAnimation : BasementChannel
		{
		}

		public class PlayScrapsPayoutAnimation : BasementChannel
		{
		}

		public class BoardBatteryAnimationFinished : BasementChannel
		{
		}

		public class UpdatePowerFromCharger : BasementChannel
		{
		}

		public class RestorePlayerPower : BasementChannel
		{
			public IEndGameResult gameResult;
			/// <summary>
			/// The constructor takes the callback first and the result second, the reverse of the
			/// field order.
			/// </summary>
			public Action callback;

			public RestorePlayerPower(Action callback, IEndGameResult gameResult)
			{
				this.gameResult = gameResult;
				this.callback = callback;
			}
		}

		public class UpgradeChosen : BasementChannel
		{
			public BasementPlayerStorage.InventoryItem itemToUpgrade;
			public bool secondTier;
			public int generatorParts;
			/// <summary>
			/// Holds the list object passed in, not a copy, so later changes the sender makes to
			/// that list show up here.
			/// </summary>
			public List<BasementPlayerStorage.InventoryItem> cappedItems;
			/// <summary>
			/// Shows which constructor built the message. It is false for a chosen item upgrade. It
			/// is true for the point-bonus form, which sets secondTier to false and leaves
			/// itemToUpgrade at its type's default value.
			/// </summary>
			public bool pointBonus;

			public UpgradeChosen(BasementPlayerStorage.InventoryItem itemToUpgrade, bool secondTier, int generatorParts, List<BasementPlayerStorage.InventoryItem> cappedItems)
			{
				pointBonus = false;
				this.itemToUpgrade = itemToUpgrade;
				this.secondTier = secondTier;
				this.generatorParts = generatorParts;
				this.cappedItems = cappedItems;
			}

			public UpgradeChosen(int generatorParts, List<BasementPlayerStorage.InventoryItem> cappedItems)
			{
				pointBonus = true;
				secondTier = false;
				this.generatorParts = generatorParts;
				this.cappedItems = cappedItems;
			}
		}

		public class StartBasementTransition : BasementChannel
		{
			/// <summary>
			/// The parameterless constructor sets this to true, so callers must pass false
			/// explicitly for the other direction.
			/// </summary>
			public bool toBasement;

			public StartBasementTransition()
			{
				toBasement = true;
			}

			public StartBasementTransition(bool toBasement)
			{
				this.toBasement = toBasement;
			}
		}

		public class ForceInitLightCard : BasementChannel
		{
			public BoardV2.LightCard lightCard;

			public ForceInitLightCard(BoardV2.LightCard lightCard)
			{
				this.lightCard = lightCard;
			}
		}

		public class PowerTutorialFinished : BasementChannel
		{
		}
	}
}
