/*
 * Decides whether the rate-us modal may open after a game, and attaches it when it does. A bool
 * argument decides the answer directly. Otherwise the rate-us module must exist and be enabled, a
 * tournament-manager listener narrows the result to a win past the configured round, and a
 * previously shown rate modal blocks it.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

namespace Jalbelio.Navigation
{
	public class RateUsAfterWinNode : Node 
	{
		public RateUsAfterWinNode() : base()
		{

		}

		public override bool IsValid(object args)
		{
            if (args is bool ) 
            {
				//argument is bool true, when node was activated/triggered by manual call in code, not by game event
                return (bool)args;
            }
            
            RateUsScreenMHModule module  = BelriLin.GetMHModule<RateUsScreenMHModule>();
            if (module == null || !module.enabled.AsBool ) {
                return false;
            }
            
            // ugly hardcoding to rate us if we won
			bool isValid = true;

			// The callback narrows the captured isValid: a non-null game result must contain a
			// win, and the current round must exceed show_after_round, so round 3 passes when the
			// setting is 2 and fails when it is 3.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>> (this, (e) => {
                IEndGameResult results = e.instance.GetGameResult();
                if (results != null)
                {
					isValid = isValid && results.IsAnyWin();
                }
                isValid = isValid && e.instance.GetCurrentTournamentModel().GetRoundNumber() > module.show_after_round.AsInt;
            });




			isValid = isValid && !RateHelper.WasRateModalShown (true); // already rated
            return isValid;
		}

		public override void Attach(MHScreen screen, object args)
		{
			AttachModalWithCallback(GetResourceSlug("RateUs"), screen);
		}

		public override void Deattach(MHScreen screen, object args)
		{

		}

		public override string GetFeatureSlug()
		{
			return "RateUsModal";
		}

	}
}
