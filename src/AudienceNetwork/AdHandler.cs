/*
 * Marshals callbacks onto Unity's main thread: other threads queue Actions, and each frame Update
 * drains the shared queue and runs them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace AudienceNetwork{
    public class AdHandler : MonoBehaviour
    {
        /// <summary>
        /// Static, so all instances share one queue, and whichever instance updates first runs
        /// every pending action.
        /// </summary>
        private static readonly Queue<Action> executeOnMainThreadQueue = new Queue<Action>();

        public void executeOnMainThread( Action action )
        {
            lock ( executeOnMainThreadQueue )
            {
                executeOnMainThreadQueue.Enqueue( action );
            }
        }
        
        void Update()
        {
            while ( true )
            {
                Action action;
                lock ( executeOnMainThreadQueue )
                {
                    if ( executeOnMainThreadQueue.Count == 0 )
                    {
                        break;
                    }
                    action = executeOnMainThreadQueue.Dequeue();
                }
                // Invoked outside the lock, so an action can enqueue more work without
                // deadlocking, and that work runs in this same loop.
                action.Invoke();
            }
        }

        public void removeFromParent()
        {
            Destroy(this); // remove itself from parent
        }
    }
}
