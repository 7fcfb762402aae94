/*
 * Stores a serialized list of Achievement entries as a ScriptableObject asset, with add, remove,
 * lookup by the index field and in-place sorting.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Achievements
{
	[System.Serializable]
	public class AchievementCollection:ScriptableObject
	{
		[SerializeField]
		protected List<Achievement> achievements;
		public List<Achievement> Achievements 
		{
			get {return achievements;}
			set{ achievements = value;}
		}



public AchievementCollection ()
{
achievements = new List<Achievement>();
}

		public void AddAchievement(Achievement item)
		{
			achievements.Add(item);
		}
		public void RemoveItem(Achievement item)
		{
			achievements.Remove(item);
		}

		public Achievement GetItem(int index)
		{
			
			// Matches the index field, not the list position; returns null when no entry has that
			// index, and the first match if several do.
			return achievements.Find(ach => ach.index == index);
		}

		/// <summary>
		/// Sorts in ascending order of index, so indexes 5, 2 and 9 become 2, 5 and 9; List.Sort is
		/// unstable, so entries with equal indexes may swap.
		/// </summary>
		public void SortByIndex()
		{
			achievements.Sort(delegate(Achievement first, Achievement second)
				{
					if (first.index > second.index)
					{
						return 1;
					}
					else if (first.index == second.index)
					{
						return 0;
					}
					else
					{
						return -1;
					}
				});
		}

		public void SortByName()
		{
			achievements.Sort(delegate(Achievement first, Achievement second)
				{
					// string.Compare is culture-sensitive and orders a null title before any other
					// title.
					return string.Compare(first.title, second.title);
				});
		}
	}
}
