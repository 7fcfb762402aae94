/*
 * Recolors an optional Text and an optional Image together, using either one of three
 * inspector-set colors or any given color. A null target is skipped.
 */
using UnityEngine;
using UnityEngine.UI;


public class ChangeColor : Jalbelio.Base.LanmeLia {
	public Text 	toChangeText;
	public Image 	toChangeImage;

	public Color 	color1;
	public Color 	color2;
	public Color 	color3;

	public ChangeColor() {}

	public void ChangeToColor1() {
		ChangeToColor(color1);
	}

	public void ChangeToColor2() {
		ChangeToColor(color2);
	}

	public void ChangeToColor3() {
		ChangeToColor(color3);
	}

	public void ChangeToColor(Color newColor) {
		if (toChangeText != null) {
			toChangeText.color = newColor;
		}

		if (toChangeImage != null) {
			toChangeImage.color = newColor;
		}
	}
}
