/*
 * Chooses shuffle models, an id plus a shuffle type, for games, and publishes itself as a provider
 * on Start. Public override fields take precedence in a fixed order: a positive forceShuffleId,
 * then a non-empty forcedShuffleType, then normal selection. Normal selection draws a type,
 * weighted per round by the distribution module or from intervals built for Tower, then asks
 * ShuffleIdDistribution for an id of that type, falling back to a uniform random id when none
 * comes back.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.MHRandom;
using UnityEngine;

public class ShuffleManager : LanmeLia {
	private ShuffleIdDistribution shuffleDistribution;
	private ShuffleIdTournamentDistributionMHModule distributionModule;
	/// <summary>
	/// Zero or below means no forced id.
	/// </summary>
	public int forceShuffleId = -1;
	public string forceScenario = string.Empty;
	public string forcedShuffleType = string.Empty;
	void Start () {
		base.Start ();
		shuffleDistribution = new ShuffleIdDistribution ();

		EventBus.Instance.Publish (new StickyChannel.ProviderRequestAsync<ShuffleManager> (this));
		Logger.Info("SFM create path for ShuffleIdDistribution");

	}

	void OnDestroy () {
		EventBus.Instance.RemoveAllListeners (this);
	}

	public ShuffleIdDistribution GetShuffleIdDistribution () {
		return shuffleDistribution;
	}

	public ShuffleModel GetRandomShuffleModel () {
		return new ShuffleModel(GenerateRandomShuffleId());
	}

	public ShuffleModel GetRandomShuffleModelForGame (int round, TournamentType tournamentType, int forcedRandomSeed = 0) {
		return GenerateRandomShuffleModelForGame (round, tournamentType, forcedRandomSeed);
	}
	
	private int GenerateRandomShuffleId () {
		if (forceShuffleId > 0) {
			return forceShuffleId;
		} else {
			// Random.Range with ints excludes the upper bound, so ids run from 1 to 65000.
			return UnityEngine.Random.Range (1, 65001); 
		}
	}

	private ShuffleModel GenerateRandomShuffleModelForGame (int round, TournamentType tournamentType, int forcedRandomSeed = 0) {

		// A forced id ignores round and tournament type: with a scenario the type is
		// Solvable_Easy, otherwise the single-argument constructor makes it FourK.
		if (forceShuffleId > 0) {
			if (!string.IsNullOrEmpty (forceScenario)) {
				return new ShuffleModel (forceShuffleId, ShuffleModel.ShuffleType.Solvable_Easy, forceScenario);
			} else {
				return new ShuffleModel (forceShuffleId);
			}
		}

		if (!string.IsNullOrEmpty (forcedShuffleType)) {

			return shuffleDistribution.GetRandomShuffleModel(ShuffleModel.GetShuffleTypeFromString(forcedShuffleType));

		}

		if (distributionModule == null) {
			distributionModule = LanmeLia.GetMHModule<ShuffleIdTournamentDistributionMHModule> ();
		}

		List<ShuffleWeight> shuffleWeights = null;
		ShuffleModel.ShuffleType shuffleType = ShuffleModel.ShuffleType.FourK;

		// Tower first picks between EasyNo4K and FourK with a 0 to 100 roll; shuffleWeights is
		// still null below, so this pick stands only when the distribution module is missing.
		if (tournamentType == TournamentType.Tower) {
			var intervals = shuffleDistribution.GetRandomIntervalsAutoBasedOnCount
					(new List<ShuffleModel.ShuffleType> { ShuffleModel.ShuffleType.EasyNo4K, ShuffleModel.ShuffleType.FourK});

			shuffleType = GetShuffleTypeForRandomWithChance(intervals, RandomUtils.Range(0, 100, forcedRandomSeed));

		} 

		if (distributionModule != null && shuffleWeights == null) {
			
			switch (tournamentType) {

				// Tower weights always use round 0, while other tournament types look up the given
				// round.
				case TournamentType.Tower:
				shuffleWeights = new List<ShuffleWeight> () {
					distributionModule.GetShuffleWeightForTypeAndRound (ShuffleModel.ShuffleType.FourK, 0),
					distributionModule.GetShuffleWeightForTypeAndRound (ShuffleModel.ShuffleType.EasyNo4K, 0),
					distributionModule.GetShuffleWeightForTypeAndRound (ShuffleModel.ShuffleType.HardNo4K, 0)
				};
				break;

				default:
				shuffleWeights = new List<ShuffleWeight> () {
					distributionModule.GetShuffleWeightForTypeAndRound (ShuffleModel.ShuffleType.FourK, round),
					distributionModule.GetShuffleWeightForTypeAndRound (ShuffleModel.ShuffleType.EasyNo4K, round),
					distributionModule.GetShuffleWeightForTypeAndRound (ShuffleModel.ShuffleType.HardNo4K, round)
				};
				break;
			}
		}
		
		if (shuffleWeights != null) {
			var weights = new List<ShuffleWeight> (shuffleWeights).ConvertAll(x => (IWeight) x);
			ShuffleWeight randomWeight = (ShuffleWeight) WeightUtils.GetRandomBasedOnWeight (weights, forcedRandomSeed);

			shuffleType = randomWeight.GetShuffleType ();
		}

		var shuffle = GetRandomShuffleIdOfType(shuffleType, forcedRandomSeed);
		int shuffleId = shuffle.GetValue();

		Logger.Info("Shuffle round: " + round + " type: " + shuffleType + " id: " + shuffleId);

		return shuffle;
	}

	/// <summary>
	/// Intervals are half-open: a roll matches when start &lt;= random &lt; end, so with keys
	/// {0,50} and {50,100} a roll of 50 picks the second type. A roll matching no key, or an empty
	/// dictionary, yields FourK.
	/// </summary>
	public ShuffleModel.ShuffleType GetShuffleTypeForRandomWithChance (Dictionary<int[], ShuffleModel.ShuffleType> intervals, int random) {

		foreach (var interval in intervals.Keys) {
			if (random >= interval[0] && random < interval[1]) {
				return intervals[interval];
			}
		}
			
		return ShuffleModel.ShuffleType.FourK;
	}

	public ShuffleModel GetRandomShuffleIdOfType (ShuffleModel.ShuffleType type, int seed = 0) {
		if (forceShuffleId > 0) {
			if (!string.IsNullOrEmpty (forceScenario)) {
				return new ShuffleModel (forceShuffleId, type, forceScenario);
			} else {
				return new ShuffleModel (forceShuffleId, type);
			}
		}

		if (!string.IsNullOrEmpty (forcedShuffleType)) {

			return shuffleDistribution.GetRandomShuffleModel(ShuffleModel.GetShuffleTypeFromString(forcedShuffleType));

		}

		ShuffleModel result = null;
		// Failures in the distribution are logged and treated like a null result, which is then
		// replaced by a random id carrying the requested type.
		try {
			result = shuffleDistribution.GetRandomShuffleModel(type, seed);
		} catch (Exception e) {
			Logger.Info ("SFM returning back-up random id!");
			Debug.LogException (e);
		}

		if (result == null) {
			result = new ShuffleModel(GenerateRandomShuffleId(), type);
		}

		return result;
	}

	public ShuffleModel GetRandomShuffleIdOfTypes (List<ShuffleModel.ShuffleType> types, int seed = 0) {
		if (forceShuffleId > 0) {
			if (!string.IsNullOrEmpty (forceScenario)) {
				// The forced-id path takes types[0], so the list must be non-empty here.
				return new ShuffleModel (forceShuffleId, types[0], forceScenario);
			} else {
				return new ShuffleModel (forceShuffleId, types[0]);
			}
		}

		if (!string.IsNullOrEmpty (forcedShuffleType)) {

			return shuffleDistribution.GetRandomShuffleModel(ShuffleModel.GetShuffleTypeFromString(forcedShuffleType));

		}

		// The type comes from a roll against intervals built from the list, then the id is drawn
		// with the same seed.
		int random = RandomUtils.Range(0, 100, seed);
		ShuffleModel.ShuffleType chosenType = GetShuffleTypeForRandomWithChance (shuffleDistribution.GetRandomIntervalsAutoBasedOnCount (types), random);

		var result = GetRandomShuffleIdOfType (chosenType, seed);
		if (result == null) {
			Debug.LogError ("No random shuffle id found for " + chosenType.ToString () + " - using random shuffle!");
			result = new ShuffleModel (GenerateRandomShuffleId (), chosenType);
		}

		return result;
	}
}
