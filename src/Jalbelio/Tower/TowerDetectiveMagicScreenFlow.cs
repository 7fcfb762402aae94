/*
 * Screen flow for the tower detective magic setup. It maps screens to the screens that follow
 * them, keyed by class Name, and registers a navigation node per screen type name on the event
 * bus. The dictionary keys must match names passed to RegisterNode for the two to line up.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using AlraVex;
using static AlraVex.DrabeLia;
using static Jalbelio.Events.StickyChannel;

namespace Jalbelio.Tower {
    public class TowerDetectiveMagicScreenFlow : BelriLin, IScreenFlow {
        /// <summary>
        /// Each key is a screen class's short Name, not its full name. Each value lists the screens
        /// that follow that screen, and three keys map to empty arrays.
        /// </summary>
        private Dictionary<string, MHScreen[]> screenFlow;

        public TowerDetectiveMagicScreenFlow() {
            screenFlow = new Dictionary<string, MHScreen[]>
            {
                { typeof(ApplicationStartMetaScreen).Name,  new MHScreen[]{ new TowerNavigationChannel.GameScreen(Manager.ScreenType.Screen)} },
                { typeof(TowerNavigationChannel.TowerGameMetaScreen).Name,  new MHScreen[]{
                }},
                { typeof(GameEndMetaScreen).Name,  new MHScreen[]{
                }},
                { typeof(DashboardEventPopupMetaScreen).Name,  new MHScreen[]{
                }}
            };
        }

        public void Setup(Manager nav, IEventBus bus) {
            bus.Publish(new RegisterNode(typeof(TowerNavigationChannel.ApplicationRootScreen).Name,      new TowerRootNode()));

            // Meta screens are registered with a null node rather than a node instance.
            bus.Publish(new RegisterNode(typeof(ApplicationStartMetaScreen).Name,                         null));
            bus.Publish(new RegisterNode(typeof(TowerNavigationChannel.TowerGameMetaScreen).Name,         null));
            bus.Publish(new RegisterNode(typeof(GameEndMetaScreen).Name,                                  null));

            bus.Publish(new RegisterNode(typeof(TowerNavigationChannel.GameScreen).Name,                  new DebugGameTowerNode()));

            bus.Publish(new RegisterNode(typeof(RateUsScreen).Name,                                       new RateUsAfterWelcomeGiftNode()));
            bus.Publish(new RegisterNode(typeof(DashboardEventPopupMetaScreen).Name,                      null));

            // The detective magic screen gets a node here, though no flow entry lists it as a
            // following screen.
            bus.Publish(new RegisterNode(typeof(TowerNavigationChannel.DetectiveMagicScreen).Name,        new DetectiveMagicNode()));
        }

        public Dictionary<string, MHScreen[]> GetScreens() {
            return screenFlow;
        }
    }
}
