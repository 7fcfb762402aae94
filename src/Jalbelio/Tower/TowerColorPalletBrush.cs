/*
 * Tints UI images with one palette colour: Apply(TowerColorPalette) looks up the colour chosen by
 * whatColor, and Apply(Color) sets it on every listed Image and RawImage.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower
{
	public class TowerColorPalletBrush : Jalbelio.Base.LanmeLia
	{
		public ColorPallete whatColor;
		public Image[] applyToImage;
		public RawImage[] applyToRaw;

		public void Apply(TowerColorPalette palette){
			Apply(palette.GetByPalette(whatColor));
		}

		public void Apply(Color color){
			// An empty array falls back to this GameObject's own Image or RawImage, stored so
			// later calls reuse it.
			if (applyToImage.Length == 0) {
				Image img = GetComponent<Image> ();
				if (img != null) {
					applyToImage = new Image[]{img};
				}
			}

			if (applyToRaw.Length == 0) {
				RawImage img = GetComponent<RawImage> ();
				if (img != null) {
					applyToRaw = new RawImage[]{img};
				}
			}
			
			foreach(Image img in applyToImage){
				img.color = color;
			}
			foreach(RawImage img in applyToRaw){
				img.color = color;
			}
		}
	}
}
