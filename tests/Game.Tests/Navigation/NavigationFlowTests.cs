/*
 * Checks the Manager's flow rules with nodes that write to a shared log. Start resets the engine
 * and the bus, builds a TestFlow and sets up a Manager on it, then opens TestRoot. Its RootNode
 * opens StartMeta, which GetScreens expands into A, then BeforeMeta's B, E and C, then D. The
 * tests close, continue, reset or open screens and compare the log, or the answers given to Open's
 * callback, with the expected order.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Navigation;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Navigation
{
    /// <summary>
    /// A flow shaped like the games' own: the root opens StartMeta = [A, BeforeMeta = [B, E, C], D];
    /// B says it is not valid, E fails while attaching (a node whose parts are missing).
    /// </summary>
    public class NavigationFlowTests
    {
        public class TestRoot : RootScreen { public TestRoot() : base(false) { } }
        /// <summary>
        /// The two meta screens pass true and the leaf screens pass false; the meta screens are
        /// registered with null nodes and appear as GetScreens keys.
        /// </summary>
        public class StartMeta : MHScreen { public StartMeta() : base(true) { } }
        public class BeforeMeta : MHScreen { public BeforeMeta() : base(true) { } }
        public class A : MHScreen { public A() : base(false) { } }
        public class B : MHScreen { public B() : base(false) { } }
        public class C : MHScreen { public C() : base(false) { } }
        public class D : MHScreen { public D() : base(false) { } }
        public class E : MHScreen { public E() : base(false) { } }
        public class X : MHScreen
        {
            public X() : base(false) { }
            /// <summary>
            /// Used by GetScreens to list X on the Popup layer.
            /// </summary>
            public X(Manager.ScreenType screenType) : base(false, screenType) { }
        }

        public class RecordingNode : Node
        {
            /// <summary>
            /// The same list as TestFlow.log, so every node writes into one ordered record.
            /// </summary>
            public List<string> log;
            public string name;
            /// <summary>
            /// B is always false; with noneValid every RecordingNode is false.
            /// </summary>
            public bool valid = true;

            public override bool IsValid(object args) { return valid; }
            public override void Attach(MHScreen screen, object args) { log.Add("open " + name); }
            public override void Deattach(MHScreen screen, object args) { log.Add("close " + name); }
            public override void Resume(object args) { log.Add("resume " + name); }
            public override string GetFeatureSlug() { return name; }
        }

        public class FailingNode : RecordingNode
        {
            /// <summary>
            /// Throws before logging, so E never shows "open E" and the flow goes on to C.
            /// </summary>
            public override void Attach(MHScreen screen, object args) { throw new System.InvalidOperationException("missing part"); }
        }

        /// <summary>Like ApplicationRootNode: opens the start flow, again on Resume unless given a screen.</summary>
        public class RootNode : RecordingNode
        {
            public override void Attach(MHScreen screen, object args)
            {
                base.Attach(screen, args);
                // Opening StartMeta from Attach gives the start log "open Root", "open A".
                eventBus.Publish(new NavigationChannel.Open(new StartMeta()));
            }

            public override void Resume(object args)
            {
                base.Resume(args);
                // ResetStack(new D()) passes D here and gives "resume Root", "open D"; with no
                // screen, StartMeta starts again at A.
                eventBus.Publish(new NavigationChannel.Open(args as MHScreen ?? new StartMeta()));
            }
        }

        public class TestFlow : IScreenFlow
        {
            public List<string> log = new List<string>();
            public Dictionary<string, Node> nodes = new Dictionary<string, Node>();
            public bool noneValid;

            public void Setup(Manager nav, IEventBus bus)
            {
                bus.Publish(new StickyChannel.RegisterNode(nameof(TestRoot), new RootNode { log = log, name = "Root" }));
                // No node for the meta screens; they only group the screens listed under their
                // keys.
                bus.Publish(new StickyChannel.RegisterNode(nameof(StartMeta), null));
                bus.Publish(new StickyChannel.RegisterNode(nameof(BeforeMeta), null));
                foreach (string name in new[] { "A", "B", "C", "D", "X" })
                {
                    nodes[name] = new RecordingNode { log = log, name = name, valid = !noneValid && name != "B" };
                    bus.Publish(new StickyChannel.RegisterNode(name, nodes[name]));
                }
                bus.Publish(new StickyChannel.RegisterNode(nameof(E), new FailingNode { log = log, name = "E" }));
            }

            public Dictionary<string, MHScreen[]> GetScreens()
            {
                return new Dictionary<string, MHScreen[]>
                {
                    [nameof(StartMeta)] = new MHScreen[] { new A(), new BeforeMeta(), new D() },
                    [nameof(BeforeMeta)] = new MHScreen[] { new B(), new E(), new C() },
                    // A plain screen as a flow key: opening it opens the screen listed, here on
                    // another layer.
                    [nameof(X)] = new MHScreen[] { new X(Manager.ScreenType.Popup) },
                };
            }
        }

        /// <summary>
        /// noneValid must be set before Manager.Setup, because Flow.Setup reads it when it builds
        /// the nodes.
        /// </summary>
        private static TestFlow Start(bool noneValid = false)
        {
            Engine.Reset();
            EventBus.Instance.ClearAllEventListeners();
            var flow = new TestFlow { noneValid = noneValid };
            new Manager(flow).Setup();
            EventBus.Instance.Publish(new NavigationChannel.Open(new TestRoot()));
            return flow;
        }

        private static void Close(MHScreen screen)
        {
            EventBus.Instance.Publish(new NavigationChannel.Close(screen));
        }

        [Fact]
        public void Flow_opens_its_screens_in_order_skipping_invalid_and_failing_ones_and_resumes_on_close()
        {
            var flow = Start();
            Assert.Equal(new[] { "open Root", "open A" }, flow.log);

            // Closing A expands BeforeMeta: B is skipped as not valid, E fails while attaching,
            // and C opens.
            Close(new A());
            Close(new C());
            // Closing D ends StartMeta, so Root resumes and the flow opens A again.
            Close(new D());

            Assert.Equal(new[] { "open Root", "open A", "close A", "open C", "close C", "open D", "close D", "resume Root", "open A" }, flow.log);
        }

        [Fact]
        public void Continue_inserts_the_next_screen_and_ResetStack_returns_to_the_root()
        {
            var flow = Start();
            // Continue puts X next, so closing A opens X instead of going on to BeforeMeta.
            EventBus.Instance.Publish(new NavigationChannel.Continue(new X()));
            Close(new A());
            Assert.Equal("open X", flow.log[flow.log.Count - 1]);

            flow.log.Clear();
            EventBus.Instance.Publish(new NavigationChannel.ResetStack(new D()));
            // Only X stands above the root, so the reset closes X and the root resumes with D.
            Assert.Equal(new[] { "close X", "resume Root", "open D" }, flow.log);
        }

        [Fact]
        public void Open_answers_inside_Publish_refuses_invalid_or_open_screens_and_opens_a_plain_flow_key_as_listed()
        {
            var flow = Start();
            var answers = new List<bool>();
            EventBus.Instance.Publish(new NavigationChannel.Open(new B(), null, opened => answers.Add(opened)));
            EventBus.Instance.Publish(new NavigationChannel.Open(new A(), null, opened => answers.Add(opened)));
            EventBus.Instance.Publish(new NavigationChannel.Open(new X(), null, opened => answers.Add(opened)));
            // The answers arrive within Publish: B is not valid, A is already open, and X opens as
            // listed.
            Assert.Equal(new[] { false, false, true }, answers);
            // X was opened through its flow key with the listed screen, so the node got the Popup
            // layer.
            Assert.Equal(Manager.ScreenType.Popup, flow.nodes["X"].screen.screenType);
        }

        [Fact]
        public void A_start_flow_where_no_screen_can_open_does_not_reopen_itself()
        {
            var flow = Start(noneValid: true);
            // With every screen not valid or failing, StartMeta ends without opening anything, and
            // the root does not reopen it.
            Assert.Equal(new[] { "open Root" }, flow.log);
        }
    }
}
