/*
 * On Start, when cleanCacheAtStart is set (true by default), deletes all LeanLoader cache entries.
 */
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.LeanLoaderCleaner
{
	public class LeanLoaderCacheCleaner : LanmeLia {
	
		public bool cleanCacheAtStart = true;
	
	
		private void Start() {
		    if (cleanCacheAtStart) {
		        LeanLoader.deleteCacheAll();
		    }	
		}	
	}
}
