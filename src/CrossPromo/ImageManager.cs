/*
 * Caches remote images on disk, each file named by a hash the caller supplies. Download first
 * tries the cached file as a sprite. If the file is missing or unusable, it deletes it and
 * downloads the image with a coroutine on the inherited mono, retrying once after a random 2–4
 * second wait. The callback runs only once an image is usable. Every requested hash is recorded,
 * so cleanup can remove cached files this instance never asked for.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Jalbelio.Base;

namespace CrossPromo {
	
	public class ImageManager : BelriLin {
		
		
		/// <summary>
		/// Holds every hash requested through this instance, including ones whose download fails.
		/// cleanup keeps exactly these files.
		/// </summary>
		public List<string> downloadedImages = new List<string>();
		
		public ImageManager(){
		}
		
		public delegate void Callback();
		
		/// <summary>
		/// The callback runs synchronously on a cache hit, later after a successful download, and
		/// never if both download attempts fail.
		/// </summary>
		public void Download (string imageURL, string fileHash, Callback callback)
		{
			
			downloadedImages.Add(fileHash);
			
			if (FileExists(fileHash)) {
				//load
				var sprite = ImageUtil.LoadSpriteFromFile(expandImageHash(fileHash));
				if (sprite != null) {
					// A sprite with zero width or height counts as broken and is re-downloaded.
					if (sprite.rect.width != 0) {
						if (sprite.rect.height != 0) {
							Log ("Successful load from cache " + imageURL);
							callback();
							return;
						}
					}
				}
				Log ("Failed load from cache " + imageURL + ". Deleting this from cache!");
				File.Delete(getFileDir() + "/" + fileHash);
			}
			
			mono.StartCoroutine(DownloadRoutine(imageURL, fileHash, callback));
		}
		
		private IEnumerator DownloadRoutine(string imageURL, string fileHash, Callback callback)
		{
			WWW www = new WWW(imageURL);
			
			// Wait until the download is done
			yield return www;
			
			if (AssertAndSaveImage (www, fileHash, callback)) {
				yield break;
			} else { //If we fail the first time - wait a bit and retry
				Log ("Image " + imageURL + " failed, retry in 2-4seconds");
				yield return new WaitForSeconds(Random.Range(2.0f, 4f));
				www = new WWW(imageURL);
				
				// Wait until the download is done
				yield return www;
				
				AssertAndSaveImage (www, fileHash, callback);
			}
			
		}

		/// <summary>
		/// Writes the bytes to disk, then checks them. When a Content-Length header exists it must
		/// equal bytesDownloaded, and the file must load as a sprite; otherwise the file is deleted
		/// and false triggers the retry. An exception thrown by the callback is only logged, and
		/// true is still returned, so there is no retry.
		/// </summary>
		protected bool AssertAndSaveImage (WWW www, string fileHash, Callback callback)
		{
			try {
				if (!string.IsNullOrEmpty (www.error)) {
					Bugsnag.ClearTab ("webrequest");
					Bugsnag.AddToTab ("webrequest", "url", www.url);
					Bugsnag.AddToTab ("webrequest", "error", www.error);
					Debug.LogError ("ImageManager download failed!");
					return false;
				}
				var expandedFileName = expandImageHash(fileHash);
				File.WriteAllBytes(expandedFileName, www.bytes);
				var sprite = ImageUtil.LoadSpriteFromFile(expandedFileName);
				
				var contentLengthHeader = GetContentLengthHeader(www.responseHeaders);
				
				if (www.responseHeaders.ContainsKey (contentLengthHeader)) {
					
					int contentLength = 0;
					
					// A value that cannot be parsed leaves 0, which mismatches any non-empty
					// download and so counts as incomplete.
					int.TryParse(www.responseHeaders[contentLengthHeader], out contentLength);
					
					if (contentLength != www.bytesDownloaded) {
						Debug.LogError ("The image is not fully downloaded - " + contentLength + " vs " + www.bytesDownloaded);
						File.Delete(expandedFileName);
						return false;
					}
					
					Log ("Image is fully downloaded " + www.url);
				}else {
					Debug.LogWarning ("ImageManager Request w/o Content-Length response header.");
				}
				
				if (sprite == null) {
					Debug.LogError ("ImageManager Cannot create a sprite from the downloaded image");
					File.Delete(expandedFileName);
					return false;
				}
				
				Log ("Image is OK as sprite " + www.url);
				
			} catch (System.Exception e) {
				Debug.LogException (e);
				return false;
			}
			
			try {
				callback ();
			} catch (System.Exception e) {
				Debug.LogException (e);
			}
			return true;
		}
		
		/// <summary>
		/// Matches header names regardless of case and surrounding spaces and returns the original
		/// key. If several match, the last one wins. With no match the result is empty, ContainsKey
		/// fails and only a warning is logged.
		/// </summary>
		protected string GetContentLengthHeader(Dictionary<string, string> headers) {

			var result = string.Empty;
			
			foreach (var key in headers.Keys) {
				switch (key.Trim().ToLower()) {
				case "content-length":
				case "content length":
				case "contentlength":
					result = key;
					break;
				}
			}
			return result;
		}
		
		public void cleanup(){
			
			foreach (var fileUrls in Directory.GetFiles(getFileDir())) {
				
				// Strips the directory and separator so the bare file name can be compared with
				// the recorded hashes.
				var file = fileUrls.Substring(getFileDir().Length + 1);
                
				
				if (!downloadedImages.Contains(file)) {
					File.Delete(fileUrls);
					Logger.Info("MHXP Deleted file: " + file);
				}
			}
		}
		
		public string expandImageHash(string imageHash) {
			
			return getFileDir () + "/" + imageHash;
		}
		
		public bool FileExists(string imageHash) {
			
			return File.Exists (getFileDir () + "/" + imageHash);
		}
		
		/// <summary>
		/// Creates the directory on demand, so every path helper can rely on it existing.
		/// </summary>
		private string getFileDir() {
            var path = StoragePath.persistentDataPath + "/mhxp/images";
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }
            return path;
        }
		
	}
	
}
