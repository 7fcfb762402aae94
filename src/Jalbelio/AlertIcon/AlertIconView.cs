/*
 * Visual side of the alert icon. Clicks pass through a throttle and are reported with the stored
 * type through clickCallback. The write-only interactable property switches between the animated
 * and disabled visuals together with the Button state. ReleaseObject clears the click listeners
 * that the attacher added.
 */
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Jalbelio.AlertIcon
{
    public class AlertIconView : LanmeLia, IPoolRelease
    {
        public GameObject animationContainer;
        public GameObject disabledStateContainer;

        public Callback clickCallback = new Callback();

        private AlertIconAttacher.AlertIconType type;
        private ThrottleCallback throttleClick;

        private Button myButton;

        public class Callback : UnityEvent<AlertIconAttacher.AlertIconType> { }
        
        /// <summary>
        /// OnClick depends on this throttle, so Start must have run before the first click.
        /// </summary>
        private void Start()
        {
            throttleClick = new ThrottleCallback(() =>
            {
                clickCallback.Invoke(type);
            }, "AlertIconClick");
        }

        private void GetButton()
        {
            if (myButton == null)
            {
                myButton = GetComponent<Button>();
            }
        }

        public void SetType(AlertIconAttacher.AlertIconType type)
        {
            this.type = type;
        }

        public void OnClick()
        {
            throttleClick.Trigger();
        }

        public void ReleaseObject()
        {
            clickCallback.RemoveAllListeners();
        }

        /// <summary>
        /// Setting true shows the animation container and enables the Button; setting false shows
        /// the disabled container instead. The Button is looked up on the first set and cached.
        /// </summary>
        public bool interactable
        {
            set
            {
                animationContainer.SetActive(value);
                disabledStateContainer.SetActive(!value);

                GetButton();
                myButton.interactable = value;
            }
        }
    }
}
