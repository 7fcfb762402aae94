/*
 * Fills a text box with three localized scoring rules separated by blank lines: foundation points
 * from TowerScoreMHModule, a multiplier line and the reshuffle penalty. The multiplier line names
 * the basement event when that module is enabled and its storage is active; otherwise it shows the
 * module's rounds multiplier. Nothing is written when TowerScoreMHModule is missing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using System;
using Jalbelio.Navigation;
using Jalbelio.Analytics;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.Tower.Basement;

namespace Jalbelio.Tower
{
	public class TowerScoreRules : LanmeLia
	{

		public Text textContainer;

		private TowerScoreMHModule module;

		void Start()
		{
			base.Start();
			module = GetMHModule<TowerScoreMHModule>();

			if(module != null)
			{
				// The same dictionary is passed to GetMultiplierText, so the multiplier strings
				// also receive points, plus either event_name or multiplier.
				Dictionary<string, string> dict = new Dictionary<string, string>{{"points",string.Empty}};
				dict["points"] = module.fundation_base_score.AsString;
				string RULE_SCORE_FOUNDATIONS = Language.Get(sendToFoundationKey,dict);

				string RULE_MULTIPLIER = GetMultiplierText(dict);

				string RULE_RESHUFFLE = Language.Get(loseScoreKey);

				if(textContainer!=null)
				{
					textContainer.text = RULE_SCORE_FOUNDATIONS + Environment.NewLine + Environment.NewLine + RULE_MULTIPLIER + Environment.NewLine + Environment.NewLine + RULE_RESHUFFLE;
				}
			}
		}

		string GetMultiplierText(Dictionary<string, string> dict)
		{
			string multiplierText = string.Empty;

			BasementMHModule basementModule = LanmeLia.GetMHModule<BasementMHModule>();

			if(basementModule!=null && basementModule.enabled.AsBool && BasementPlayerStorage.Instance!=null && BasementPlayerStorage.Instance.IsActive())
			{
				dict["event_name"] = Language.Get(DashboardEventsBundles.GetNameLocalizationKey("basement_1_flash"));
				multiplierText = Language.Get("SCORING_MULTIPLIER_DURING_EVENT", dict);
			}
			else
			{
				dict["multiplier"] = module.rounds_multiplier.AsString;
				multiplierText = Language.Get("SCORING_MULTIPLIER", dict);

			}

			return multiplierText;
		}

		/// <summary>
		/// Localization keys; because they are public, each instance can use different keys.
		/// </summary>
		public string sendToFoundationKey = "SCORING_SEND_TO_FOUNDATION";
		public string loseScoreKey = "SCORING_LOSE_SCORE_HALF_TOWER";

	}
}
