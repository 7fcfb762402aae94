/*
 * Loads one text table of shuffles per ShuffleType and hands out ShuffleModels picked from it. The
 * constructor runs ReadLines for every enum value. On first use a table is copied from the
 * built-in Resources into a shuffle folder under persistent storage; its lines are then cached in
 * rows, and GetIdCount records the line count and creates an empty buffer. Unseeded requests
 * refill that type's buffer with a random batch and take from its front; seeded requests read one
 * line directly. Failures are logged and answered with ShuffleModel(0, FourK).
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jalbelio.Base;
using Jalbelio.Framework.MHRandom;
using UnityEngine;

/// <summary>
/// the DB of shuffles (idDistribution, ShuffleType) 
/// 1st use: read all lines from the relevant file 
/// 2nd+ uses: use the random index to get a line
/// 
/// each time it returns M shuffleIDs that were cached
/// </summary>
public class ShuffleIdDistribution:BelriLin
{
	protected string persistentFolderPath;
	protected string resourcesPath;

	protected byte bytesPerRow;
	/// <summary>
	/// Line count of each type's table, filled by GetIdCount.
	/// </summary>
	protected Dictionary<ShuffleModel.ShuffleType, int> idCount = new Dictionary<ShuffleModel.ShuffleType, int>();

	/// <summary>
	/// Per-type queue of pre-read shuffles, consumed from index 0.
	/// </summary>
	protected Dictionary<ShuffleModel.ShuffleType, List<ShuffleModel>> idBuffers = new Dictionary<ShuffleModel.ShuffleType, List<ShuffleModel>>();
	public int bufferSize = 20;
	
	protected Dictionary<ShuffleModel.ShuffleType, string[]> rows = new Dictionary<ShuffleModel.ShuffleType, string[]>();
	
	public ShuffleIdDistribution()
	{
		persistentFolderPath = StoragePath.persistentDataPath + "/shuffle/";
		resourcesPath = "shuffle/";

		foreach(ShuffleModel.ShuffleType value in Enum.GetValues(typeof(ShuffleModel.ShuffleType)))
		{
			ReadLines(value);
		}
	}

    public ShuffleModel GetRandomShuffleModel(ShuffleModel.ShuffleType type)
    {
		try
		{
			if (idBuffers[type].Count == 0)
			{
				// A refill can hold fewer than bufferSize models because repeated rows are
				// dropped, and can even be empty, hence the separate check below.
				idBuffers[type].AddRange(ReadRandomShufflesBetweenLines(bufferSize, idCount[type], 1, type));
			}

			if (idBuffers[type].Count > 0)
			{
				ShuffleModel shuffle = idBuffers[type][0];
				idBuffers[type].RemoveAt(0);
				return shuffle;
			}
		}
		catch (Exception e)
		{
			Logger.Exception(e);
		}

        // Fallback for an empty refill or any exception, including a type with no buffer or count
        // entry.
        return new ShuffleModel(0, ShuffleModel.ShuffleType.FourK);
    }
	
	public ShuffleModel GetRandomShuffleModel(ShuffleModel.ShuffleType type, int seed)
	{
		// Zero means no seed and falls back to the buffered random path.
		if(seed == 0)
		{
			return GetRandomShuffleModel(type);
		}

		try
		{
			// Lines are numbered from 1, so the range gets 1 and count + 1, and ReadShuffleAtLine
			// turns the result into an array index.
			int maxNumber = idCount[type] + 1;
			
			int randomNumber = RandomUtils.Range(1, maxNumber, seed);

			return ReadShuffleAtLine(randomNumber, type);
		}
		catch (Exception e)
		{
			Logger.Exception(e);
		}
		
		return new ShuffleModel(0, ShuffleModel.ShuffleType.FourK);
	}
	
	// HELPERS
	/// <summary>Gets the nr of IDs in the list of ShuffleType</summary>
	/// <returns>The count of distribution IDs in the list or 0 if the list is empty.</returns>
	protected int GetIdCount(ShuffleModel.ShuffleType type, bool initBuffers = true)
	{		
		string lastName = type.ToString().ToLower();
		// Only a type whose count is not yet recorded is read and counted here; later calls just
		// return the stored count.
		if(!idCount.ContainsKey(type))
		{
			ReadLines(type);
			idCount[type] = rows[type].Length;
			if (initBuffers)
			{
				// The buffer is created only on this first-time path, so later calls never discard
				// shuffles already buffered.
				idBuffers[type] = new List<ShuffleModel>(bufferSize);
			}
		}
		if (idCount[type] == 0)
		{
			Logger.Warn("Cannot read count of shuffle IDS from " + lastName);
			return 0;
		}
		
		return idCount[type];
	}
	
	/// READ list INCL. first & last
	protected List<ShuffleModel> ReadRandomShufflesBetweenLines(int count, int lineTop, int lineBottom, ShuffleModel.ShuffleType shuffleType)
	{
		List<ShuffleModel> shuffles = new List<ShuffleModel>();

		// UnityEngine.Random.Range with int arguments excludes its upper bound, hence the
		// increment; e.g. bounds 1 and 5 become Range(1, 6), giving 1 to 5, then indexes 0 to 4
		// after the minus one.
		lineBottom += 1;
		
		// The bounds are clamped to the table: the top to at least 1, the bottom to at most the
		// row count.
		if(lineTop < 1)
			lineTop = 1;

		if(lineBottom > rows[shuffleType].Length)
			lineBottom = rows[shuffleType].Length;

		for (int i = 0; i < count; i++)
		{
			int line = UnityEngine.Random.Range(lineTop, lineBottom);
			line = line - 1; // NOTE - adjust row index, starting with 0

			string row = rows[shuffleType][line];
						
			ShuffleModel newShuffle = null;
			try
			{
				// A row is either a bare integer id or an id followed by a comma and a second
				// field, which is passed to ShuffleModel as-is.
				if(!row.Contains(","))
				{
					newShuffle = new ShuffleModel(int.Parse(row), shuffleType);
				}
				else
				{
					string[] arr = row.Split(',');
					newShuffle = new ShuffleModel(int.Parse(arr[0]), shuffleType, arr[1]);
				}
			}
			catch (Exception e)
			{
				// Parse errors are rethrown with the line and type, and GetRandomShuffleModel
				// catches and logs them.
				throw new UnityException("Cannot get shuffle at line "+ line + " shuffleType: " + shuffleType + " - " + e.Message);
			}

			// A model that Contains reports as already present is skipped, so the batch has no
			// repeats.
			if(newShuffle != null && !shuffles.Contains(newShuffle))
				shuffles.Add(newShuffle);
		}

		return shuffles;
	}
	
	protected ShuffleModel ReadShuffleAtLine(int line, ShuffleModel.ShuffleType shuffleType)
	{
		try
		{
			line = line - 1; // NOTE - adjust row index, starting with 0

			string row = rows[shuffleType][line];

			if(!row.Contains(","))
			{
				return new ShuffleModel(int.Parse(row), shuffleType);
			}
			else
			{
				string[] arr = row.Split(',');
				return new ShuffleModel(int.Parse(arr[0]), shuffleType, arr[1]);
			}
		}
		catch (Exception e)
		{
			throw new UnityException("Cannot get shuffle at line "+ line + " shuffleType: " + shuffleType + " - " + e.Message);
		}
	}

	#region TOURNAMENT

	/// <summary>
	/// Splits 0 to about 100 into consecutive ranges sized by each category's share of all shuffle
	/// lines.
	/// </summary>
	public Dictionary<int[], ShuffleModel.ShuffleType> GetRandomIntervalsAutoBasedOnCount(List<ShuffleModel.ShuffleType> categories)
	{
		Dictionary<int[], ShuffleModel.ShuffleType> params_dict = new Dictionary<int[], ShuffleModel.ShuffleType>(categories.Count);
		int totalSum = 0;
		foreach (ShuffleModel.ShuffleType category in categories)
		{
			totalSum += GetIdCount(category);
		}
		
		int partSize;
		int top = 0;
		foreach (ShuffleModel.ShuffleType category in categories)
		{
			// E.g. counts 300 and 100 give a total of 400 and parts of 75 and 25, so the ranges
			// are [0, 75] and [75, 100].
			partSize = Mathf.RoundToInt(((float)idCount[category])/totalSum*100);
			// Each new int[] key is a distinct dictionary entry, because arrays compare by
			// reference.
			params_dict[new int[] {top, top + partSize}] = category;
			top += partSize;
		}
		return params_dict;
	}
	#endregion

	// CACHED LINES
	private void ReadLines(ShuffleModel.ShuffleType shuffleType)
	{
		// Each type's file is read at most once; later calls reuse the cached rows.
		if(rows.ContainsKey(shuffleType))
			return;
		
		string shuffleName = shuffleType.ToString().ToLower();

		// INIT FILES
		FileInfo fileInfo = new FileInfo(persistentFolderPath + shuffleName);
		// The first run copies the built-in table into persistent storage; later runs read that
		// persistent copy instead.
		if (!fileInfo.Exists)
		{
			DirectoryInfo dirInfo = new DirectoryInfo(persistentFolderPath);
			if (!dirInfo.Exists)
			{
				dirInfo.Create();
				dirInfo.Refresh();
			}
			
			TextAsset asset = Resources.Load(resourcesPath + shuffleName) as TextAsset;

			if (asset == null)
			{
				Logger.Error("cannot find shuffle DB " + resourcesPath + shuffleName + " in build");
			}
			
			File.WriteAllText(persistentFolderPath + shuffleName, asset.text);
			Resources.UnloadAsset(asset);
			fileInfo.Refresh();
		}
		// Caches the lines, then records the count and creates the buffer through GetIdCount.
		rows.Add(shuffleType, File.ReadAllLines(persistentFolderPath + shuffleName));
		GetIdCount(shuffleType);
	}
}
