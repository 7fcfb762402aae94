/*
 * Replaces Unity's EventSystem selection for dashboard input: it keeps its own current GameObject
 * and sends select, deselect, pointer, swipe and button events to it through ExecuteEvents. Input
 * comes from the bus of the DashboardControllerBase on the same GameObject. Moves are resolved
 * through ButtonDashboard.GetNextInDirection and only accepted inside the current modal container.
 * A modal change from the global EventBus clears the selection and picks the first usable button
 * in the new container's list. If none is usable yet, it polls every 0.1 s until one is.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.MHInput;
using Jalbelio.Modals;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Jalbelio.Dashboard {
    public class EventSystemDashboard : LanmeLia {
        /// <summary>
        /// Seconds between the simulated click and the pointer-exit in SimulateTouch.
        /// </summary>
        public float pressedDuration = .1f;

        public string eventSystemID = "mainDashboard";
        /// <summary>
        /// Static registry that ButtonDashboard reads by eventSystemID. Start overwrites any
        /// earlier dashboard with the same ID.
        /// </summary>
        public static Dictionary<string, EventSystemDashboard> instancesByTag = new Dictionary<string, EventSystemDashboard>(2);

        /// <summary>
        /// One event object reused for every select and deselect this dashboard sends. It is
        /// created in Start, so selecting before Start would dereference null.
        /// </summary>
        protected BaseEventData dummybaseEvent;
        protected IEventBus playerInputBus;
        public ModalInsertable currentSelectedContainer;


        void Start() {
            dummybaseEvent = new BaseEventData(UnityEngine.EventSystems.EventSystem.current);
            EventBus.Instance.AddListener<SlotChannel.CurrentModalChanged>(this,            AtCurrentModalChanged);
            // Needs a DashboardControllerBase on the same GameObject; every input listener below
            // subscribes to its DashboardBus.
            playerInputBus = GetComponent<DashboardControllerBase>().DashboardBus;

            playerInputBus.AddListener<MainPlayerInputChannel.Move>(this, AtMove);
            playerInputBus.AddListener<MainPlayerInputChannel.Swipe>(this, AtSwipe);
            playerInputBus.AddListener<MainPlayerInputChannel.Submit>(this, AtUse);
            playerInputBus.AddListener<MainPlayerInputChannel.Cancel>(this, AtCancel);
            playerInputBus.AddListener<MainPlayerInputChannel.Button>(this, AtButton);
            instancesByTag[eventSystemID] = this;

        }

        /// <summary>
        /// Asks the current modal's model to close by publishing AtModalTouchClose(false) on its
        /// bus; it does nothing when no container is set.
        /// </summary>
        public void AtCancel(MainPlayerInputChannel.Cancel ev) {
            if (currentSelectedContainer == null) {
                return;
            }
            currentSelectedContainer.modalView.GetModel().myBus.Publish(new ModalChannel.AtModalTouchClose(false));
        }

        public void AtUse(MainPlayerInputChannel.Submit ev) {
            // Only the release phase triggers a press, so one tap gives one simulated click.
            if (ev.buttonState == ButtonState.OnRelease) {
                if (currentSelectedGameObject == null) {
                    Logger.Warn("EventSystemDashboard submit but no currentSelectedGameObject");
                    return;
                }
                StartCoroutine(SimulateTouch(currentSelectedGameObject));
            }
        }

        /// <summary>
        /// Imitates a tap: enter and click go out at once, and exit waits pressedDuration so the
        /// button can show its pressed look.
        /// </summary>
        public IEnumerator SimulateTouch(GameObject currentSelectedGameObject) {
            this.Log("Dashboard", "Simulate Submit on " + currentSelectedGameObject.name);
            PointerEventData dummyPointer = new PointerEventData(UnityEngine.EventSystems.EventSystem.current);

            ExecuteEvents.Execute<IPointerEnterHandler>(currentSelectedGameObject, dummyPointer, ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.Execute<IPointerClickHandler>(currentSelectedGameObject, dummyPointer, ExecuteEvents.pointerClickHandler);

            yield return new WaitForSeconds(pressedDuration);

            ExecuteEvents.Execute<IPointerExitHandler>(currentSelectedGameObject, dummyPointer, ExecuteEvents.pointerExitHandler);
        }

        /// <summary>
        /// With nothing selected, a move only picks a default button and does not navigate.
        /// </summary>
        protected void AtMove(MainPlayerInputChannel.Move ev) {
            if (currentSelectedGameObject == null) {
                this.Log("EventSystemDashboard", "AtMove but no currentSelectedGameObject");
                SelectRandomSelectable();
                return;
            }

            this.Log("EventSystemDashboard", "atMove");
            // Assumes the selected object has a ButtonDashboard; the chosen neighbour comes from
            // that button's container list.
            ButtonDashboard nextSelected = currentSelectedGameObject.GetComponent<ButtonDashboard>().GetNextInDirection(ev.direction);
            if (nextSelected == null) {
                this.Log("EventSystemDashboard", "moveHandler could not find anything");
                return;
            }

            string currentSelectedTag = currentSelectedContainer.labels[0];

            string nextSelected_containerTag = nextSelected.containerTag;
           
            // Accepts the move only when the target's tag equals the current modal's first label,
            // so buttons left in a previous modal's list are refused.
            if (nextSelected_containerTag == currentSelectedTag) {
                SetSelectedGameObject(nextSelected.gameObject);
            } else {
                Debug.LogError("Dashboard error - try to select a button from a not-current modal." + nextSelected_containerTag + " vs " + currentSelectedTag);
            }
        }

        /// <summary>
        /// Moves the selection first, so the swipe event goes to the newly selected object, or to
        /// the old one when no move happened.
        /// </summary>
        protected void AtSwipe(MainPlayerInputChannel.Swipe e) {
            this.Log("Dashboard", "Sending swipe as move " + e.direction);

            AtMove(new MainPlayerInputChannel.Move (e.direction));
            SwipeEventData swipeEvent = new SwipeEventData(UnityEngine.EventSystems.EventSystem.current, e.direction);
            ExecuteEvents.Execute<ISwipeHandler>(currentSelectedGameObject, swipeEvent, MHExecuteEvents.swipeHandler);
        }

        /// <summary>
        /// Passes button state and action name to the current selection's IButtonHandler;
        /// ExecuteEvents ignores objects without one.
        /// </summary>
        protected void AtButton(MainPlayerInputChannel.Button e) {
            ButtonEventData buttonEvent = new ButtonEventData(UnityEngine.EventSystems.EventSystem.current, e.buttonState, e.actionName);
            ExecuteEvents.Execute<IButtonHandler>(currentSelectedGameObject, buttonEvent, MHExecuteEvents.buttonHandler);
        }


        /// <summary>
        /// Clears the selection without auto-selecting, because the old container is still set at
        /// that point. It then takes the ModalInsertable on the first child of the new modal's
        /// content object and selects from its list. A null modal clears the selection but keeps
        /// the old container reference.
        /// </summary>
        protected void AtCurrentModalChanged(SlotChannel.CurrentModalChanged ev) {
            DeselectCurrentObject(false);

            if (ev.modalVM == null) {
                this.Log("Dashboard", "AtCurrentModalChanged null");
                return;
            } else {
                this.Log("Dashboard", "AtCurrentModalChanged " + ev.modalVM.myContentGO.name);
            }

            // basing modal ContentGO
            currentSelectedContainer = ev.modalVM.myContentGO.transform.GetChild(0).gameObject.GetComponent<ModalInsertable>();
            SelectRandomSelectable();
        }

        /// <summary>
        /// Sends a deselect to the current object and forgets it. With autoSelectNext it then
        /// chooses the first usable button again, which ButtonDashboard.OnDisable depends on.
        /// </summary>
        public void DeselectCurrentObject(bool autoSelectNext = true) {
            if (m_CurrentSelected != null) {
                this.Log("Dashboard", "DeselectCurrentObject");

                ExecuteEvents.Execute<IDeselectHandler>(m_CurrentSelected, dummybaseEvent, ExecuteEvents.deselectHandler);
                // Takes off the name suffix that SetSelectedGameObject appends when logging is
                // enabled.
                if (enabledLogging && m_CurrentSelected != null) {
                    m_CurrentSelected.name = m_CurrentSelected.name.Replace("_SELECTED", string.Empty);
                }

                m_CurrentSelected = null;
            }

            if (autoSelectNext) {
                SelectRandomSelectable();
            }
        }

        /// <summary>
        /// Despite its name, it picks the first button in list order that is interactable, active
        /// and not destroyed. Without a match it starts polling through
        /// SearchUntilSomethingIsSelected; once something is selected, the polling stops.
        /// </summary>
        protected void SelectRandomSelectable() {
            // The this == null test uses Unity's overloaded equality, so a destroyed dashboard
            // that a pending invoke still reaches returns quietly.
            if (this == null || currentSelectedContainer == null || gameObject == null) {
                return;
            }

            string currentSelectedTag = currentSelectedContainer.labels[0];
            if (ButtonDashboard.selectableContainers.ContainsKey(currentSelectedTag) && ButtonDashboard.selectableContainers[currentSelectedTag].Count>0) {
                foreach (ButtonDashboard but in ButtonDashboard.selectableContainers[currentSelectedTag]) {
                    if (but.IsInteractable() && but.IsActive() && !but.IsDestroyed()) {
                        this.Log("Dashboard", "Found to default select " + but.gameObject.name);
                        SetSelectedGameObject(but.gameObject);
                        break;
                    }
                }
            } else {
                this.Log("Dashboard", "selectableContainers is empty " + currentSelectedTag);
            }

            if (currentSelectedGameObject == null) {
                // Starts only one repeating invoke, because this method runs again from inside
                // that same invoke.
                if (!IsInvoking("SearchUntilSomethingIsSelected")) {
                    InvokeRepeating("SearchUntilSomethingIsSelected", .1f, .1f);
                }
            }
            else {
                CancelInvoke("SearchUntilSomethingIsSelected");
            }
        }

        protected void SearchUntilSomethingIsSelected() {
            SelectRandomSelectable();
        }


        public GameObject currentSelectedGameObject {
            get { return m_CurrentSelected; }
        }

        /// <summary>
        /// True while SetSelectedGameObject is running; ButtonDashboard.Select checks it to avoid a
        /// nested selection.
        /// </summary>
        public bool alreadySelecting {
            get { return m_SelectionGuard; }
        }

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        /// <summary>
        /// Guarded against nesting: a select or deselect handler that tries to select again is
        /// logged and ignored. Selecting the current object again clears the guard and sends no
        /// events.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) {
            if (m_SelectionGuard) {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }

            m_SelectionGuard = true;
            if (selected == m_CurrentSelected) {
                m_SelectionGuard = false;
                return;
            }

            this.Log("Dashboard", "Selection: new (" + selected + ") old (" + m_CurrentSelected + ")");

            // Let the old object know it's being deselected
            DeselectCurrentObject(false);

            // Set the new selection, or null if none
            m_CurrentSelected = selected;
            // The event carries the new selection before ISelectHandler runs, so handlers can read
            // it.
            dummybaseEvent.selectedObject = m_CurrentSelected;

            // Let the new selection know that it's being selected
            if (m_CurrentSelected != null) {
                ExecuteEvents.Execute<ISelectHandler>(m_CurrentSelected, dummybaseEvent, ExecuteEvents.selectHandler);
            }

            // The guard is cleared only after the select handler returns; an exception there would
            // leave it set.
            m_SelectionGuard = false;

            // Appends a marker to the object's name for debugging; DeselectCurrentObject removes
            // it again.
            if (enabledLogging) {
                selected.name += "_SELECTED";
            }
        }

        public IEventBus GetInputBus() {
            return playerInputBus;
        }
    }
}
