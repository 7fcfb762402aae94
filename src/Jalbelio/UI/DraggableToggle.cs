using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Jalbelio.UI
{
    /// <summary>
    /// An on/off switch of the settings modals: a tap flips it, a horizontal drag sets it (right is
    /// on, left is off). onValueChanged is sent only when the player changes the value.
    /// </summary>
    public class DraggableToggle : MonoBehaviour, IPointerClickHandler, IEndDragHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField]
        private bool isOn;

        /// <summary>
        /// Shows a value without sending onValueChanged.
        /// </summary>
        public void SetValue(bool value)
        {
            isOn = value;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            ChangeValue(!isOn);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            float dragX = eventData.position.x - eventData.pressPosition.x;
            if (dragX != 0f)
            {
                ChangeValue(dragX > 0f);
            }
        }

        private void ChangeValue(bool value)
        {
            if (value == isOn)
            {
                return;
            }
            isOn = value;
            onValueChanged.Invoke(isOn);
        }
    }
}
