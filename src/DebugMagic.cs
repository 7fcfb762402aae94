/*
 * Registers Magic entries in the debug menu, in debug builds only. Each one is published as an
 * AddDebugFunction whose action later deletes the stored Magic quantity, changes the live balance,
 * plays the magic button hint on the current board or resets the daily free cooldown.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using static Jalbelio.Events.StickyChannel;
using AlraVex;
using Jalbelio.BoardV2;

public class DebugMagic : LanmeLia
{
    private MagicManager magicManager;

    private void Start()
    {
        // Returning before base.Start means no setup and no debug entries at all in release
        // builds.
        if (!Debug.isDebugBuild)
        {
            return;
        }

        base.Start();

        // The manager arrives through a provider event; only the cooldown entry reads it, when
        // that entry is run.
        eventBus.AddListener<ProviderRequestAsync<MagicManager>>(this, ev => { this.magicManager = ev.instance; });

        AddDebug();
    }

    protected void AddDebug()
    {
        eventBus.Publish(new AddDebugFunction()
        {
            name = "Magic/HARD delete magic",
            function = () =>
            {
                // Deletes the stored key directly and saves PlayerPrefs, without publishing any
                // currency event.
                MHPlayerPrefs.DeletePref("ppKeyMagicQuantity");
                PlayerPrefs.Save();
            }
        });
        eventBus.Publish(new AddDebugFunction()
        {
            name = "Magic/Clear magic",
            function = () =>
            {
                // A large negative update meant to bring the balance down to nothing, through the
                // normal currency event path.
                eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(-10000000, CurrencyUpdateSource.Debug, null));
            }
        });
        eventBus.Publish(new AddDebugFunction()
        {
            name = "Magic/Magic +1",
            function = () =>
            {
                eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(1, CurrencyUpdateSource.Debug, null));
            }
        });
        eventBus.Publish(new AddDebugFunction()
        {
            name = "Magic/Magic +10",
            function = () =>
            {
                eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(10, CurrencyUpdateSource.Debug, null));
            }
        });
        eventBus.Publish(new AddDebugFunction()
        {
            name = "Magic/Magic +100",
            function = () =>
            {
                eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(100, CurrencyUpdateSource.Debug, null));
            }
        });
        eventBus.Publish(new AddDebugFunction()
        {
            name = "Magic/Magic HINT",
            function = () =>
            {
                // Each step is null-checked because the entry can run when no game or board
                // exists.
                if (GameKlondikeBase.Instance != null)
                {
                    var userBoard = GameKlondikeBase.Instance.GetUserBoard();
                    if (userBoard != null && userBoard.myBus != null)
                    {
                        userBoard.myBus.Publish(new BoardV2Channel.AnimateMagicButtonHint());
                    }
                }
            }
        });

        // The cooldown entry is added only if the daily free feature was active when the menu was
        // built.
        if (GetMHModule<MagicMHModule>().IsFreeDailyActive())
        {
            eventBus.Publish(new AddDebugFunction()
            {
                name = "Magic/Clear DailyFree CD",
                function = () =>
                {
                    this.magicManager.GetDailyCooldown().SetLastClaim(90000);
                }
            });
        }
    }
}
