using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using UnityEngine;

namespace Jalbelio.Navigation
{
    /// <summary>
    /// The screen stack. Open attaches a screen's node, or expands a meta screen into the
    /// screens its flow lists and opens them one after another: each closes before the next is
    /// tried, and a node that is not valid is skipped. Close pops closed screens from the top and
    /// resumes what is below: the next screen of a meta screen, a screen's node, or the root.
    /// Everything runs inside Publish, so a Close and the next Open happen in the same frame.
    /// </summary>
    public class Manager : BelriLin
    {
        /// <summary>
        /// The canvas layer of a screen ("Canvas" + name under MHNavManager), lowest first.
        /// </summary>
        public enum ScreenType
        {
            Screen,
            Modal,
            Popup
        }

        public static Manager Instance { get; private set; }

        private IScreenFlow flow;
        private Dictionary<string, MHScreen[]> flows = new Dictionary<string, MHScreen[]>();
        private Dictionary<string, Node> nodes = new Dictionary<string, Node>();
        private NavStack navStack;
        private int openedCount;
        private bool cleaningUp;
        private IEventBus eventBus = EventBus.Instance;

        public Manager(IScreenFlow flow)
        {
            this.flow = flow;
            navStack = new NavStack(this);
            Instance = this;
        }

        public void Setup()
        {
            // Subscribed before the flow publishes, so no registration is lost to the sticky
            // buffer's length.
            eventBus.AddListener<StickyChannel.RegisterNode>(this, AtRegisterNode);
            eventBus.AddListener<NavigationChannel.Open>(this, AtOpen);
            eventBus.AddListener<NavigationChannel.Close>(this, AtClose);
            eventBus.AddListener<NavigationChannel.Continue>(this, AtContinue);
            eventBus.AddListener<NavigationChannel.ResetStack>(this, AtResetStack);
            flow.Setup(this, eventBus);
            flows = flow.GetScreens();
        }

        private void AtRegisterNode(StickyChannel.RegisterNode ev)
        {
            // The first registration of a name wins, as in NodeTransitionsViewModel.
            if (!nodes.ContainsKey(ev.screenName))
            {
                nodes.Add(ev.screenName, ev.node);
            }
        }

        private void AtOpen(NavigationChannel.Open ev)
        {
            int openedBefore = openedCount;
            OpenScreen(ev.screen, ev.args ?? ev.screen.args, true);
            if (ev.callback != null)
            {
                ev.callback(openedCount > openedBefore);
            }
        }

        private void OpenScreen(MHScreen screen, object args, bool direct)
        {
            string name = screen;
            if (screen is RootScreen)
            {
                OpenNode(screen, args);
            }
            else if (flows.ContainsKey(name) && screen.IsMetaScreen)
            {
                OpenMeta(screen, args);
            }
            else if (flows.ContainsKey(name) && direct)
            {
                // A plain screen listed as a flow key opens as the screen its flow names (e.g.
                // with another layer).
                MHScreen retyped = flows[name][0];
                OpenScreen(retyped, args ?? retyped.args, retyped.IsMetaScreen);
            }
            else if (screen.IsMetaScreen)
            {
                Debug.LogWarning("[NavMgr] No flow for meta screen " + name);
            }
            else
            {
                OpenNode(screen, args);
            }
        }

        private bool OpenNode(MHScreen screen, object args)
        {
            string name = screen;
            Node node;
            if (!nodes.TryGetValue(name, out node) || node == null)
            {
                Debug.LogError("[NavMgr] No node registered for " + name);
                return false;
            }

            for (int i = 0; i < navStack.Count(); i++)
            {
                NavObject entry = navStack.Get(i);
                if (entry.queue == null && entry.navScreen == screen && !entry.navScreen.markedForClosing)
                {
                    Log("[NavMgr] Already open " + name);
                    return false;
                }
            }

            NavObject navObject = new NavObject { navScreen = screen };
            try
            {
                if (!node.IsValid(args))
                {
                    Debug.Log("[NavMgr] Skip " + name + " (not valid)");
                    return false;
                }

                navStack.Add(navObject);
                screen.markedForClosing = false;
                node.screen = screen;
                Debug.Log("[NavMgr] Open " + name);
                node.Attach(screen, args);
            }
            catch (Exception e)
            {
                // A node whose parts are missing is skipped and the flow goes on.
                Debug.LogError("[NavMgr] Skip " + name + ": " + e.Message);
                RemoveEntry(navObject);
                return false;
            }

            openedCount++;
            eventBus.Publish(new NavigationChannel.AutoOpen(screen, args));
            if (!HasTransitions())
            {
                node.ShowModal();
                node.AfterEnterAnimationFinished();
            }
            PublishDebugStack();
            return true;
        }

        /// <summary>
        /// Pushes a meta screen and opens the first of its screens that can open; false when the
        /// meta screen itself could not open.
        /// </summary>
        private bool OpenMeta(MHScreen screen, object args)
        {
            string name = screen;
            NavObject entry = new NavObject { navScreen = screen, queue = (MHScreen[])flows[name].Clone() };
            entry.queueData["args"] = args;
            screen.markedForClosing = false;
            navStack.Add(entry);
            if (!nodes.ContainsKey(name))
            {
                nodes.Add(name, null);
            }

            entry.queueData["openedBefore"] = openedCount;
            Debug.Log("[NavMgr] Open meta " + name);
            Node node = nodes[name];
            try
            {
                if (node != null && !node.IsValid(args))
                {
                    RemoveEntry(entry);
                    return false;
                }
                if (node != null)
                {
                    node.screen = screen;
                    node.Attach(screen, args);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[NavMgr] Skip " + name + ": " + e.Message);
                RemoveEntry(entry);
                return false;
            }

            eventBus.Publish(new NavigationChannel.AutoOpen(screen, args));
            Advance(entry);
            return true;
        }

        /// <summary>
        /// Opens the next screen of a meta entry that can open; when none is left the meta entry
        /// closes and what is below it resumes.
        /// </summary>
        private void Advance(NavObject entry)
        {
            object metaArgs = entry.queueData["args"];
            while (entry.queueIndex + 1 < entry.queue.Length)
            {
                entry.queueIndex++;
                MHScreen item = entry.queue[entry.queueIndex];
                object itemArgs = item.args ?? metaArgs;
                if (item.IsMetaScreen ? OpenMeta(item, itemArgs) : OpenNode(item, itemArgs))
                {
                    return;
                }
            }

            entry.navScreen.markedForClosing = true;
            if (openedCount == (int)entry.queueData["openedBefore"] && navStack.Last() == entry)
            {
                // A meta screen that opened nothing lets the flow it is part of go on, but
                // resumes no screen or root below it: a start flow with no screen that can open
                // would reopen itself forever.
                navStack.CleanupClosedScreens(nodes, null);
                PublishDebugStack();
                if (navStack.Last() != null && navStack.Last().queue != null)
                {
                    Advance(navStack.Last());
                }
                return;
            }

            CleanupAndResume(null);
        }

        private void AtClose(NavigationChannel.Close ev)
        {
            for (int i = navStack.Count() - 1; i >= 0; i--)
            {
                MHScreen stacked = navStack.Get(i).navScreen;
                if (stacked == ev.screen && !stacked.markedForClosing)
                {
                    stacked.markedForClosing = true;
                    break;
                }
            }

            CleanupAndResume(null);
        }

        private void AtContinue(NavigationChannel.Continue ev)
        {
            NavObject meta = navStack.GetLastMetaScreen();
            if (meta == null)
            {
                OpenScreen(ev.screen, ev.screen.args, true);
                return;
            }

            List<MHScreen> queue = new List<MHScreen>(meta.queue);
            queue.Insert(meta.queueIndex + 1, ev.screen);
            meta.queue = queue.ToArray();
            PublishDebugStack();
        }

        private void AtResetStack(NavigationChannel.ResetStack ev)
        {
            for (int i = navStack.Count() - 1; i >= 0; i--)
            {
                MHScreen stacked = navStack.Get(i).navScreen;
                if (!(stacked is RootScreen))
                {
                    stacked.markedForClosing = true;
                }
            }

            CleanupAndResume(ev.args, true);
        }

        /// <summary>
        /// Pops the closed screens from the top, then resumes the new top (always after a reset):
        /// a meta screen goes on with its flow, a screen or the root gets Resume.
        /// </summary>
        private void CleanupAndResume(object rootArgs, bool always = false)
        {
            // A screen closed while a closed one is detached (a modal acting in its AtModalDetach)
            // is popped by the cleanup already running, which then resumes the new top.
            if (cleaningUp)
            {
                return;
            }
            NavObject before = navStack.Last();
            cleaningUp = true;
            try
            {
                navStack.CleanupClosedScreens(nodes, null);
            }
            finally
            {
                cleaningUp = false;
            }
            NavObject top = navStack.Last();
            PublishDebugStack();
            if (top == null || (top == before && !always))
            {
                return;
            }

            if (top.queue != null)
            {
                Advance(top);
                return;
            }

            Node node;
            if (nodes.TryGetValue(top.navScreen, out node) && node != null)
            {
                node.Resume(top.navScreen is RootScreen ? rootArgs : null);
            }
        }

        public void DeattachNode(MHScreen screen, object args)
        {
            Node node;
            nodes.TryGetValue(screen, out node);
            Debug.Log("[NavMgr] Close " + (string)screen);
            if (node != null)
            {
                node.Deattach(screen, args);
                // A modal closed by navigation rather than by its own Finish is done too, so
                // NodeTransitionsViewModel lets it exit.
                if (node.modal != null && !node.modal.CurrentStatus.HasValue)
                {
                    node.modal.CurrentStatus = Modal.Status.Finished;
                }
            }

            eventBus.Publish(new NavigationChannel.AutoClose(screen, args));
            if (node != null && !HasTransitions())
            {
                node.AfterExitAnimationFinished();
            }
        }

        /// <summary>
        /// Whether NodeTransitionsViewModel is in the scene (the only listener of
        /// CloseTransitionsAndResetStack): it shows and detaches the modals of opened and closed
        /// nodes, else the Manager does it at once.
        /// </summary>
        private bool HasTransitions()
        {
            return eventBus.GetNumberOfListeners<NavigationChannel.CloseTransitionsAndResetStack>() > 0;
        }

        private void RemoveEntry(NavObject entry)
        {
            if (navStack.Last() == entry)
            {
                navStack.RemoveLast();
            }
        }

        private void PublishDebugStack()
        {
            if (Debug.isDebugBuild)
            {
                eventBus.Publish(new NavigationChannel.DebugFullNavStack(navStack.DumpFullStack()));
            }
        }
    }
}
