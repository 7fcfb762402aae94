/*
 * Lets Unity serialize a map from TrackingBase.Extras to strings by mirroring it into two parallel
 * string lists. Reads and writes go through the cache dictionary. OnBeforeSerialize rebuilds keys
 * and values from it using each key's Name. OnAfterDeserialize rebuilds the cache from those
 * lists, parsing the names back into Extras.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlraVex
{
	[Serializable]
	public class TrackingExtrasSerializableDictionary : ISerializationCallbackReceiver
	{
		#region ISerializationCallbackReceiver implementation
		public void OnBeforeSerialize()
		{
			keys.Clear();
			values.Clear();

			foreach (var kvp in cache)
			{
				keys.Add(kvp.Key.Name);
				values.Add(kvp.Value);
			}
		}

		public void OnAfterDeserialize()
		{
			// Mismatched lists leave the current cache untouched rather than pairing keys with the
			// wrong values.
			if (keys.Count != values.Count)
			{
				return;
			}

			cache.Clear ();

			for (int i = 0; i < keys.Count; i++)
			{
				if (string.IsNullOrEmpty (keys[i]))
				{
					continue;
				}
				var key = (AlraVex.TrackingBase.Extras)keys[i];

				// Add throws if two stored names parse to the same key.
				cache.Add (key, values [i]);
			}
		}
		#endregion

		[SerializeField]
		List<string> keys;

		[SerializeField]
		List<string> values;

		Dictionary<AlraVex.TrackingBase.Extras, string> cache;

		public TrackingExtrasSerializableDictionary()
		{
			keys = new List<string> ();
			values = new List<string> ();

			cache = new Dictionary<AlraVex.TrackingBase.Extras, string> ();
		}

		/// <summary>
		/// Overwrites an existing entry instead of throwing.
		/// </summary>
		public void Add(AlraVex.TrackingBase.Extras type, string data)
		{
			cache [type] = data;
		}
		
		public string this[AlraVex.TrackingBase.Extras key]
		{
			// Reading a missing key throws KeyNotFoundException.
			get { return cache [key]; }
			set { Add (key, value); }
		}

		public void Clear()
		{
			cache.Clear ();
		}

		public void Remove(AlraVex.TrackingBase.Extras type)
		{
			cache.Remove (type);
		}

		public bool ContainsKey(AlraVex.TrackingBase.Extras key)
		{
			return cache.ContainsKey (key);
		}

		public int Count()
		{
			return cache.Count;
		}

		public List<AlraVex.TrackingBase.Extras> Keys()
		{
			// Returns a copy, so callers can change the cache while iterating the result.
			return new List<AlraVex.TrackingBase.Extras>(cache.Keys);
		}

		public override string ToString ()
		{
			string str = string.Empty;
			foreach (var kvp in this.cache)
			{
				str += kvp.Key.ToString () + ":{" + kvp.Value.ToString () + "},";
			}

			return string.Format ("{0} : {1}", this.GetType ().ToString (), str);
		}
	}
}
