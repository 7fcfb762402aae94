/*
 * In debug builds only, registers a set of debug-menu actions under the "Reshuffle/" path by
 * publishing AddDebugFunction events on the event bus. Each action publishes its own event when
 * invoked: opening the reshuffle shop as a modal, changing the reshuffle currency with the Debug
 * source, or asking the current user board to play the reshuffle button hint.
 */
using Jalbelio.Base;
using Jalbelio.BoardV2;
using Jalbelio.Currencies;
using Jalbelio.Events;
using UnityEngine.Events;

namespace Jalbelio.Reshuffle
{
    public class DebugReshuffle : LanmeLia
    {
        private void Start()
        {
            // The return comes before base.Start, so in non-debug builds the base setup is skipped
            // as well as the debug registration.
            if (!UnityEngine.Debug.isDebugBuild)
            {
                return;
            }
            base.Start();
            AddDebug();
        }

        private void AddDebug()
        {
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Reshuffle/Open reshuffle shop",
                function = delegate
                {
                    eventBus.Publish(new Navigation.NavigationChannel.Open(new AlraVex.DrabeLia.ReshuffleShopScreen(Navigation.Manager.ScreenType.Modal), DRADAFEN.ShopType.defaultReshuffleShop));
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Reshuffle/Clear reshuffle",
                function = delegate
                {
                    // Lowers the count by subtracting ten million through the ordinary
                    // quantity-update event rather than setting a value.
                    eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Reshuffle>(-10000000, CurrencyUpdateSource.Debug, null));
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Reshuffle/Reshuffle +1",
                function = delegate
                {
                    eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Reshuffle>(1, CurrencyUpdateSource.Debug, null));
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Reshuffle/Reshuffle +10",
                function = delegate
                {
                    eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Reshuffle>(10, CurrencyUpdateSource.Debug, null));
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Reshuffle/Reshuffle +10",
                function = delegate
                {
                    eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Reshuffle>(10, CurrencyUpdateSource.Debug, null));
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Reshuffle/Reshuffle HINT",
                function = delegate
                {
                    // The hint is published on the user board's own bus, where ReshuffleButton
                    // subscribes once a game has started. With no game instance, no board or no
                    // board bus, the action does nothing.
                    if (GameKlondikeBase.Instance != null)
                    {
                        SolitaireBoardModel userBoard = GameKlondikeBase.Instance.GetUserBoard();
                        if (userBoard != null && userBoard.myBus != null)
                        {
                            userBoard.myBus.Publish(new BoardV2Channel.AnimateReshuffleButtonHint());
                        }
                    }
                }
            });
        }
    }
}
