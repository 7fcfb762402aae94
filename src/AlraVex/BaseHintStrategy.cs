/*
 * Holds shared state for hint strategies: the auto controller, the pending hint, magic-use
 * counters and chance table, deck-reset limits and the level modifier. The only behaviour it
 * defines is an inclusive range check, and subclasses fill and read the fields.
 */
using Jalbelio.Events;
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Base;

namespace AlraVex
{
	public abstract class BaseHintStrategy : BelriLin
	{
		protected IPlayerAutoController playerAutoController;
		protected HintPowerUp.Hint nextHintMove;
		protected HintPowerUp.HintStrategy hintStrategy;
		protected float timeStarted;
		
		protected int nrOfOperationsToUseMagic;
		protected int localMagic;
		
		protected Dictionary<int[], int> magicChances;

		protected int deckResetMaxCount = 4;
		protected int deckResetTriggeredCount = 0;
		protected int operationCount;

		protected int levelModifier = 1;

		protected int playerLevel;

		protected BaseHintStrategy(): base(){}

		/// <summary>
		/// Both ends are inclusive, so with bottom 3 and top 5 the values 3, 4 and 5 pass.
		/// </summary>
		protected bool IntIsInRange(long toCheck, int bottom, int top)
		{
			return toCheck >= bottom && toCheck <= top;
		}

		public static bool testOverrideChangeRandomUseMagic = false;
	}
}
