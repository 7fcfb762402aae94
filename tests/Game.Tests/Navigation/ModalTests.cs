/*
 * Runs a modal's lifecycle through the navigation manager, using real slot roots and prefab files
 * written at test time. Boot resets the engine and the bus, writes Content.prefab and Plain.prefab
 * into a TestPopup folder under a fresh temp root, adds that root to the resource folders, builds
 * the navigation roots, sets up a Manager with Flow and opens Root. Flow registers one node per
 * screen class name. PopupNode and GameStartNode attach Content, whose Listener records each modal
 * event into the static list; TournamentTreeNode attaches Plain, which has no listener. The tests
 * compare the recorded order and check which slots still hold a ModalViewModel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Navigation
{
    /// <summary>
    /// A modal opened by a node through the player's navigation roots (MHNavManager, SlotManager,
    /// the modal prefabs of src/Resources/MHModal).
    /// </summary>
    public class ModalTests
    {
        /// <summary>
        /// Each screen class name matches a RegisterNode key in Flow; Popup goes on the Popup
        /// layer, while Tree and Start go on the Modal layer.
        /// </summary>
        public class Root : RootScreen { public Root() : base(false) { } }
        public class Popup : MHScreen { public Popup() : base(false, Manager.ScreenType.Popup) { } }
        public class Tree : MHScreen { public Tree() : base(false, Manager.ScreenType.Modal) { } }
        public class Start : MHScreen { public Start() : base(false, Manager.ScreenType.Modal) { } }

        /// <summary>
        /// Static so that Listener components built from the prefab file can record into it; Boot
        /// clears it.
        /// </summary>
        public static List<string> events = new List<string>();

        /// <summary>The content's listener: ends its enter at once and closes the modal when asked to.</summary>
        public class Listener : MonoBehaviour, IModalEventListener
        {
            /// <summary>
            /// Set on Attach; TouchClose and Enter use it, so they rely on Attach having come
            /// first.
            /// </summary>
            ModalViewModel view;
            public void AtModalAttach(ModalChannel.AtModalAttach e) { view = e.modalViewModel; events.Add("Attach"); }
            public void AtModalShow(ModalChannel.AtModalShow e) { events.Add("Show"); }
            public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) { events.Add("Overlay"); }
            /// <summary>
            /// Finish leads to the sequence the first test expects after TouchClose: Exit,
            /// Deattach, OutFinished, Detach.
            /// </summary>
            public void AtModalClickClose(ModalChannel.AtModalTouchClose e) { events.Add("TouchClose"); view.Finish(); }
            public void AtModalHide(ModalChannel.AtModalHide e) { events.Add("Hide"); }
            public void AtModalDetach(ModalChannel.AtModalDetach e) { events.Add("Detach"); }
            /// <summary>
            /// Ending the enter at once lets Show follow within the same step, which gives Attach,
            /// Enter, Show, InFinished.
            /// </summary>
            public void AtModalEnter(ModalChannel.AtModalEnter e) { events.Add("Enter"); view.node.AfterEnterAnimationFinished(); }
            public void AtModalExit(ModalChannel.AtModalExit e) { events.Add("Exit"); }
            public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) { events.Add("InFinished"); }
            public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) { events.Add("OutFinished"); }
        }

        public class PopupNode : Node
        {
            public override bool IsValid(object args) { return true; }
            /// <summary>
            /// The feature slug matches the TestPopup folder that Boot writes, and Content is the
            /// prefab carrying the test_popup label and the Listener.
            /// </summary>
            public override void Attach(MHScreen screen, object args) { AttachModalWithCallback(GetResourceSlug("Content"), screen); }
            /// <summary>
            /// Recorded between Exit and OutFinished in the close order.
            /// </summary>
            public override void Deattach(MHScreen screen, object args) { events.Add("Deattach"); }
            public override string GetFeatureSlug() { return "TestPopup"; }
        }

        /// <summary>Named as the nodes of NodeTransitionsViewModel's tree-to-start hand-over.</summary>
        public class TournamentTreeNode : PopupNode
        {
            /// <summary>
            /// Plain carries only the tree_slot label and no Listener, so a Tree modal adds nothing
            /// to events.
            /// </summary>
            public override void Attach(MHScreen screen, object args) { AttachModalWithCallback(GetResourceSlug("Plain"), screen); }
        }

        public class GameStartNode : PopupNode
        {
        }

        /// <summary>
        /// Attaches nothing; it is only the base that every other screen opens above.
        /// </summary>
        public class RootNode : Node
        {
            public override bool IsValid(object args) { return true; }
            public override void Attach(MHScreen screen, object args) { }
            public override void Deattach(MHScreen screen, object args) { }
            public override string GetFeatureSlug() { return "root"; }
        }

        public class Flow : IScreenFlow
        {
            public void Setup(Manager nav, IEventBus bus)
            {
                bus.Publish(new StickyChannel.RegisterNode(nameof(Root), new RootNode()));
                bus.Publish(new StickyChannel.RegisterNode(nameof(Popup), new PopupNode()));
                bus.Publish(new StickyChannel.RegisterNode(nameof(Tree), new TournamentTreeNode()));
                bus.Publish(new StickyChannel.RegisterNode(nameof(Start), new GameStartNode()));
            }

            /// <summary>
            /// An empty map means no screen is expanded into a flow, so only explicit Opens show
            /// anything.
            /// </summary>
            public Dictionary<string, MHScreen[]> GetScreens() { return new Dictionary<string, MHScreen[]>(); }
        }

        private static void Boot()
        {
            Engine.Reset();
            // Listeners left by an earlier test are removed before the new Manager subscribes.
            EventBus.Instance.ClearAllEventListeners();
            events.Clear();
            ResourceFolders.Use(null);
            string folder = Path.Combine(Path.GetTempPath(), "nav-tests-" + Guid.NewGuid().ToString("N"), "TestPopup");
            Directory.CreateDirectory(folder);
            // The label test_popup names the slot that the modal lands in, as in
            // CanvasPopup/test_popup below.
            File.WriteAllText(Path.Combine(folder, "Content.prefab"),
                "{\"name\":\"Content\",\"components\":[{\"type\":\"Jalbelio.Modals.ModalInsertable\",\"fields\":{\"labels\":[\"test_popup\"]}}," +
                "{\"type\":\"" + typeof(Listener).FullName + "\"}]}");
            File.WriteAllText(Path.Combine(folder, "Plain.prefab"),
                "{\"name\":\"Plain\",\"components\":[{\"type\":\"Jalbelio.Modals.ModalInsertable\",\"fields\":{\"labels\":[\"tree_slot\"]}}]}");
            // The parent of TestPopup becomes the root, so the feature folder and the prefab name
            // resolve under it.
            ResourceFolders.Roots.Add(Path.GetDirectoryName(folder));
            Player.SceneSetup.BuildNavigationRoots();
            // One step after building the roots and before the Manager is set up.
            Engine.Step();
            new Manager(new Flow()).Setup();
            EventBus.Instance.Publish(new NavigationChannel.Open(new Root()));
        }

        [Fact]
        public void A_node_modal_is_attached_shown_and_closed_by_its_close_button_through_navigation()
        {
            Boot();
            EventBus.Instance.Publish(new NavigationChannel.Open(new Popup()));

            GameObject closeButton = Player.UiInspector.Find("MHNavManager/CanvasPopup/test_popup/modal_base(Clone)/CloseModalButton");
            Assert.NotNull(closeButton);
            // A plain open has no Enter, and all three events arrive without stepping.
            Assert.Equal(new[] { "Attach", "Show", "InFinished" }, events);

            events.Clear();
            Player.UiInspector.Tap(closeButton);
            Engine.Step();

            Assert.Equal(new[] { "TouchClose", "Exit", "Deattach", "OutFinished", "Detach" }, events);
            // After closing, the popup slot no longer holds a modal view.
            Assert.Null(GameObject.Find("MHNavManager").transform.Find("CanvasPopup/test_popup").GetComponentInChildren<ModalViewModel>());
        }

        /// <summary>
        /// A plain enter skips the Enter hand-shake (Attach, Show, InAnimationFinished above); a
        /// modal that takes over from a closing one enters with Enter before Show, as
        /// GameStartModal needs to start its countdown on Show.
        /// </summary>
        [Fact]
        public void A_modal_entering_through_a_transition_gets_Enter_before_Show_once_the_closing_modal_left()
        {
            Boot();
            EventBus.Instance.Publish(new NavigationChannel.Open(new Tree()));
            Engine.Step();
            Engine.Step();

            // Tree is closed and Start is opened in the same frame, so Start takes over from a
            // modal that is still closing.
            EventBus.Instance.Publish(new NavigationChannel.Close(new Tree()));
            events.Clear();
            EventBus.Instance.Publish(new NavigationChannel.Open(new Start()));
            // Only Attach happens at once; Enter and Show wait until a step lets Tree leave.
            Assert.Equal(new[] { "Attach" }, events);
            Engine.Step();

            Assert.Equal(new[] { "Attach", "Enter", "Show", "InFinished" }, events);
            // Tree's modal is gone from its slot by the time Start has shown.
            Assert.Null(GameObject.Find("MHNavManager").transform.Find("CanvasModal/tree_slot").GetComponentInChildren<ModalViewModel>());
        }
    
        /// <summary>
        /// Each content label names its own slot on the layer: two modals open on one layer both
        /// stay, and closing one leaves the other.
        /// </summary>
        [Fact]
        public void Two_modals_on_one_layer_keep_their_own_slots()
        {
            Boot();
            EventBus.Instance.Publish(new NavigationChannel.Open(new Tree()));
            Engine.Step();
            EventBus.Instance.Publish(new NavigationChannel.Open(new Start()));
            Engine.Step();
            Transform layer = GameObject.Find("MHNavManager").transform.Find("CanvasModal");
            // Tree is in tree_slot and Start (Content) is in test_popup, both on the Modal canvas.
            Assert.NotNull(layer.Find("tree_slot").GetComponentInChildren<ModalViewModel>());
            Assert.NotNull(layer.Find("test_popup").GetComponentInChildren<ModalViewModel>());

            EventBus.Instance.Publish(new NavigationChannel.Close(new Start()));
            Engine.Step();
            // Closing Start empties only its own slot and leaves Tree's modal in place.
            Assert.Null(layer.Find("test_popup").GetComponentInChildren<ModalViewModel>());
            Assert.NotNull(layer.Find("tree_slot").GetComponentInChildren<ModalViewModel>());
        }
    }
}
