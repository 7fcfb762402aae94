// Replacement for Frankfort.Threading.Loom (the rest of the library's fragments are in
// src/Frankfort): a main-thread queue pumped once a frame from the engine stand-in's Tick, and the
// thread helpers the game calls. Written from its callers; only the members they use.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.StandIn;

namespace Frankfort.Threading
{
    public static class Loom
    {
        private class Dispatch
        {
            public Func<object> work;
            public object result;
            public Exception error;
            public readonly ManualResetEventSlim done = new ManualResetEventSlim(false);
        }

        private static readonly object sync = new object();
        private static readonly Queue<Dispatch> queue = new Queue<Dispatch>();
        private static int mainThreadId;

        static Loom()
        {
            // The class is first touched on the main thread in practice; the first pump confirms it.
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            Engine.Tick += Pump;
            Engine.ResetHooks += () => { lock (sync) queue.Clear(); Engine.Tick += Pump; };
        }

        private static void Pump()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            while (true)
            {
                Dispatch next;
                lock (sync)
                {
                    if (queue.Count == 0) return;
                    next = queue.Dequeue();
                }
                Run(next);
            }
        }

        private static void Run(Dispatch dispatch)
        {
            try { dispatch.result = dispatch.work(); }
            catch (Exception e) { dispatch.error = e; Engine.Report(e); }
            dispatch.done.Set();
        }

        private static object Enqueue(Func<object> work, bool waitForExecution)
        {
            var dispatch = new Dispatch { work = work };
            if (CheckIfMainThread())
            {
                Run(dispatch);
                return dispatch.result;
            }
            lock (sync) queue.Enqueue(dispatch);
            if (!waitForExecution) return null;
            dispatch.done.Wait();
            return dispatch.result;
        }

        /// <summary>Runs the delegate on the main thread: at once when called there, else at the next frame.</summary>
        public static void DispatchToMainThread(ThreadDispatchDelegate dispatchCall, bool waitForExecution = false)
        {
            Enqueue(() => { dispatchCall(); return null; }, waitForExecution);
        }

        /// <summary>As above; in safe mode an exception in the delegate is logged and goes no further.</summary>
        public static void DispatchToMainThread(ThreadDispatchDelegate dispatchCall, bool waitForExecution, bool safeMode)
        {
            if (!safeMode) { DispatchToMainThread(dispatchCall, waitForExecution); return; }
            Enqueue(() =>
            {
                try { dispatchCall(); }
                catch (Exception e) { Debug.LogException(e); }
                return null;
            }, waitForExecution);
        }

        /// <summary>Runs the delegate on the main thread and hands back its result (null when not waiting).</summary>
        public static object DispatchToMainThreadReturn(ThreadDispatchDelegateReturn dispatchCall, bool waitForExecution = true)
        {
            return Enqueue(() => dispatchCall(), waitForExecution);
        }

        public static Thread StartSingleThread(ThreadStart targetMethod, System.Threading.ThreadPriority priority, bool autoStartThread = true)
        {
            var thread = new Thread(targetMethod) { IsBackground = true, Priority = priority };
            if (autoStartThread) thread.Start();
            return thread;
        }

        public static bool CheckIfMainThread()
        {
            return Thread.CurrentThread.ManagedThreadId == mainThreadId;
        }

        /// <summary>The game is active while it has the focus and has not quit.</summary>
        public static bool CheckUnityActive()
        {
            return Application.isFocused && !Application.quitRequested;
        }

        /// <summary>Blocks a worker thread while the game is out of focus; interrupts it once the game quits.</summary>
        public static void SleepOrAbortIfUnityInactive()
        {
            while (!CheckUnityActive())
            {
                if (Application.quitRequested) throw new ThreadInterruptedException("Loom: the game has quit");
                Thread.Sleep(10);
            }
        }
    }
}
