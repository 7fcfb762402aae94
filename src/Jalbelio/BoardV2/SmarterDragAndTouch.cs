using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalbelio.BoardV2
{
    /// <summary>
    /// This class provides a partial solution to the issue of touch detection on scroll views.
    /// It provides a boolean that is true when a drag is detected, and false if the object is being touched.
    /// Treating a slow drag as a drag, and a fast dragg as a touch.
    /// 
    /// Adding the SmarterDragAndTouch component to the scroll view itsef seems to fix the to specfic functions missing.
    /// (Everything else works nicely, thereby the Card can be Touched or dragged without interferences or missconceptions)
    /// OnPointerDown();
    /// OnPointerClick();
    /// 
    /// This fixes the hold activation rules as ex.
    /// </summary>
    public class SmarterDragAndTouch : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {

        //The time to wait before a touch might be interpreted as a drag
        public float dragTimeThreshold = 0.2f;

        //The distance before a touch is interpreted as a drag
        public float dragDistanceThreshold = 35f;

        //This variable holds the state after OnDragBegin has been called, and before drag has been called.
        public bool isInDrag { get; private set; }

        //Drag parameters (Only needed for the AtTouch callback)
        protected Vector2 delta;

        //The time after we interpret this as a drag
        float dragAsTouchTime;

        //Flag for whether the OnPointerDown function triggered on the card already. This prevents double triggering (caused by this workaround :)
        protected bool touchTriggered = false;

        //Notify game when app is in background (iOS add to screen pop-up)
        public void OnApplicationPause(bool pauseStatus)
        {
            // On pause, an active drag is ended with a fresh, empty event, so the handler does not
            // stay stuck in a drag when the app resumes.
            if (pauseStatus)
            {
                if (isInDrag)
                {
                    PointerEventData ped = new PointerEventData(EventSystem.current);
                    OnEndDrag(ped);
                }
            }
        }

        #region EventTriggerWorkaround
        public void OnPointerDown(PointerEventData e)
        {
            // Each new press clears the flag, so the next click or release can fire AtTouch once.
            touchTriggered = false;
        }

        public void ForceTouchTriggered(bool forcedValue)
        {
            touchTriggered = forcedValue; 
        }

        public void OnPointerClick(PointerEventData e)
        {
            // A click after a real drag, or after the release already counted as a touch, is
            // dropped so AtTouch fires only once per press.
            if (isInDrag || touchTriggered)
            {
                return;
            }

            touchTriggered = true;

            delta = Vector2.zero;
            AtTouch(e);
        }
        #endregion


        #region Event Calbacks
        public void OnBeginDrag(PointerEventData e)
        {
            delta = Vector2.zero;

            // if we're in a drag, but somehow the EndDrag has not been called, we call it here forcibly
            if (isInDrag)
            {
                AtEndDrag(new PointerEventData(EventSystem.current));
                return;
            }

            // Within the next dragTimeThreshold seconds (0.2 by default), movement under the
            // distance threshold still counts as a possible touch.
            dragAsTouchTime = Time.time + dragTimeThreshold;
        }

        public void OnEndDrag(PointerEventData e)
        {
            if (isInDrag)
            {
                AtEndDrag(e);
            }
            else if (!touchTriggered) // If drag hasn't started, we interpret this as a touch
            {
                touchTriggered = true;
                AtTouch(e);
            }

            //Mark as no longer in drag.
            isInDrag = false;
        }

        public void OnDrag(PointerEventData e)
        {
            delta += e.delta;
            // While waiting, movement only adds to delta; AtBeginDrag fires on the first OnDrag
            // after the wait ends.
            if (IsInWaitingDrag())
            {
                return;
            }

            if (!isInDrag)
            {
                AtBeginDrag(e);
                isInDrag = true;
            }
            AtDrag(e);
        }
        #endregion


        private bool IsInWaitingDrag()
        {
            // Both conditions must hold to keep waiting. A move of 35 or more on either axis, or
            // the time running out, ends the wait. At exactly dragAsTouchTime the wait still
            // holds.
            bool waitForTimePassing = Time.time <= dragAsTouchTime;
            bool dragFarEnough = Mathf.Abs(delta.x) < dragDistanceThreshold && Mathf.Abs(delta.y) < dragDistanceThreshold;

            return waitForTimePassing && dragFarEnough;
        }

        #region Virtual methods (To be implemented individually)
        protected virtual void AtTouch(PointerEventData e)
        {
            Logger.Warn(GetType().Name + " does not implement SmarterDragAndTouch.AtTouch");
        }

        protected virtual void AtBeginDrag(PointerEventData e)
        {
            Logger.Warn(GetType().Name + " does not implement SmarterDragAndTouch.AtBeginDrag");
        }

        protected virtual void AtDrag(PointerEventData e)
        {
            Logger.Warn(GetType().Name + " does not implement SmarterDragAndTouch.AtDrag");
        }

        protected virtual void AtEndDrag(PointerEventData e)
        {
            Logger.Warn(GetType().Name + " does not implement SmarterDragAndTouch.AtEndDrag");
        }
        #endregion
    }
}
