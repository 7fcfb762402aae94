using System.Collections.Generic;

namespace AlraVex
{
	// This part of the player data is used only for
	// building the initial skeleton
	public class PlayerAutoHintStrategyOptions
	{
		// Use or not use magic power ups
		public bool useMagic;
		// Amount of magic power ups avail
		// For example set this to 0 to auto
		// use the avail magic power ups
		public int magicCount;

		// Dictionary with AI level=>chance for finding magic
		public Dictionary<int, int> aiLevelMagicChances;

		// Max count of operations that can be done with magic
		public int magicOperationsCount;

		// Max count of operations to do
		public int maxOperationCount;

		// Fixed ai level to use - override all computation
		public int fixedAiLevel;

		// The amount of extra magic operations if player auto clicks the jackpot
		// after looped 'clickjackpot' moves
		public int extraMagicOperationCount;

		// Ai level chances for the magic chosen after the jackpot+clickjackpot trick
		public List<int> extraMagicAiLevelChances;

		// true if deck gets reset at the end
		public bool resetDeckAtEnd;

		// The level of the player as computed by going 0-.. to get the best
		// cards out (this should be the real player's level)
		public int playerLevel;

		// Level modifier like in tournament
		public int levelModifier;

		// The random seed
		public int randomSeed;

		// Max count of reshuffles
		public int deckResetMaxCount = 4;

		// The type of shuffle that we're using
		public ShuffleModel shuffleModel;

		// Do extra moves
		public bool doExtraMoves;

		/// <summary>
		/// magicOperationsCount starts at 1; every other field keeps its type default until set,
		/// and deckResetMaxCount keeps its initializer of 4.
		/// </summary>
		public PlayerAutoHintStrategyOptions()
		{
			// Set here rather than by an initializer, so any object built through this constructor
			// allows one magic operation.
			magicOperationsCount = 1;
		}
	}
}
