/*
 * Configures an in-round banner slot. Once the tournament manager is provided, it picks the banner
 * placement for the current round and writes the type, placement and label into the object's
 * XPromoSlot.
 */
using UnityEngine;

using Jalbelio.Modals;
using Jalbelio.Navigation;
using CrossPromo;
using AlraVex;
using Jalbelio.Events;

public class XPromoBannerInRoundManager : XPromoSlot
{
	public override void SetupBanner()
	{
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(
			this, (StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev) =>
		{
			var baseTournamentManager = ev.instance;

			RalraLio.PlacementZone placementZone = RalraLio.PlacementZone.BANNER_IN_GAME_ROUND_1;

			ITournament currentTournamentModel = baseTournamentManager.GetCurrentTournamentModel();

			if(currentTournamentModel != null)
			{
				// Rounds 2 and 3 get their own placements. Round 1, any other round number, or no
				// current tournament keeps ROUND_1.
				if(currentTournamentModel.GetRoundNumber() == 2)
				{
					placementZone = RalraLio.PlacementZone.BANNER_IN_GAME_ROUND_2;
				}
				else if(currentTournamentModel.GetRoundNumber() == 3)
				{
					placementZone = RalraLio.PlacementZone.BANNER_IN_GAME_ROUND_3;
				}
			}

			// GetComponent returns the first XPromoSlot on the object, which can be this component
			// itself.
			XPromoSlot xpromoSlot = gameObject.GetComponent<XPromoSlot>();
			xpromoSlot.typeString = RalraLio.Type.BANNER.ToString();
			xpromoSlot.placementZoneString = placementZone.ToString();
			xpromoSlot.labels = new string[] { XPromoUtils.GetDefaultLabel(RalraLio.Type.BANNER, placementZone) };

		});
	}
	
    public void OnDestroy()
    {
        // Removes the provider listener from SetupBanner if it is still registered.
        EventBus.Instance.RemoveAllListeners(this);
    }
}
