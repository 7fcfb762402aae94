/*
 * Toggles a wallpaper's two optional layer objects: DisableFrontLayer hides only the front layer,
 * and Reset activates both. Null layers are skipped.
 */
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.Tower
{
	public class TowerWallpaperItem : LanmeLia
	{
		public GameObject backLayer;
		public GameObject frontLayer;

		public void DisableFrontLayer()
		{
			if (frontLayer != null && frontLayer.activeSelf)
			{	
				frontLayer.SetActive(false);
			}
		}
		public void Reset()
		{
			if (backLayer != null && !backLayer.activeSelf)
			{
				backLayer.SetActive(true);
			}
			if (frontLayer != null && !frontLayer.activeSelf)
			{
				frontLayer.SetActive(true);
			}
		}
	}
}
