/*
 * A module of tunable numbers for shuffle difficulty, with a rule that lowers the difficulty by
 * one level on a reshuffle. The default ranges for easy, medium, hard and very hard follow one
 * another with no gaps, each starting one above the previous maximum.
 */
using System;
using Jalbelio.Framework.Modules;

namespace Jalbelio.Tower
{
	[Serializable]
	public class TowerShufflesMHModule : MHModule
	{
		/// <summary>
		/// The default bounds for the random AI-level modifier are 1 and 50.
		/// </summary>
		public MHModuleProperty random_ailevel_modifier_min = new MHModuleProperty("random_ailevel_modifier_min", 1);
		public MHModuleProperty random_ailevel_modifier_max = new MHModuleProperty("random_ailevel_modifier_max", 50);

		/// <summary>
		/// Easy runs from 2 to 70, medium from 71 to 95, hard from 96 to 120 and very hard from 121
		/// to 150.
		/// </summary>
		public MHModuleProperty easy_min_value = new MHModuleProperty("easy_min_value", 2);
		public MHModuleProperty easy_max_value = new MHModuleProperty("easy_max_value", 70);

		public MHModuleProperty medium_min_value = new MHModuleProperty("medium_min_value", 71);
		public MHModuleProperty medium_max_value = new MHModuleProperty("medium_max_value", 95);

		public MHModuleProperty hard_min_value = new MHModuleProperty("hard_min_value", 96);
		public MHModuleProperty hard_max_value = new MHModuleProperty("hard_max_value", 120);

		public MHModuleProperty veryhard_min_value = new MHModuleProperty("veryhard_min_value", 121);
		public MHModuleProperty veryhard_max_value = new MHModuleProperty("veryhard_max_value", 150);

		public TowerShufflesMHModule()
		{
		}

		/// <summary>
		/// Very hard becomes hard, and hard becomes medium. Medium, easy and any other type all
		/// become easy, so repeated reshuffles settle at easy.
		/// </summary>
		public ShuffleModel.ShuffleType GetTypeForReshuffle(ShuffleModel.ShuffleType lastShuffleType)
		{
			switch (lastShuffleType)
			{
				case ShuffleModel.ShuffleType.Solvable_Very_Hard:
					return ShuffleModel.ShuffleType.Solvable_Hard;
				case ShuffleModel.ShuffleType.Solvable_Hard:
					return ShuffleModel.ShuffleType.Solvable_Medium;
				case ShuffleModel.ShuffleType.Solvable_Medium:
					return ShuffleModel.ShuffleType.Solvable_Easy;
				default:
					return ShuffleModel.ShuffleType.Solvable_Easy;
			}
		}
	}
}
