/*
 * Shows and hides the object at child index 2 in response to drag gestures in debug builds.
 * OnBeginDrag stores the pointer's start position, and OnEndDrag measures the horizontal distance
 * from it before toggling.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Jalbelio.Analytics;
using Jalbelio.Base;
using static Jalbelio.Events.DebugChannel;
using static Jalbelio.Events.GameEvent;
using Jalbelio.Notifications;

public class DebugMenuTouchInput : LanmeLia, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Starts false and flips on each toggle, so the first toggle activates the menu object
    /// whatever its state in the scene.
    /// </summary>
    bool isShown;
    GameObject debugMenu;

    private Vector2 _startPosition;

    SwipeManager mgr = new SwipeManager();

    public DebugMenuTouchInput()
    {
    }

    void Start()
    {
        debugMenu = this.gameObject.transform.GetChild(2).gameObject;
        mgr.ToString();
    }

    void toggleMenu()
    {
        isShown = !isShown;
        debugMenu.SetActive(isShown);
    }

    #region IDragHandler implementation

    public void OnDrag(PointerEventData e)
    {
    }

    #endregion

    #region IBeginDragHandler implementation
    public void OnBeginDrag(PointerEventData e)
    {
        if (!Debug.isDebugBuild)
            return;

        _startPosition = e.position;
    }

    #endregion

    #region IEndDragHandler implementation

    public void OnEndDrag(PointerEventData e)
    {
        if (!Debug.isDebugBuild)
            return;

        float distance = e.position.x - _startPosition.x;
        if (distance > 0 && Math.Abs (distance) > 50) {
            toggleMenu ();
        } else {
            toggleMenu ();
        }
    }
    #endregion

}
