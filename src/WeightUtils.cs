/*
 * Picks one entry from a weighted list using a seeded MHRandom. Each positive weight gets a band
 * of integers, one value is drawn between 0 and the total, and the first band found that contains
 * the value wins.
 */
using System.Collections.Generic;
using Jalbelio.Framework.MHRandom;
using UnityEngine;

public class WeightUtils
{
    public static IWeight GetRandomBasedOnWeight(List<IWeight> list, int seed = 0)
    {
		var ranges = new Dictionary<IWeight, int[]>();
		var totalWeight = 0;
		foreach (var w in list)
		{
			var weight = w.GetWeight();
			// Entries with zero or negative weight get no band, so they are logged and can never
			// be picked.
			if (weight <= 0)//probably blueprint
			{
				Logger.Warn("Ignoring " + w + " because no weight");
				continue;
			}
			// Bands are stacked end to end. For example, weights 3 and 5 give bands [0,3] and
			// [3,8], for a total of 8.
			ranges[w] = new[]{totalWeight, totalWeight + weight};
			totalWeight += weight;
		}

		var value = GetRandomIndex_MersenneTwister(0, totalWeight, seed);
		
		foreach (var w in ranges.Keys)
		{
			var vals = ranges[w];
			
			if (vals[0] <= value && value <= vals[1])
			{
				return w;
			}
		}
		Debug.LogError("GetRandomBasedOnWeight algorithm is flawed or weights are wrong");
        // Reached only when no band holds the drawn value, and the caller then receives null.
        return null;
    }

    private static int GetRandomIndex_UnityRandom(int min, int max, int seed)
    {
		return RandomUtils.Range(min, max, seed);
	}
    
    private static int GetRandomIndex_MersenneTwister(int min, int max, int seed)
    {
	    MHRandom r = new MHRandom(seed);
	    var val = r.Range(min, max);
		return val;
	}
}
