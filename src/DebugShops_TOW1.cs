/*
 * Registers debug menu entries that open individual shop screens as modals or make the next
 * purchase validation fail. Start does nothing outside debug builds; otherwise it runs the base
 * start and then publishes one AddDebugFunction per entry, each pairing a slash-separated menu
 * name with an action that runs when the entry is chosen.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using Jalbelio.Navigation;
using DRADAFEN;
using AlraVex;
using static AlraVex.DrabeLia;
using DRADAFEN.UnityIAP;

/// <summary> Debug methods for shops </summary>
public class DebugShops_TOW1 : LanmeLia
{
    private static UnityEngine.Events.UnityAction ayy;
    
	private void Start()
	{
        // Returning here also skips base.Start, so in non-debug builds none of the base start-up
        // runs either.
        if (!Debug.isDebugBuild) return;

        base.Start();
        AddDebug();
	}

    protected void AddDebug()
    {
        eventBus.Publish(new AddDebugFunction()
        {
            name = "Shops/Open shop",
            function = () =>
            {
                // Each entry passes a new modal screen together with a ShopType as the navigation
                // arguments for that screen.
                eventBus.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.MagicShopScreen(Jalbelio.Navigation.Manager.ScreenType.Modal), ShopType.defaultShop));
            }
        });

        eventBus.Publish(new AddDebugFunction()
        {
            name = "Shops/Open new game shop",
            function = () =>
            {
                eventBus.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.NewGameShopScreen(Jalbelio.Navigation.Manager.ScreenType.Modal), ShopType.newGameShop));
            }
        });
        
        eventBus.Publish(new AddDebugFunction()
        {
            name = "Shops/Open upsale shop",
            function = () =>
            {
                eventBus.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.UpsaleShopScreen(Jalbelio.Navigation.Manager.ScreenType.Modal), ShopType.upsaleShop));
            }
        });
        
        eventBus.Publish(new AddDebugFunction()
        {
            name = "Shops/Open reshuffle shop",
            function = () =>
            {
                eventBus.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.ReshuffleShopScreen(Jalbelio.Navigation.Manager.ScreenType.Modal), ShopType.defaultReshuffleShop));
            }
        });
        
        eventBus.Publish(new AddDebugFunction()
        {
            name = "Shops/Next validation fail",
            function = () =>
            {
                // The flag is only set here and is read by UnityIAPValidator; this entry just arms
                // it for the next validation.
                UnityIAPValidator.failNextValidation = true;
            }
        });
    }
}
