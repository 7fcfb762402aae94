using System.Collections.Generic;

using Jalbelio.Events;
using Jalbelio.Currencies;
using Jalbelio.CIL;

namespace AlraVex
{
	/// <summary>
	/// Labels a new user as a potential whale from play and magic spending in the current session.
	/// It also supplies that label as a tracking extra.
	/// </summary>
	public class UserExtraInfo : Jalbelio.Base.BelriLin
	{
		public static string userLabelKey = "user_label";
		public static string potentialWhaleKey = "potential_whale";

		CILManager cilManager;
		bool newUserThisSession;
		bool listenersAdded;
		int magicUsedThisSession;
		int roundsPlayedThisSession;

		public UserExtraInfo()
		{
			AddListeners();
		}

		protected void AddListeners()
		{
			// The guard keeps listeners from being registered twice, which would double count
			// magic and rounds.
			if (listenersAdded) return;
			listenersAdded = true;
			
			EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, AtMagicQuantityUpdate);
			EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtTournamentRoundEnd);
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, (ev) => {
				cilManager = ev.instance;
				// The new-user flag is only ever set here. It stays true for the rest of the
				// session once the cloud document says the user is new.
				if (cilManager != null && cilManager.currentDocument != null && cilManager.currentDocument.isNewUser) { newUserThisSession = true; }
			  });
		}
		
		protected void AtMagicQuantityUpdate(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic> e)
		{
			//Project specific logic for a potential user: first rounds have magic for free
			//So we check the magic being traded -1 (spent)
			if (e.GetDifference() < 0)
			{	
				// The difference is negative on spending, so it is negated. For example, a
				// difference of -3 adds 3.
				magicUsedThisSession += -1 * e.GetDifference();
				CheckIfPotentialWhale();
			}
		}

		protected void AtTournamentRoundEnd(NavigationChannelTournament.TournamentRoundEnd e)
		{
			//Project specific logic for a potential user: first rounds give most rewards
			if (e.gameResult.IsAnyWin() || e.gameResult.IsAnyLose())
			{
				++roundsPlayedThisSession;
				CheckIfPotentialWhale();
			}
		}

		protected void CheckIfPotentialWhale()
		{
			bool isPotentialWhale = false;
			// If the label field holds any non-empty value, no new label is published.
			bool isUserLabelled = cilManager != null && cilManager.currentDocument != null && !string.IsNullOrEmpty((string)cilManager.currentDocument.projectCustomDataFields[userLabelKey]);
			if (!isUserLabelled && newUserThisSession)
			{
				//Criteria:  at least 10 games, 2 magic used but lots of rewards OR at least 15 games, at least 1 magic but not so many rewards
				if ((roundsPlayedThisSession >= 10 && magicUsedThisSession >= 2) || (roundsPlayedThisSession >= 15 && magicUsedThisSession >= 1))
					isPotentialWhale = true;
			}

			if (isPotentialWhale)
			{
				Logger.Info("Set user status: potential_whale");
				// This can publish again on every later magic or round event in the session until
				// the cloud document carries the label.
				EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(userLabelKey, potentialWhaleKey, false));
			}
		}

		protected bool IsUserPotentialWhale()
		{
			// Any non-empty label counts here, not only potentialWhaleKey.
			if (cilManager != null && cilManager.currentDocument != null && !string.IsNullOrEmpty((string)cilManager.currentDocument.projectCustomDataFields[userLabelKey]))
			{
				return true;
			}
	
			return false;
		}

		public Dictionary<TrackingBase.Extras, string> GetUserExtras()
		{
			Dictionary<TrackingBase.Extras, string> extrasDict = new Dictionary<TrackingBase.Extras, string>();
			//specific project user distinctions go here
			if (IsUserPotentialWhale())
			{
				extrasDict.Add(TrackingBase.Extras.USER_LABEL, potentialWhaleKey);
			}

			return extrasDict;
		}
	}
}
