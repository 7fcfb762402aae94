/*
 * Stores the raw cross-promotion response as a single UTF-8 file, data.json, in an mhxp folder
 * under the persistent data path. Failures are logged, never thrown, and Get returns null when the
 * file is missing or unreadable.
 */
using UnityEngine;
using System.Text;
using System.IO;

namespace CrossPromo {
	public class JsonManager {
		
		public JsonManager(){
		}
		
		public static void Save(string content) {
			try {
                // Deleting first matters because OpenOrCreate does not truncate: shorter content
                // written over an existing file would keep its trailing bytes.
                Delete();
                Directory.CreateDirectory (StoragePath.persistentDataPath + "/mhxp");
				var fs = File.Open(StoragePath.persistentDataPath + "/mhxp/data.json", FileMode.OpenOrCreate);
				// GetBytes writes no byte-order mark, even with the true flag.
				var info = new UTF8Encoding(true).GetBytes(content);
				fs.Write(info, 0, info.Length);
				fs.Close();
			}catch(System.Exception e) {
				Logger.Error ("Failed to save data at " + StoragePath.persistentDataPath + "/mhxp/data.json. " + e.Message);
			}
		}
		public static string Get() {
			try {
                if (File.Exists (StoragePath.persistentDataPath + "/mhxp/data.json")) {
					var sr = new StreamReader(StoragePath.persistentDataPath + "/mhxp/data.json");
                    var s = sr.ReadToEnd();
                    sr.Close();
					return s;
                }
            }catch(System.Exception e){
				Logger.Error ("Failed to read data at " + StoragePath.persistentDataPath + "/mhxp/data.json. " + e.Message);
			}
			return null;
		}
		public static void Delete() {
			try {
				if (File.Exists(StoragePath.persistentDataPath + "/mhxp/data.json")) {
					File.Delete(StoragePath.persistentDataPath + "/mhxp/data.json");
				}
			}catch(System.Exception e){
				Logger.Error ("Failed to delete data at " + StoragePath.persistentDataPath + "/mhxp/data.json. " + e.Message);
			}
		}

	}
}
