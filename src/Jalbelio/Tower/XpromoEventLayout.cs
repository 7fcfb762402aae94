/*
 * Acts as a tower layout for events: it declares which event layout types it fits and plays hint
 * animations on its animated items. Init subscribes to the unboxing-animation event, which starts
 * START_HINT on the active items. Recycle sends STOP_HINT to every item and removes all of this
 * object's listeners, so Init must run again after reuse.
 */
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Tower
{
    public class XpromoEventLayout : TowerLayout
    {
        public enum LayoutEventType
        {
            EventTo,
            EventDefault,
            EventFrom
        }

        public GameObject[]   animatedItems;

        /// <summary>
        /// By default every layout type is accepted; narrowing this array restricts
        /// IsValidForEventLayoutType.
        /// </summary>
        public LayoutEventType[]     validLayoutTypes = new LayoutEventType[]{LayoutEventType.EventTo,
                                                                              LayoutEventType.EventDefault,
                                                                              LayoutEventType.EventFrom};

        public bool IsValidForEventLayoutType(LayoutEventType layoutType)
        {
            for (int i = 0; i < validLayoutTypes.Length; i++)
            {
                if (validLayoutTypes[i] == layoutType)
                {
                    return true;
                }
            }

            return false;
        }

        #region Events
        private void AtStartUnboxingAnimation(TowerChannel.StartUnboxingAnimation e)
        {
            foreach (var child in animatedItems)
            {
                // Inactive items are skipped here, but Recycle stops hints on all of them.
                if (child.gameObject.activeInHierarchy)
                {
                    AnimationHelper.StartAllAnimationsInChildren(child, "START_HINT");
                }
            }
        }
        #endregion

        public override void Init()
        {
            EventBus.Instance.AddListener<TowerChannel.StartUnboxingAnimation>(this, AtStartUnboxingAnimation);
        }

        protected override void Recycle()
        {
            foreach (var child in animatedItems)
            {
                AnimationHelper.StartAllAnimationsInChildren(child, "STOP_HINT");
            }

            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
