/*
 * Tracks, for each board control, which callers currently block it and how, and raises
 * OnComponentStatusChanged with the combined state. Each BlockedComponent maps to a
 * sender-to-state table. A control is clickable only while its table is empty, so every sender
 * that locked or disabled it must unlock it. LockItem always reports Locked, while UnlockItem and
 * DisableItem recompute the state from the remaining senders in CheckItemState.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;

namespace Jalbelio.BoardV2
{
    public class InputBlocker : SolitaireBoardComponent
    {
        public enum BlockedComponent
        {
            Cards,
            Undo,
            Magic,
            Reshuffle,
            DeckDraw,
            NewGame,
            Menu,
            Hint,
            Shop,
            // The whole board's touch input; locked with LockAllItems.
            Input
        }

        public enum State
		{
            Locked,
            Unlocked,
            /// <summary>
            /// This is used to let the button know it should also disable it's clickable.
            /// </summary>
            Unclickable
		}

        public delegate void ComponentStatusChanged(BlockedComponent component, State newState);
        public event ComponentStatusChanged OnComponentStatusChanged;

        /// <summary>
        /// Keyed by component, then by the sender object that placed the block; one entry per
        /// sender, so repeated locks by the same sender are undone by a single unlock.
        /// </summary>
        private Dictionary<BlockedComponent, Dictionary<object, State>> blockedItems;

        public InputBlocker(SolitaireBoardModel board) : base(board)
        {
            this.blockedItems = new Dictionary<BlockedComponent, Dictionary<object, State>>();
        }

        private void TriggerStatusEvent(BlockedComponent item, State newState)
        {
            if (OnComponentStatusChanged != null)
                OnComponentStatusChanged(item, newState);
        }

        public void LockAllItems(object sender)
        {
            // Covers every enum value, Input included, under the same sender.
            foreach(BlockedComponent item in Enum.GetValues(typeof(BlockedComponent)))
                LockItem(item, sender);
        }
        public void UnlockAllItems(object sender)
        {
            foreach (BlockedComponent item in Enum.GetValues(typeof(BlockedComponent)))
                UnlockItem(item, sender); ;
        }

        public void LockItem(BlockedComponent item, object sender)
        {
            if (!blockedItems.ContainsKey(item))
                blockedItems.Add(item, new Dictionary<object, State>());

            // A sender that had disabled this item is upgraded to Locked.
            if(!blockedItems[item].ContainsKey(sender))
                blockedItems[item].Add(sender, State.Locked);
            else
                blockedItems[item][sender] = State.Locked;

            TriggerStatusEvent(item, State.Locked);
        }

        public void UnlockItem(BlockedComponent item, object sender)
        {
            // Unlocking with a sender that holds no entry changes nothing and raises no event.
            if(blockedItems.ContainsKey(item) && blockedItems[item].ContainsKey(sender))
            {
                blockedItems[item].Remove(sender);

                CheckItemState(item);
            }
        }

        /// <summary>
        /// Adds an Unclickable entry for the sender; if that sender had locked the item, the lock
        /// is replaced.
        /// </summary>
        public void DisableItem(BlockedComponent item, object sender)
        {
            if (!blockedItems.ContainsKey(item))
                blockedItems.Add(item, new Dictionary<object, State>());

            if (!blockedItems[item].ContainsKey(sender))
                blockedItems[item].Add(sender, State.Unclickable);
            else
                blockedItems[item][sender] = State.Unclickable;

            CheckItemState(item);
        }

        public bool CanClick(BlockedComponent item)
        {
            if (blockedItems.ContainsKey(item))
            {
                // Any entry blocks clicks, Unclickable ones included.
                return (blockedItems[item] == null || blockedItems[item].Count == 0);
            }
            // A component that was never locked or disabled is clickable (the Tower stock is
            // never locked before the first draw that empties it).
            return true; 
        }

        /// <summary>
        /// The combined state is Unlocked when no senders remain, Locked if any entry is Locked,
        /// and Unclickable when every entry is Unclickable. E.g. A locks Cards and B disables it:
        /// Locked; A unlocks: Unclickable; B unlocks: Unlocked.
        /// </summary>
        private void CheckItemState(BlockedComponent item)
        {
            if(blockedItems.ContainsKey(item))
            {
                // all objects unblocked
                if(blockedItems[item].Count == 0)
                {
                    TriggerStatusEvent(item, State.Unlocked);
                }
                else
                {
                    // check if there are any locks/unlocks otherwise make it unclickable
                    bool isAtLeastOneLocked = false;
                    foreach (var componentSenderKeyValue in blockedItems[item])
                    {
                        if (componentSenderKeyValue.Value != State.Unclickable)
                        {
                            isAtLeastOneLocked = true;
                            break;
                        }
                    }

                    if (isAtLeastOneLocked)
                    {
                        TriggerStatusEvent(item, State.Locked);
                    }
                    else
                    {
                        TriggerStatusEvent(item, State.Unclickable);
                    }
                }
            }
        }

        /// <summary>
        /// Drops subscribers and every block entry when the component is released.
        /// </summary>
        protected override void CustomRelease()
        {
            OnComponentStatusChanged = null;
            blockedItems.Clear();
            blockedItems = null; 

        }
    }
}
