/*
 * Unity component that waits for modules to finish loading. It then builds a navigation Manager
 * over the detective magic screen flow, opens the tower root screen, and requests magic and undo
 * button prefabs attached to its own GameObject. When the board reports ready after player init,
 * it stores the board model and wires both buttons to it. InitPowerUps uses whatever the prefab
 * callbacks have stored in the button fields by the time the board-ready event arrives.
 */
using Jalbelio.BoardV2;
using Jalbelio.Framework.Modules;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using AlraVex;
using UnityEngine;
using static Jalbelio.Framework.Modules.MHModuleChannel;
using static Jalbelio.Tower.TowerNavigationChannel;
using static Jalbelio.Events.StickyChannel;
using static Jalbelio.BoardV2.BoardV2Channel;
using SolitaireBoardModel = Jalbelio.BoardV2.SolitaireBoardModel;

namespace Jalbelio.Tower {
    public class TowerDetectiveMagicStarter : LanmeLia, IManagerStarter {
        private bool listenersAttached = false;

        protected GameObject magicButton;
        protected GameObject undoButton;
        protected SolitaireBoardModel boardV2;

        public TowerDetectiveMagicStarter() { }

        private void Start() {
            base.Start();

            AttachListeners();
        }

        private void AttachListeners() {
            if (listenersAttached) {
                return;
            }

            // Navigation starts only after ModulesLoadFinished, not directly from Start.
            eventBus.AddListener<ModulesLoadFinished>(this, ev => { StartNavigation(); });
        }

        public void StartNavigation() {
            Manager nav = new Manager(new TowerDetectiveMagicScreenFlow());
            nav.Setup();

            eventBus.Publish(new NavigationChannel.Open(new ApplicationRootScreen()));

            // Each button prefab is requested only while its field is still null; the callback
            // fills the field with the attached object.
            if (magicButton == null) {
                eventBus.Publish(new SlotChannel.AttachPrefab("MagicButton", "DebugMagicButtonLarge", "board_magic_button", go => { magicButton = go; }, gameObject));
            }
            if (undoButton == null) {
                eventBus.Publish(new SlotChannel.AttachPrefab("UndoButton", "UndoButton", "board_powerup_undo", go => { undoButton = go; }, gameObject));
            }

            // A new board-ready listener is added each time StartNavigation runs.
            eventBus.AddListener<BoardReadyAfterInitPlayer>(this, e => {
                boardV2 = e.boardModel;

                InitPowerUps();
            });
        }

        /// <summary>
        /// Subclasses may override this to wire other components. Undo is wired before magic, both
        /// to the same board model.
        /// </summary>
        protected virtual void InitPowerUps() {
            GameKlondikeBase.InitComponents(undoButton, boardV2);
            GameKlondikeBase.InitComponents(magicButton, boardV2);
        }

        public GameObject GetGameObject() {
            return gameObject;
        }
    }
}
