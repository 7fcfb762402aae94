// Shared by the outside-service stand-ins (store, ads, Facebook, notifications): the real SDKs
// answer asynchronously, so the stand-ins queue their callbacks here and the engine stand-in runs
// them on its next frame, on the main thread.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public static class ServiceCallbacks
    {
        private static readonly Queue<Action> queue = new Queue<Action>();
        private static bool hooked;

        static ServiceCallbacks()
        {
            // Engine.Reset drops every Tick listener; the queue is dropped with it.
            Engine.ResetHooks += () => { queue.Clear(); hooked = false; };
        }

        /// <summary>Runs the callback on the next frame (callbacks queued while running wait one more).</summary>
        public static void NextFrame(Action callback)
        {
            if (!hooked)
            {
                Engine.Tick += Run;
                hooked = true;
            }
            queue.Enqueue(callback);
        }

        private static void Run()
        {
            int count = queue.Count;
            for (int i = 0; i < count && queue.Count > 0; i++)
            {
                Action callback = queue.Dequeue();
                try { callback(); } catch (Exception e) { Engine.Report(e); }
            }
        }
    }
}
