/*
 * Null-tolerant readers and copiers for SimpleJSON trees. The getters fall back to a default when
 * the parent is null or the key is absent; the pair getters read one key from two documents and
 * combine the results. The copy helpers find the entry with a matching game_id inside data.games
 * and add one key of it to another document's matching entry or to an update object, returning
 * false when the source lacks the value or any step throws. DeepCopy clones a tree recursively.
 */
using JSON = SimpleJSON.JSON;
using JSONArray = SimpleJSON.JSONArray;
using JSONClass = SimpleJSON.JSONClass;
using JSONData = SimpleJSON.JSONData;
using JSONNode = SimpleJSON.JSONNode;
using UnityEngine;

public class JSONHelper {
	public static JSONNode HelperGetValue (JSONNode parentDoc, string key) {
		// An absent value becomes a fresh empty object parsed from "{}", so callers can index
		// further without null checks.
		JSONNode jsonNode = (parentDoc == null || parentDoc[key] == null) ? JSON.Parse("{}") : parentDoc[key];
  		return jsonNode;
	}

	public static long HelperGetLongValue (JSONNode parentDoc, string key, long defaultValue = 0) {
        // Only absence gives defaultValue; for a present value, the As* conversion decides the
        // result.
        long ret = (parentDoc == null || parentDoc[key] == null) ? defaultValue : parentDoc[key].AsLong;
		return ret;
	}

	public static double HelperGetDoubleValue (JSONNode parentDoc, string key, double defaultValue = 0) {
        double ret = (parentDoc == null || parentDoc[key] == null) ? defaultValue : parentDoc[key].AsDouble;
		return ret;
	}

	public static int HelperGetIntValue (JSONNode parentDoc, string key, int defaultValue = 0) {
        int ret = (parentDoc == null || parentDoc[key] == null) ? defaultValue : parentDoc[key].AsInt;
		return ret;
	}

	public static bool HelperGetBoolValue (JSONNode parentDoc, string key, bool defaultValue = false) {
        bool ret = (parentDoc == null || parentDoc[key] == null) ? defaultValue : parentDoc[key].AsBool;
		return ret;
	}

	/// <summary>
	/// Each side falls back to defaultValue on its own, so the default joins the max: with default
	/// 0, values -5 and missing give 0.
	/// </summary>
	public static int HelperGetMaxValue (JSONNode parentDoc1, JSONNode parentDoc2, string key, int defaultValue = 0) {
		int val1 = (parentDoc1 == null || parentDoc1[key] == null) ? defaultValue : parentDoc1[key].AsInt;
		int val2 = (parentDoc2 == null || parentDoc2[key] == null) ? defaultValue : parentDoc2[key].AsInt;
		return Mathf.Max(val1, val2);
	}

	public static int HelperGetMinValue (JSONNode parentDoc1, JSONNode parentDoc2, string key, int defaultValue = 0) {
		int val1 = (parentDoc1 == null || parentDoc1[key] == null) ? defaultValue : parentDoc1[key].AsInt;
		int val2 = (parentDoc2 == null || parentDoc2[key] == null) ? defaultValue : parentDoc2[key].AsInt;
		return Mathf.Min(val1, val2);
	}

	/// <summary>
	/// Logical OR of the two flags, each falling back to defaultValue.
	/// </summary>
	public static bool HelperGetPositiveValue (JSONNode parentDoc1, JSONNode parentDoc2, string key, bool defaultValue = false) {
		bool val1 = (parentDoc1 == null || parentDoc1[key] == null) ? defaultValue : parentDoc1[key].AsBool;
		bool val2 = (parentDoc2 == null || parentDoc2[key] == null) ? defaultValue : parentDoc2[key].AsBool;
		return val1 ? val1 : val2;
	}
	
	// CIL

	public static bool HelperCopyCILDocData (JSONNode fromDoc, JSONNode toDoc, string gameId, string key) {
		try {
			JSONNode matchingGameJSON = null;
			JSONNode gamesFromCIL = fromDoc["data"];
			
			// The first entry with a matching game_id wins; later entries with the same ID are
			// ignored.
			foreach (JSONNode jsonNode in gamesFromCIL["games"].AsArray) {
				if (jsonNode["game_id"].Value == gameId) {
					JSONClass game = (JSONClass)jsonNode;
					matchingGameJSON = game[key];
					break;
				}
			}
			
			// With no source value nothing is written and false is returned; when the target has
			// no matching game, the method still returns true without writing.
			if (matchingGameJSON == null) {
				return false;
			}
			
			JSONNode gamesToCIL = toDoc["data"];
			foreach (JSONNode jsonNode in gamesToCIL["games"].AsArray) {
				if (jsonNode["game_id"].Value == gameId) {
					JSONClass game = (JSONClass)jsonNode;
					game.Add(key, matchingGameJSON);
					break;
				}
			}

			return true;
		} catch (System.Exception e) {
			Logger.Info(e.ToString());
			return false;
		}
	}
	
	/// <summary>
	/// Same lookup as HelperCopyCILDocData, but a missing source value can be replaced by
	/// defaultValue in the target.
	/// </summary>
	public static bool HelperCopyCILDocDataAndReset (JSONNode fromDoc, JSONNode toDoc, string gameId, string key, JSONData defaultValue) {
		try {
			JSONNode matchingGameJSON = null;
			JSONNode gamesFromCIL = fromDoc["data"];
						
			foreach (JSONNode jsonNode in gamesFromCIL["games"].AsArray) {
				if (jsonNode["game_id"].Value == gameId) {
					JSONClass game = (JSONClass)jsonNode;
					matchingGameJSON = game[key];
					break;
				}
			}
			
			JSONNode newJSONObjectToInsert = null;
			JSONNode gamesToCIL = toDoc["data"];
			foreach (JSONNode jsonNode in gamesToCIL["games"].AsArray) {
				if (jsonNode["game_id"].Value == gameId) {
					newJSONObjectToInsert = (JSONClass)jsonNode;
					break;
				}
			}
			
			// Returns false only when neither document has a matching value or game; a source hit
			// with no target entry still returns true without writing.
			if (matchingGameJSON == null && newJSONObjectToInsert == null) {
				return false;
			}

			// With no source value, defaultValue is added only where the target entry already has
			// the key; a target entry without the key is left unchanged.
			if (matchingGameJSON == null && newJSONObjectToInsert[key] != null){
				newJSONObjectToInsert.Add(key, defaultValue);
			} else if (newJSONObjectToInsert != null && matchingGameJSON != null) {
				newJSONObjectToInsert.Add(key, matchingGameJSON);
			}

			return true;
		} catch (System.Exception e) {
			Logger.Info(e.ToString());
			return false;
		}
	}
	
	/// <summary>
	/// Same copy, but the source and target entries are matched by separate game IDs.
	/// </summary>
	public static bool HelperCopyCILDocDataWithGameIds (JSONNode fromDoc, JSONNode toDoc, string gameIdFromDoc, string gameIdToDoc, string key) {
		try {
			JSONNode matchingGameJSON = null;
			JSONNode gamesFromCIL = fromDoc["data"];
						
			foreach (JSONNode jsonNode in gamesFromCIL["games"].AsArray) {
				if (jsonNode["game_id"].Value == gameIdFromDoc) {
					JSONClass game = (JSONClass)jsonNode;
					matchingGameJSON = game[key];
					break;
				}
			}
			
			if (matchingGameJSON == null) return false;
			
			JSONNode gamesToCIL = toDoc["data"];
			foreach (JSONNode jsonNode in gamesToCIL["games"].AsArray) {
				if (jsonNode["game_id"].Value == gameIdToDoc) {
					JSONClass game = (JSONClass)jsonNode;
					game.Add(key, matchingGameJSON);
					break;
				}
			}

			return true;
		} catch (System.Exception e) {
			Logger.Info(e.ToString());
			return false;
		}
	}

    public static bool HelperCopyCILDocDataToUpdateParams (JSONNode fromDoc, JSONNode updateParams, string gameIdFromDoc, string key) {
        try {
            JSONNode matchingGameJSON = null;
            JSONNode gamesFromCIL = fromDoc["data"];

            foreach (JSONNode jsonNode in gamesFromCIL["games"].AsArray) {
				if (jsonNode["game_id"].Value == gameIdFromDoc) {
                    JSONClass game = (JSONClass)jsonNode;
                    matchingGameJSON = game[key];
                    break;
                }
            }

            if (matchingGameJSON == null) return false;

            // Assigns into the update object by key directly, with no data.games lookup on that
            // side.
            updateParams[key] = matchingGameJSON;

            return true;
        } catch (System.Exception e) {
            Logger.Info(e.ToString());
            return false;
        }
    }

	/// <summary>
	/// Adds a string value to the matching game; returns true even when no game matches.
	/// </summary>
	public static bool AddParamsToCILDocData (JSONNode document, string gameId, string key, string value) {
		try {
			JSONNode gamesFromCIL = document["data"];
						
			foreach (JSONNode jsonNode in gamesFromCIL["games"].AsArray) {
				if (jsonNode["game_id"].Value == gameId) {
					JSONClass game = (JSONClass)jsonNode;
					game.Add(key, value);
					break;
				}
			}
			return true;
		} catch (System.Exception e) {
			Logger.Info(e.ToString());
			return false;
		}
	}
	
	/// <summary>
	/// True only when both documents have the key and their int readings differ; a key present in
	/// just one document gives false.
	/// </summary>
	public static bool CheckNewIntValue (JSONNode docA, JSONNode docB, string key) {
		return docA[key] != null
			&& docB[key] != null
			&& (docA[key].AsInt != docB[key].AsInt);	
	}

	public static bool CheckNewLongValue (JSONNode docA, JSONNode docB, string key) {
		return docA[key] != null
			&& docB[key] != null
			&& (docA[key].AsLong != docB[key].AsLong);
	}

	/// <summary>
	/// Recursive copy by node kind: leaves are rebuilt from their Value string, and objects and
	/// arrays are rebuilt child by child. Any other node kind throws.
	/// </summary>
	public static JSONNode DeepCopy (JSONNode original) {
		if (original == null) {
			return null;
		}

		if (original is JSONData) {
            return new JSONData(original.Value);
		} 
		
		if (original is JSONClass) {
			JSONClass copy = new JSONClass();
			foreach (System.Collections.Generic.KeyValuePair<string, JSONNode> kvp in (JSONClass)original) {
				copy.Add(kvp.Key, DeepCopy(kvp.Value));
			}
			return copy;

		} 
		
		if (original is JSONArray) {
			JSONArray copy = new JSONArray();
			foreach (JSONNode node in (JSONArray)original) {
				copy.Add(DeepCopy(node));
			}
			return copy;
		}

		throw new UnityException("Could not copy json node, unknown data type!");		
	}
}
