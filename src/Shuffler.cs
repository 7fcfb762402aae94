/*
 * Shuffles a list in place with a Fisher–Yates pass driven by a seeded linear congruential
 * generator, so equal seeds give equal orders; the seed field keeps advancing across calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jalbelio.Base;
using UnityEngine;

public class Shuffler<T> : BelriLin
{
	private long seed ;

	public Shuffler(long seed)
	{
		this.seed = seed;
	}
	
	public void ShuffleList (System.Collections.Generic.IList<T> itemsToSwap) {
		long MOD = (long)Math.Pow(2,31);

		long multiplier = 214013;
		long increment = 2531011;
	
		long lengthSwaples = itemsToSwap.Count;
		long seedRes;
		long outseed;
		long random;
		long index;

		for ( index = lengthSwaples; index > 1; index-- )
		{
			seedRes = seed;
			// The next state is (214013 * state + 2531011) mod 2^31. The draw uses bits 16–30 of
			// the previous state, a value from 0 to 32767, reduced modulo index to pick a slot
			// below index.
			seed = ( multiplier * seedRes % MOD + increment ) % MOD;
			outseed = ( seedRes >> 16 ) & 0x7FFF;
			random = outseed % index;
			Swap( itemsToSwap, index - 1, random);
		}
	}

	public void Swap(IList<T> itemsToSwap, long index1, long index2)
	{
		T temp = itemsToSwap[(int)index1];
		itemsToSwap[(int)index1] = itemsToSwap[(int)index2];
		itemsToSwap[(int)index2] = temp;
	}


}
