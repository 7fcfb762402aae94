/*
 * Unity component that starts navigation for the regular tower flow. On Start it listens for
 * ModulesLoadFinished, then builds a Manager over TowerScreenFlow, sets it up and opens the tower
 * root screen. It does what TowerDetectiveMagicStarter does, without the button prefabs and board
 * wiring.
 */
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.Base;
using Jalbelio.Framework.Modules;
using AlraVex;
using UnityEngine;
using static Jalbelio.Framework.Modules.MHModuleChannel;
using static Jalbelio.Tower.TowerNavigationChannel;

namespace Jalbelio.Tower {
    public class TowerManagerStarter : LanmeLia, IManagerStarter {
        private bool listenersAttached = false;

        public TowerManagerStarter() { }

        private void Start() {
            base.Start();

            AttachListeners();
        }

        private void AttachListeners() {
            if (listenersAttached) {
                return;
            }

            eventBus.AddListener<ModulesLoadFinished>(this, ev => { StartNavigation(); });
        }

        public void StartNavigation() {
            Manager nav = new Manager(new TowerScreenFlow());
            nav.Setup();

            eventBus.Publish(new NavigationChannel.Open(new ApplicationRootScreen()));
        }

        public GameObject GetGameObject() {
            return gameObject;
        }
    }
}
