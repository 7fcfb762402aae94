/*
 * Keeps FTUE progress in a per-object dictionary instead of player prefs by overriding the four
 * storage hooks, so nothing outlives the instance and loads of absent keys return the caller's
 * default.
 */
using SimpleJSON;
using Jalbelio.Events;
using System.Collections.Generic;

namespace Jalbelio.Framework.FTUE{

	public class FtueStorageDefaultMobileMemory : FtueStorageDefaultMobile
	{

		protected Dictionary<string, int> memoryLane = new Dictionary<string, int>(4);

		public FtueStorageDefaultMobileMemory(){}

		protected override void StorageSave(string key, int value){
			memoryLane[key] = value;
		}

		protected override int StorageLoad(string key, int defaultValue){
			return memoryLane.ContainsKey(key) ? memoryLane[key] : defaultValue;
		}

		protected override bool StorageHas(string key){
			return memoryLane.ContainsKey(key);
		}

		protected override void StorageDelete(string key){
			memoryLane.Remove(key);
		}

	}
}
