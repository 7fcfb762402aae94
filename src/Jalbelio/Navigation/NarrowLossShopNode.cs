/*
 * Navigation node that decides whether to offer the narrow loss shop after a tournament round and
 * attaches it. IsValid first requires that the shop has not already been opened. It then either
 * accepts a true bool argument as a forced open or checks that the user has no magic and just lost
 * by a small margin with face-down cards left. Attach marks the shop as opened and listens for the
 * next round start, which clears that mark, so the shop is offered once per round.
 */
using UnityEngine;
using Jalbelio.TelvoZo;
using Jalbelio.Events;
using AlraVex;
using Jalbelio.Currencies;

namespace Jalbelio.Navigation
{
    /// Will attempt to open the Narrow Loss Shop depending on the args and user state
    public class NarrowLossShopNode : Node
    {
        /// <summary>
        /// Largest loss margin that still counts as narrow, inclusive: losing by 3 qualifies,
        /// losing by 4 does not.
        /// </summary>
        public static int maxPointDifference = 3;
        private bool alreadyOpened;
        private BaseTournamentManager tm;

        public NarrowLossShopNode()
        {
            eventBus.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager>>(this, (ev) =>
            {
                tm = ev.instance;
            });
        }

        public override bool IsValid(object args)
        {
            // Checked first, so even a forced open is refused until the next round start resets
            // the flag.
            if (alreadyOpened)
                return false;

            // Any argument other than a boxed true goes on to the normal checks.
            if (args is bool && (bool)args)
                return true;

            int currentMagic = 0;
            eventBus.Publish(new Jalbelio.Currencies.CurrenciesChannel.GetAvailableCurrency<Jalbelio.Currencies.Currency.Magic>(
                new Jalbelio.Currencies.CurrenciesChannel.UserAvailableCurrency((magic, timestamp) =>
                {
                    currentMagic = magic;
                })));

            // A user holding any magic is not offered the shop.
            if (currentMagic > 0)
                return false;

            bool shouldOpen = false;

            if (tm == null)
            {
                Debug.LogError("NarrowLossShopNode does not have TournamentManager");
            }
            else
            {
                // the legacy end game result solitaire
                EndGameResult result = tm.GetGameResult() as EndGameResult;

                // Legacy results are tried first, and the BoardV2 result only when the result is
                // not an EndGameResult; both must be a loss within maxPointDifference with
                // face-down cards left.
                if (result == null)
                {
                    var boardResults = tm.GetGameResult() as Jalbelio.BoardV2.EndGameResultBoardV2;
                    if (boardResults == null)
                    {
                        Logger.Error("Trying to shop narrow loss shop from outside a tournament!");
                        shouldOpen = false;
                    }
                    else if (boardResults.GetResult() == ResultType.Lost
                        && boardResults.GetLossPointDifference() <= maxPointDifference
                        && boardResults.HasFaceDownCards())
                    {
                        shouldOpen = true;
                    }
                }
                else if (result.GetResult() == ResultType.Lost
                    && result.GetLossPointDifference() <= maxPointDifference
                    && result.HasFaceDownCards())
                {
                    shouldOpen = true;
                }
            }

            Logger.Info("NLS : Should open narrow loss shop " + shouldOpen);
            return shouldOpen;
        }

        public override void Attach(MHScreen screen, object args)
        {
            ignoreEnterTransition = true;
            ignoreExitTransition = true;

            AddListeneres();
            // The flag is set when the modal attaches, not when it closes, so later IsValid calls
            // in the same round return false.
            alreadyOpened = true;

            AttachModalWithCallback(GetResourceSlug("NarrowLossShop"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override NodeResources GetResourcePaths()
        {
            return null;
        }

        public override string GetFeatureSlug()
        {
            return "ShopModals";
        }

        private void AddListeneres()
        {
            eventBus.AddListener<NavigationChannelTournament.TournamentRoundStart>(this, (ev) =>
            {
                alreadyOpened = false;
            });
        }
    }
}
