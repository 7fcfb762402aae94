/*
 * An abstract store for a player's tower progress: scores, rounds, streaks, usage totals, shuffle
 * choice and seed, each a get/set property supplied by a subclass. It adds a derived lifetime sum
 * and helpers for the seed.
 */
using Jalbelio.Base;
using Jalbelio.CIL;

public abstract class PlayerStorageTowerBase : BelriLin
{
	// Storage version must be here in this class because
	// we need to get it before updating the values.
	public abstract int TowerStorageVersion { get; set; }

	/// <summary>
	/// This appears in UI, will be overwritten from cache when board is Done loading
	/// </summary>
	public abstract long ScoreCurrentMemory { get; set; }

	/// <summary>
	/// The cache is the saved score that board ready copies back into ScoreCurrentMemory, and
	/// finishing a game writes it.
	/// </summary>
	public abstract long ScoreCurrentCache { get; set; }

	public abstract long ScoreAllTimeHigh { get; set; }
	public abstract bool HallOfFameTournament { get; set; }
	public abstract long ScoreLifetimeSumCache { get; set; }
	public abstract int RankAllTimeHigh { get; set; }
	public abstract int RoundCurrent { get; set; }
	public abstract int ScoreMultiplier { get; set; }
	public abstract int RoundStarted { get; set; }
	public abstract int TowerSeed { get; set; }
	public abstract int RoundAllTimeHigh { get; set; }
	public abstract long ScoreThisRound { get; set; }
	public abstract int MaxScoreMultiplier { get; set; }
	public abstract int TotalFloors { get; set; }
	public abstract int TotalMagicUsed { get; set; }
	public abstract int TotalUndoUsed { get; set; }
	public abstract int TotalRoundsPlayed { get; set; }
	public abstract int TotalGaveUp { get; set; }
	public abstract int TotalUnlockedItems { get; set; }
	public abstract int ShuffleID { get; set; }
	public abstract ShuffleModel.ShuffleType ShuffleType { get; set; }
	public abstract int CurrentWinStreak { get; set; }
	public abstract int BestWinStreak { get; set; }
	public abstract int CurrentLoseStreak { get; set; }
	public abstract int BestLoseStreak { get; set; }
	/// <summary>
	/// Subclasses compare a local document with a server document to decide whether local stats are
	/// reset.
	/// </summary>
	public abstract bool ShouldResetLocalStats(CILDocument localDocument, CILDocument serverDocument);
	public abstract bool RateUsSeenByClient { get; set; }
	public abstract int TotalReshuffleUsed { get; set; }

	protected PlayerStorageTowerBase() { }

	/// <summary>
	/// For example, a cached sum of 1,000 plus 120 earned this round gives 1,120 while the round is
	/// in play.
	/// </summary>
	public long ScoreLifetimeSumMemory { get { return ScoreLifetimeSumCache + ScoreThisRound; } }

	public virtual int GetNewTowerSeed()
	{
		// The integer overload of UnityEngine.Random.Range excludes its maximum, so seeds fall
		// between 1 and 499,999.
		return UnityEngine.Random.Range(1, 500000);
	}

	/// <summary>
	/// This always returns -1.
	/// </summary>
	public static int OverrideTowerSeed()
	{
		// Return < 0 for no override
		return -1;
	}
}
