/*
 * Builds square sprites whose side is resolution pixels and whose fill is a gradient between the
 * two colors, either a vertical ramp or a radial one. Each call makes a new texture.
 */
using UnityEngine;

public class GenerateGradient {
	private Color startColor;
	private Color endColor;
	private int resolution;

	public GenerateGradient (Color startColor, Color endColor, int resolution) {
		this.startColor = startColor;
		this.endColor = endColor;
		this.resolution = resolution;
	}

	public Sprite GenerateHorizontalGradient () {
		Texture2D texture = new Texture2D (resolution, resolution, TextureFormat.RGB24, true);
		texture.wrapMode = TextureWrapMode.Clamp;
		float div = 1F / resolution;
		for (int i = 0; i < texture.width; i++) {
			for (int j = 0; j < texture.height; j++) {
				// Sampling at pixel centres spreads the rows evenly: with resolution 4, j = 0..3
				// gives t = 0.125, 0.375, 0.625, 0.875, and j = 0 (nearest startColor) is written
				// to the top row.
				texture.SetPixel (i, texture.height - j - 1, Color.Lerp (startColor, endColor, (j + 0.5F) * div)); // quantizing results a flat color zone - little hack
			}
		}
		texture.Apply ();
		Sprite sprite = Sprite.Create (texture as Texture2D, new Rect (0, 0, texture.width, texture.height), new Vector2 (0.5F, 0.5F));
		return sprite;
	}

	public Sprite GenerateRadialGradient () {
		Texture2D texture = new Texture2D (resolution, resolution, TextureFormat.RGB24, true);
		texture.wrapMode = TextureWrapMode.Clamp;
		Vector2 center = new Vector2((float)texture.width / 2F, (float)texture.height / 2F);
		float rad = 2F;
		for (int j = 0; j < texture.width; j++) {
			for (int i = 0; i < texture.height; i++) {				
				float distance = Vector2.Distance(center, new Vector2(j, i));
				// t is 1 at the centre (endColor) and 0 at distance width/2 (startColor);
				// Color.Lerp clamps, so the corners past that radius stay startColor.
				float linearLerp = ((0.5F -(distance/texture.width)))*rad;
				texture.SetPixel (j, i, Color.Lerp (startColor, endColor, linearLerp));
			}
		}
		texture.Apply ();
		Sprite sprite = Sprite.Create (texture as Texture2D, new Rect (0, 0, texture.width, texture.height), new Vector2 (0.5F, 0.5F));
		return sprite;
	}
}
