/*
 * Loads images into textures and sprites from two sources. Byte assets under Resources are decoded
 * fresh on each call. Files on disk are decoded once, and their sprites are kept in a static cache
 * keyed by path. Missing input gives null, with a warning for Resources paths.
 */
using System.Collections.Generic;
using UnityEngine;


public class ImageUtil {

	private static Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>();

    public static Sprite LoadSpriteFromBytes (string path, int width, int height) {
        TextAsset imageTextAsset = load(path);
        if (imageTextAsset != null) {
            TextureFormat tformat = TextureFormat.ARGB4444;
            Texture2D texture = new Texture2D(width, height, tformat, false);
            // LoadImage resizes the texture to the decoded image, so width and height only seed
            // it.
            texture.LoadImage(imageTextAsset.bytes);
            Sprite sprite = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f));
            return sprite;
        }

        Logger.Warn("No image found at " + path);
        return null;
    }

    public static Texture2D LoadTextureFromBytes (string path, int width, int height) {
        TextureFormat tformat = TextureFormat.ARGB4444;
        TextAsset imageTextAsset = load(path);
        if (imageTextAsset == null) {
            Logger.Warn("No image found at " + path);
            return null;
        }
        Texture2D texture = new Texture2D(width, height, tformat, false);
        texture.LoadImage(imageTextAsset.bytes);

        return texture;
    }

    private static TextAsset load (string path) {
        return Resources.Load (path, typeof(TextAsset)) as TextAsset;
    }
	
	public static Sprite LoadSpriteFromFile (string path) {
		// The cache is keyed by the exact path string, so a file changed on disk after its first
		// load is not reread. Missing files are not cached and are checked again on each call.
		if (cache.ContainsKey(path)) {
			return cache[path];
		}

		Texture2D texture = null;
		if (System.IO.File.Exists (path)) {
			TextureFormat tformat = TextureFormat.ARGB4444;
			byte[] fileData = System.IO.File.ReadAllBytes(path);
			// LoadImage replaces the 2x2 size with the image's own dimensions.
			texture = new Texture2D(2, 2, tformat, false);
			texture.LoadImage (fileData);
			Sprite sprite = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f));
			cache.Add(path, sprite);
			return sprite;
		}
		return null;
	}
}
