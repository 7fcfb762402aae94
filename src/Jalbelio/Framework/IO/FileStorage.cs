using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Jalbelio.Base;
using Frankfort.Threading;
using UnityEngine;
using System.Threading;

namespace Jalbelio.Framework.IO {
	/// <summary>
	/// The enum storing the serialization type.
	/// </summary>
	public enum Encoding
	{
		/// <summary>
		/// A binary serialization.
		/// </summary>
		Binary = 0,

		/// <summary>
		/// A json serialization.
		/// </summary>
		Json = 1
	}

	/// <summary>
	/// Base class for a singleton file storage.
	/// </summary>
	public abstract class FileStorage<T> : BelriLin {

		/// <summary>
		/// Abstract method to set the proprer name for the serialized file.
		/// </summary>
		/// <returns>The key.</returns>
		protected abstract string GetKey();

		/// <summary>
		/// File path of the serialized data on disk. It is set in the constructor.
		/// </summary>
		private string filePath= string.Empty;

        /// <summary>
        /// Backup file path of the serialized data on disk. It is set in the constructor.
        /// </summary>
        private string backupFilePath= string.Empty;

        /// <summary>
        /// This exists to prevent saving simulatneously to the same file. This is needed for making secure backups.
        /// </summary>
        private System.Object savingAlreadyRunning = new System.Object();

		/// <summary>
		/// Chosen once in the constructor and used by every save and load, so the files on disk are
		/// only readable with the same encoding.
		/// </summary>
		private Encoding encoding;

		/// <summary>
		/// Initializes a new instance of the <see cref="Jalbelio.Framework.IO.FileStorage`1[`0]"/> class.
		/// </summary>
		public FileStorage() {
			// Encoding must be set before Migrate runs, because Migrate picks its branch from it.
			this.encoding = Encoding.Json;
			// Paths must exist before Migrate, which writes straight to filePath.
			SetFilePaths();
			Migrate();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Jalbelio.Framework.IO.FileStorage`1[`0]"/> class.
		/// </summary>
		public FileStorage(Encoding encoding) {
			this.encoding = encoding;
			SetFilePaths();
			Migrate();
		}

		/// <summary>
		/// Sets the default local file path of the serialized data on disk.
		/// </summary>
		protected void SetFilePaths() {
			// Main data file, for example a key "settings" gives "settings.dat" under the
			// persistent data folder.
			this.filePath = Path.Combine(StoragePath.persistentDataPath,  GetKey() + ".dat");
			// Same key with ".bck" holds the copy kept by CreateBackUp and read by LoadFile when
			// the main file fails.
			this.backupFilePath = Path.Combine(StoragePath.persistentDataPath,  GetKey() + ".bck");
		}

        /// <summary>
        /// Moves data stored in preferences under GetKey() into the file, then deletes the
        /// preference. Returns false when there is nothing to move or the move threw.
        /// </summary>
        protected bool Migrate() {

			// Concatenating with "" turns a null result into an empty string, so the check below
			// covers both.
			string migrateString = "" + MHPlayerPrefs.GetPref(GetKey(),string.Empty);
			if( string.IsNullOrEmpty(migrateString))
				return false;
			
			switch(encoding)
			{
				// For Json storage the stored text is written to the file as is, with no parsing.
				case Encoding.Json:		// legacy json based serialization
				{
					try {
						SaveFileMainThread(migrateString);
						// The preference is removed only after the write call returns, so a throw
						// keeps it for the next attempt.
						MHPlayerPrefs.DeletePref(GetKey());
						MHPlayerPrefs.Save();
					}
					catch(Exception e) {
						UnityEngine.Debug.LogException(e);
						return false;
					}
					break;
				}
				// For Binary storage the stored text is parsed as JSON and then written again in
				// binary form.
				case Encoding.Binary:	// legacy json based serialization	
				{
					try {
						T t = JsonUtility.FromJson<T>(migrateString);
						SaveFileMainThread(t);
						MHPlayerPrefs.DeletePref(GetKey());
						MHPlayerPrefs.Save();
					}
					catch(Exception e) {
						UnityEngine.Debug.LogException(e);
						return false;
					}
					break;
				}
				default:
					throw new NotImplementedException(encoding + " encoding not supported!");
			}

			return true;
		}

        /// <summary>
        /// Saves the file synchronously to the device.
        /// </summary>
		/// <param name="obj">Object which should be saved.</param>
		private void SaveFileMainThread(T obj) {
			// Errors are reported and logged, then rethrown so callers can tell that the save
			// failed.
			try {
				switch (encoding)
				{
					case Encoding.Json:		// json based serialization
					{
						// Writes the main file directly and makes no backup, unlike SaveFile.
						File.WriteAllText(filePath,JsonUtility.ToJson(obj));
						break;
					}
					case Encoding.Binary:	// legacy binary based serialization	
					{
						using(FileStream stream = File.Create(filePath)) {
							BinaryFormatter formatter = new BinaryFormatter();
							formatter.Serialize(stream, obj);
						}
						break;
					}
					default:
						Logger.Error(encoding + " encoding not supported!");
						break;
				}
			}
			catch(Exception e) {
				Bugsnag.ClearTab("filestorage");
				Bugsnag.AddToTab("filestorage","error",e.Message);
				Bugsnag.AddToTab("filestorage","path",filePath);
				Logger.Error("Could not save " + GetType().ToString() + " to file storage!");
				throw;
			}
		}

		/// <summary>
		/// Create File with T object
		/// </summary>
		/// <param name="obj">Object to save.</param>
		public void SaveFile(T obj) {
			try {
				// Returns before the write finishes. Later code must not expect the file to be up
				// to date yet.
				Thread thBackground = Loom.StartSingleThread(delegate() {

					try {
                        // The lock keeps the backup move and the write of one save apart from
                        // another save of the same instance.
                        lock(savingAlreadyRunning) {
    						// Moves the current file to the backup path, so if the write below
    						// fails the last good data stays in the backup.
    						CreateBackUp();
						
    						switch (encoding)
    						{
    							case Encoding.Json:		// json based serialization
    							{
    								File.WriteAllText(filePath,JsonUtility.ToJson(obj));
    								break;
    							}
    							case Encoding.Binary:	// legacy binary based serialization	
    							{
    								using(FileStream stream = File.Create(filePath)) {
    									BinaryFormatter formatter = new BinaryFormatter();
    									formatter.Serialize(stream, obj);
    								}
    								break;
    							}
    							default:
    								LogErrorThreadSafe(encoding + " encoding not supported!");
    								break;
    						}
                        }
					}
					catch(Exception e) {
						// Reporting goes back to the main thread, while the log call is made from
						// this worker through a thread-safe wrapper.
						Loom.DispatchToMainThread(delegate() {
								Bugsnag.ClearTab("filestorage");
								Bugsnag.AddToTab("filestorage","error",e.Message);
								Bugsnag.AddToTab("filestorage","path",filePath);
						});
						LogErrorThreadSafe("Could not save " + GetType().ToString() + " to file storage!");
					}
				}, System.Threading.ThreadPriority.Normal);
				// The name is set after the thread has been started.
				thBackground.Name = "SaveFile_" + GetKey();
			}
			catch(Exception e) {
				Debug.LogException(e);
			}
		}

        /// <summary>
        /// Saves the file synchronously to the device.
        /// </summary>
        /// <param name="encodedObj">Object which should be saved.</param>
        private void SaveFileMainThread(string encodedObj) {
            try {
                File.WriteAllText(filePath,encodedObj);
            }
            catch(Exception e) {
                Bugsnag.ClearTab("filestorage");
                Bugsnag.AddToTab("filestorage","error",e.Message);
                Bugsnag.AddToTab("filestorage","path",filePath);
				Logger.Error("Could not save " + GetType().ToString() + " to file storage!");
                throw;
            }
        }

        /// <summary>
        /// Create File with string obj
        /// </summary>
        /// <param name="encodedObj">Object to save.</param>
        public void SaveFile(string encodedObj) {
            try {
                Thread thBackground = Loom.StartSingleThread(delegate() {

                    try {
                        lock(savingAlreadyRunning) {
                            CreateBackUp();
                            // Writes the already encoded text without converting it, so it must
                            // match the chosen encoding.
                            File.WriteAllText(filePath,encodedObj);
                        }
                    }
                    catch(Exception e) {
                        Loom.DispatchToMainThread(delegate() {
                            Bugsnag.ClearTab("filestorage");
                            Bugsnag.AddToTab("filestorage","error",e.Message);
                            Bugsnag.AddToTab("filestorage","path",filePath);
                        });
						LogErrorThreadSafe("Could not save " + GetType().ToString() + " to file storage!");
                    }
                }, System.Threading.ThreadPriority.Normal);
				thBackground.Name = "SaveFileEncoded_" + GetKey();
            }
            catch(Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Loads the serialized object his name from persistent data store and
        /// returns it. If the file does not exist a new one is created. 
        /// </summary>
        /// <returns>T.</returns>
        public T LoadFile()
        {
			// A missing main file with no backup counts as a first run. Empty main and backup
			// files are created and default(T) is returned.
			T value = default(T);
			lock(savingAlreadyRunning) {
				if (!File.Exists(filePath) && !File.Exists(backupFilePath))
				{
					File.Create(filePath).Dispose();
					File.Create(backupFilePath).Dispose();
					return default(T);
				}
			}

			switch (encoding)
			{
				case Encoding.Json:		// json based serialization
				{
					try
					{
						string str = File.ReadAllText(filePath);
						// An empty file, such as one created on first run, gives default(T)
						// without trying to parse.
						if( string.IsNullOrEmpty(str))
							value = default(T);
						else
							value = (T) JsonUtility.FromJson<T>(str);
						return value;
					}
					catch (Exception e)
					{
						Bugsnag.ClearTab("filestorage");
						Bugsnag.AddToTab("filestorage","error",e.Message);
						Bugsnag.AddToTab("filestorage","path",filePath);
						Logger.Error("Could not load " + GetType().ToString() + " from file storage!");
					}
					// Reached only if reading or parsing the main file threw. Then the backup is
					// tried.
					try
					{
						string str = File.ReadAllText(backupFilePath);
						if( string.IsNullOrEmpty(str))
							value = default(T);
						else
							value = (T) JsonUtility.FromJson<T>(str);
						return value;
					}
					catch (Exception e)
					{
						Bugsnag.ClearTab("filestorage");
						Bugsnag.AddToTab("filestorage","error",e.Message);
						Bugsnag.AddToTab("filestorage","path",filePath);
						Logger.Error("Could not load " + GetType().ToString() + " backup from file storage!");
					}
					// Both files failed, so the caller gets default(T) rather than an exception.
					return default(T);
				}
				case Encoding.Binary:	// legacy binary based serialization	
				{
					// The stream is closed in finally before the backup is opened, which releases
					// the main file whether or not it was read.
					FileStream file = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Read);
					try {
						BinaryFormatter formatter = new BinaryFormatter(); 
						value = (T) formatter.Deserialize(file);
						return value;
					}
					catch (Exception e) {

						Bugsnag.ClearTab("filestorage");
						Bugsnag.AddToTab("filestorage","error",e.Message);
						Bugsnag.AddToTab("filestorage","path",filePath);
						Logger.Error("Could not load " + GetType().ToString() + " from file storage!");
					}
					finally {
						file.Close();
					}

					// OpenOrCreate makes an empty backup if none exists. Deserializing that empty
					// file throws, which leads to default(T).
					file = File.Open(backupFilePath, FileMode.OpenOrCreate, FileAccess.Read);
					try {
						BinaryFormatter formatter = new BinaryFormatter(); 
						value = (T) formatter.Deserialize(file);
						return value;
					}
					catch (Exception e) {

						Bugsnag.ClearTab("filestorage");
						Bugsnag.AddToTab("filestorage","error",e.Message);
						Bugsnag.AddToTab("filestorage","path",filePath);
						Logger.Error("Could not load " + GetType().ToString() + " backup from file storage!");
					}
					finally {
						file.Close();
					}

					return default(T);
				}
				default:
					throw new NotImplementedException(encoding + " encoding not supported!");
			}
        }

		/// <summary>
		/// Deletes all file.
		/// </summary>
		protected void ClearFiles() {

			try {
				MHPlayerPrefs.DeletePref(GetKey());
				// Each file is deleted only if its path is set and the file exists, so calling
				// this a second time does nothing.
				if(!string.IsNullOrEmpty(backupFilePath) && File.Exists(backupFilePath)) {
					File.Delete(backupFilePath);
				}
				if(!string.IsNullOrEmpty(filePath) && File.Exists(filePath)) {
					File.Delete(filePath);
				}
			}
			catch(Exception e) {
				Bugsnag.ClearTab("filestorage");
				Bugsnag.AddToTab("filestorage","error",e.Message);
				Bugsnag.AddToTab("filestorage","path",filePath);
				Bugsnag.AddToTab("filestorage","backupPath",backupFilePath);
				Logger.Error("Could not clear files!");
			}
		}

		/// <summary>
		/// Creates a back up.
		/// </summary>
		private void CreateBackUp() {
			try {

				// Paths are empty only before SetFilePaths has run. In that case no backup is
				// made.
				if(string.IsNullOrEmpty(backupFilePath) || string.IsNullOrEmpty(filePath)){
					return;
				}

				// The old backup is deleted first because File.Move throws when the target already
				// exists.
				if(File.Exists(backupFilePath)) {
					File.Delete(backupFilePath);
				}
				// If the main file is missing, no backup is left after this point.
				if(File.Exists(filePath) && !File.Exists(backupFilePath)) {
					File.Move(filePath,backupFilePath);
				}
			}
			catch(Exception e) {
				Bugsnag.ClearTab("filestorage");
				Bugsnag.AddToTab("filestorage","error",e.Message);
				Bugsnag.AddToTab("filestorage","path",filePath);
				Bugsnag.AddToTab("filestorage","backupPath",backupFilePath);
				Logger.Error("Could not create backUp!");
			}
		}

		/// <summary>
		/// Moves the file, so the source is gone afterwards. Failures are
		/// only logged.
		/// </summary>
		public void MoveOldErrorFile(string fileName) {

			string filename = Path.Combine(StoragePath.persistentDataPath,  fileName + ".dat");

			if(!File.Exists(filename)) {
				Logger.Info("MoveOldErrorFile : old file not found!");
				return;
			}
			string externalPath = GetAndroidExternalStoragePath();
			if(string.IsNullOrEmpty(externalPath)) {
				Logger.Info("MoveOldErrorFile : external path is emtpy!");
				return;
			}
			string externalfilename = Path.Combine(externalPath,  fileName + ".dat");

			try {
				File.Move(filename,externalfilename);
				Logger.Info("MoveOldErrorFile : moved from \"" + filename + "\" to \"" + externalfilename + "\"");
			}
			catch(Exception e) {
				Logger.Info("MoveOldErrorFile : could not copy from \"" + filename + "\" to \"" + externalfilename + "\". Error " + e.Message);
			}
		}


		/// <summary>
		/// Create file without making background and a backup.
		/// </summary>
		/// <param name="obj">Object to save.</param>
		public void SaveFileWithoutBackup(T obj, string customFileName) {
			string fileName = string.Empty;
			try {

				string path = GetAndroidExternalStoragePath();
				if(string.IsNullOrEmpty(path)) {
					return;
				}

				// If the target already exists, writes "_old.dat" instead. That file is
				// overwritten on each later call.
				fileName = Path.Combine(path, customFileName + ".dat");
				if(File.Exists(fileName)) {
					fileName = Path.Combine(path,  customFileName + "_old.dat");
				}

				// Runs on the calling thread but shares the lock, so it waits for any background
				// save of this instance.
				lock(savingAlreadyRunning) {
					switch (encoding)
					{
						case Encoding.Json:		// json based serialization
						{
							File.WriteAllText(fileName,JsonUtility.ToJson(obj));
							break;
						}
						case Encoding.Binary:	// legacy binary based serialization	
						{
							using(FileStream stream = File.Create(fileName)) {
								BinaryFormatter formatter = new BinaryFormatter();
								formatter.Serialize(stream, obj);
							}
							break;
						}
						default:
							LogErrorThreadSafe(encoding + " encoding not supported!");
							break;
					}
				}
			}
			catch(Exception e) {
				Loom.DispatchToMainThread(delegate() {
					Bugsnag.ClearTab("filestorage");
					Bugsnag.AddToTab("filestorage","error",e.Message);
					Bugsnag.AddToTab("filestorage","path",fileName);
				});
				LogErrorThreadSafe("Could not save " + GetType().ToString() + " to file storage!");
			}
		}

        /// <summary>
        /// Static, so one cached path is shared by every storage type. An empty result is not
        /// cached, and the lookup runs again next time.
        /// </summary>
        private static string androidExternalStoragePath = string.Empty;

        public string GetAndroidExternalStoragePath() {
			if(!string.IsNullOrEmpty(androidExternalStoragePath)) {
				return androidExternalStoragePath;
			}

			string path = string.Empty;
			try {
				// Uses Android Java classes. On other platforms this throws, is logged, and an
				// empty path is returned.
				AndroidJavaClass environment = new AndroidJavaClass("android.os.Environment");
				string DIRECTORY_DOWNLOADS = environment.GetStatic<string>("DIRECTORY_DOWNLOADS");
				path = environment.CallStatic<AndroidJavaObject>("getExternalStoragePublicDirectory", DIRECTORY_DOWNLOADS).Call<string>("getAbsolutePath");
			}
			catch(Exception e) {
				Debug.LogError(e.Message);
			}
			androidExternalStoragePath = path;
			return path;
		}
    }
}
