/*
 * Defines the achievement event types, each nested inside AchievementChannel and derived from it,
 * which in turn derives from GameEvent. They are plain data carriers for condition changes, lists
 * of unlocked achievements, FTUE toast shown and closed signals, page visibility and load
 * completion. Several carry fromStartUp, which separates events raised during startup from live
 * ones.
 */
using Jalbelio.Events;
using System.Collections.Generic;

namespace Jalbelio.Achievements
{
	public class AchievementChannel : GameEvent
	{
		public class AchievementConditionChanged : AchievementChannel
		{
			public bool boolValue;
			public long oldValue;
			public long newValue;
			public AchievementCondition condition;
			public bool fromStartUp;

			/// <summary>
			/// The numeric form leaves boolValue false, and the bool form below leaves oldValue and
			/// newValue at 0.
			/// </summary>
			public AchievementConditionChanged(long newValue, long oldValue, AchievementCondition condition, bool fromStartUp = false)
			{
				this.oldValue = oldValue;
				this.newValue = newValue;
				this.condition = condition;
				this.fromStartUp = fromStartUp;
			}

			public AchievementConditionChanged(bool boolValue, AchievementCondition condition, bool fromStartUp = false)
			{
				this.boolValue = boolValue;
				this.condition = condition;
				this.fromStartUp = fromStartUp;
			}

			/// <summary>
			/// Prints every field; for example, a numeric change from 3 to 5 prints the condition
			/// name followed by "3 5 (False)".
			/// </summary>
			public override string ToString()
			{
				return condition.ToString() + " " + oldValue + " " + newValue + " (" + boolValue + ")";
			}
		}

		public class UnlockedAchievementsChanged : AchievementChannel
		{
			public List<Achievement> achivements;
			public int numberOfUnlockedAchievements;
			public bool fromStartUp;

			public UnlockedAchievementsChanged(List<Achievement> achivements, int numberOfUnlockedAchievements, bool fromStartUp)
			{
				this.achivements = achivements;
				this.numberOfUnlockedAchievements = numberOfUnlockedAchievements;
				this.fromStartUp = fromStartUp;
			}

			/// <summary>
			/// Returns a new list of the achievements whose status is New, in their original order;
			/// the list is empty when none are New.
			/// </summary>
			public List<Achievement> GetNewUnlockedAchievements()
			{
				var newAchievements = new List<Achievement>();

				foreach (var item in achivements)
				{
					if (item.status == AchievementStatus.New)
					{
						newAchievements.Add(item);
					}
				}

				return newAchievements;
			}
		}

		public class AchievementsUnlocked : AchievementChannel
		{
			public bool fromStartUp;
			public List<Achievement> achivements;

			public AchievementsUnlocked(List<Achievement> achivements, bool fromStartUp)
			{
				this.achivements = achivements;
				this.fromStartUp = fromStartUp;
			}
		}

		public class AchievementsFTUEToastShown : AchievementChannel
		{
			public AchievementsFTUEToastShown()
			{

			}
		}

		public class AchievementsFTUEToastClosed : AchievementChannel
		{
			public AchievementsFTUEToastClosed()
			{

			}
		}

		public class AchievementPageBecameVisible : AchievementChannel
		{
			public int pageNumber;

			public AchievementPageBecameVisible(int pageNumber)
			{
				this.pageNumber = pageNumber;
			}
		}

		public class AchievementsFinishedLoading : AchievementChannel
		{
			public List<Achievement> achievementsList;

			public AchievementsFinishedLoading(List<Achievement> achievementsList)
			{
				this.achievementsList = achievementsList;
			}
		}

	}
}
