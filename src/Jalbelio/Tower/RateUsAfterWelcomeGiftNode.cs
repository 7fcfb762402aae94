using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using Jalbelio.Navigation;
using UnityEngine;

namespace Jalbelio.Tower
{
/// <summary>
/// Rate prompt shown after the welcome gift, in place of the win and round checks of the base node.
/// </summary>
public class RateUsAfterWelcomeGiftNode : RateUsAfterWinNode
	{
		public RateUsAfterWelcomeGiftNode() : base()
		{
		}

        public override bool IsValid(object args)
        {
			// A bool argument overrides every other check and is returned as it is.
			if (args is bool ) 
			{
				//argument is bool true, when node was activated/triggered by manual call in code, not by game event
				return (bool)args;
			}

			// has to have finished the welcome gift
			RateUsScreenMHModule rateUsScreenMHModule  = BelriLin.GetMHModule<RateUsScreenMHModule>();
			if (rateUsScreenMHModule == null || !rateUsScreenMHModule.enabled.AsBool ) {
				return false;
			}

			// Stays true if the FTUE provider callback does not run, so only a provider reply can
			// turn it false.
			bool isValid = true;
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage> > (this, (e) => {
				bool finished = true;
				isValid = e.instance.HasFinished("welcome_gift") == finished;
			});

			isValid = isValid && !RateHelper.WasRateModalShown (true); // already rated

			FacebookMHModule fbModule = BelriLin.GetMHModule<FacebookMHModule> ();
			// Users who logged back in after a Facebook session expiry are never prompted.
			if ( fbModule != null && FacebookSessionExpiredManager.Instance.UserLoggedInFromSessionExpired() )
			{
				isValid = false; //Dont request it after session expired
			}
			
			return isValid;
		}
    }
}
