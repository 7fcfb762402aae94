/*
 * Keeps navigation history in a list used as a stack, with the last entry as the top screen. Each
 * entry pairs a screen with an optional queue of screens, and lookups walk from the top down.
 * CleanupClosedScreens pops closing screens off the top and has the owning Manager detach each
 * one. The dump methods render the stack as text, and the full dump uses the separators that
 * DebugNavigation parses.
 */
using System.Collections.Generic;
using System.Text;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using UnityEngine;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using ResetStack = Jalbelio.Navigation.NavigationChannel.ResetStack;

namespace Jalbelio.Navigation
{
    class NavStack
    {
        /// <summary>
        /// Receives a DeattachNode call for each screen popped by CleanupClosedScreens.
        /// </summary>
        private Manager myParentManager;
        private List<NavObject> navStack = new List<NavObject>();

        public NavStack(Manager myBoss)
        {
            myParentManager = myBoss;
        }

        public void Add(NavObject obj)
        {
            navStack.Add(obj);
        }

        public void RemoveLast()
        {
            // Popping an empty stack does nothing instead of throwing.
            if (navStack.Count == 0)
            {
                return;
            }

            navStack.RemoveAt(navStack.Count - 1);
        }

        public NavObject Last()
        {
            if (navStack.Count == 0)
                return null;

            return navStack[navStack.Count - 1];
        }

        public bool IsLast(MHScreen screen)
        {
            // Expects a non-empty stack, because Last returns null when the stack is empty.
            return Last().navScreen == screen;
        }

        public NavObject Get(int index)
        {
            return navStack[index];
        }

        public int Count()
        {
            return navStack.Count;
        }

        public NavObject GetLastMetaScreen()
        {
            // Searches from the top, so the nearest entry with a non-null queue wins. Returns null
            // if no entry has a queue.
            for (int i = navStack.Count-1; i >= 0; i--)
            {
                if (navStack[i].queue != null)
                {
                    return navStack[i];
                }
            }

            return null;
        }

        public void CleanupClosedScreens(Dictionary<string, Node> nodeList, object args)
        {
            while (navStack.Count > 0)
            {
                MHScreen lastScreen = navStack[navStack.Count - 1].navScreen;

                // Only a contiguous run of marked screens at the top is removed. A marked screen
                // below an unmarked one stays, so [A, B(marked), C, D(marked)] pops only D.
                if (lastScreen.markedForClosing)
                {
                    // The detach call and the log both read the top entry, so the removal must
                    // come last.
                    myParentManager.DeattachNode(lastScreen, args);
                    Log("Deattached Marked: " + (string) navStack[navStack.Count - 1].navScreen);
                    navStack.RemoveAt(navStack.Count - 1);
                }
                else
                    break;
            }
        }

        static void Log(string value) {
            Logger.Info("[NavMgr] " + value);
        }

        public string DumpStack()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("/");
            foreach (NavObject n in navStack)
            {
                sb.Append(n.navScreen.ToString());
                sb.Append("/");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Each entry becomes one line such as "A : B|C|", or just "A : " when there is no queue.
        /// </summary>
        public string DumpFullStack()
        {
            StringBuilder sb = new StringBuilder();

            foreach (NavObject n in navStack)
            {
                sb.Append(n.navScreen.ToString());
                sb.Append(" : ");
                
                if (n.queue != null && n.queue.Length > 0)
                {
                    foreach (MHScreen q in n.queue)
                    {
                        sb.Append(q.ToString());
                        sb.Append("|");
                    }
                }

                sb.AppendLine();
            }

            return sb.ToString();
        }
    }

    class NavObject
    {
        public MHScreen navScreen;
        public MHScreen[] queue;
        /// <summary>
        /// Starts at -1, which is before any queue position.
        /// </summary>
        public int queueIndex = -1;
        public Dictionary<object, object> queueData = new Dictionary<object, object>();
    }
}
