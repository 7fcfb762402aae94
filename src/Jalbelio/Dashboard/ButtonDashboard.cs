/*
 * A Unity Button that moves selection between buttons in the same modal, using a private selection
 * registry rather than Unity's EventSystem. Each enabled button keeps polling until it finds a
 * parent ModalInsertable with labels. It then files itself in the static selectableContainers
 * dictionary under that container's first label, and it removes itself from that list when
 * disabled. Directional lookups only score buttons in the same list, so navigation stays inside
 * one modal. Selection goes through EventSystemDashboard.instancesByTag[eventSystemID], so a
 * dashboard with that ID must have run Start before Select is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using Jalbelio.Modals;

namespace Jalbelio.Dashboard {
    using Navigation = UnityEngine.UI.Navigation;
    [Serializable]
    public class ButtonDashboard : Button {
        /// <summary>
        /// Records the last state passed to DoStateTransition; it is reset to Normal whenever the
        /// button is enabled.
        /// </summary>
        protected Selectable.SelectionState lastState = Selectable.SelectionState.Normal;
        /// <summary>
        /// The first label of the parent ModalInsertable. It stays null until SearchForContainerTag
        /// succeeds, and while it is null every directional search returns null.
        /// </summary>
        public string containerTag {get; private set;}

        /// <summary>
        /// Key into EventSystemDashboard.instancesByTag; it must match the eventSystemID of the
        /// dashboard that drives this button.
        /// </summary>
        public string eventSystemID = "mainDashboard";
        public UnityEvent OnSelectEvent = new UnityEvent();
        public UnityEvent OnDeselectEvent = new UnityEvent();
        public UnityEvent OnDisableEvent = new UnityEvent();
        /// <summary>
        /// Shared by all instances and keyed by container label. Each list holds the enabled
        /// buttons that found that container, in the order they registered, which is also the order
        /// SelectRandomSelectable tries them.
        /// </summary>
        public static Dictionary<string, List<ButtonDashboard>> selectableContainers = new Dictionary<string, List<ButtonDashboard>> (10);

  
        
        protected override void OnEnable() {
            base.OnEnable();
            lastState = Selectable.SelectionState.Normal;
            // Polls first after 0.1 s and then every 0.2 s, because the parent ModalInsertable or
            // its labels may not be ready yet when the button is enabled.
            InvokeRepeating("SearchForContainerTag", .1f, .2f);
        }

        /// <summary>
        /// Returns without registering while no labelled parent exists, so the repeating invoke
        /// keeps trying. Once it succeeds it adds this button to the list and cancels the polling
        /// so the button is not added twice.
        /// </summary>
        public void SearchForContainerTag() {
            ModalInsertable container = GetComponentInParent<ModalInsertable>();
            if (container == null || container.labels == null || container.labels.Length ==0 ) {
                return;
            }
     
            // Only labels[0] is used. Two modals whose first labels match share one list.
            containerTag = container.labels[0];
            if (!selectableContainers.ContainsKey(containerTag)) {
                selectableContainers[containerTag] = new List<ButtonDashboard>(10);
            }
            selectableContainers[containerTag].Add(this);
            CancelInvoke("SearchForContainerTag");
        }

        /// <summary>
        /// True only when the dashboard registered under eventSystemID exists and currently holds
        /// this exact GameObject as its selection.
        /// </summary>
        public bool IsSelectedInDashboard() {
            return gameObject != null &&
            EventSystemDashboard.instancesByTag != null &&
            EventSystemDashboard.instancesByTag.ContainsKey(eventSystemID) &&
            EventSystemDashboard.instancesByTag[eventSystemID].currentSelectedGameObject == gameObject;
        }

        /// <summary>
        /// Removes one list entry, so a button that is enabled again registers afresh. If this
        /// button held the dashboard selection, the default DeselectCurrentObject call also picks
        /// another button in the current container.
        /// </summary>
        protected override void OnDisable() {
            base.OnDisable();
            if (containerTag != null && selectableContainers.ContainsKey (containerTag)) {
                selectableContainers[containerTag].Remove(this);
            }

            if (IsSelectedInDashboard()) {
                EventSystemDashboard.instancesByTag[eventSystemID].DeselectCurrentObject();
            }

            CancelInvoke("SearchForContainerTag");
        }

        #region Selectables
        /// <summary>
        /// An Explicit mode returns the configured neighbour as is. Otherwise the Horizontal flag,
        /// which Automatic also sets, allows a scored search along the button's rotated left axis.
        /// Modes without that flag return null.
        /// </summary>
        public override Selectable FindSelectableOnLeft() {
            if (navigation.mode == Navigation.Mode.Explicit) {
                return navigation.selectOnLeft;
            }

            if ((navigation.mode & Navigation.Mode.Horizontal) != 0) {
                return FindSelectableFromContainer(transform.rotation * Vector3.left);
            }
            return null;
        }

        public override Selectable FindSelectableOnRight() {
            if (navigation.mode == Navigation.Mode.Explicit) {
                return navigation.selectOnRight;
            }

            if ((navigation.mode & Navigation.Mode.Horizontal) != 0) {
                return FindSelectableFromContainer(transform.rotation * Vector3.right);
            }

            return null;
        }

        public override Selectable FindSelectableOnUp() {
            if (navigation.mode == Navigation.Mode.Explicit) {
                return navigation.selectOnUp;
            }

            if ((navigation.mode & Navigation.Mode.Vertical) != 0) {
                return FindSelectableFromContainer(transform.rotation * Vector3.up);
            }

            return null;
        }

        public override Selectable FindSelectableOnDown() {
            if (navigation.mode == Navigation.Mode.Explicit) {
                return navigation.selectOnDown;
            }

            if ((navigation.mode & Navigation.Mode.Vertical) != 0) {
                return FindSelectableFromContainer(transform.rotation * Vector3.down);
            }

            return null;
        }

        /// <summary>
        /// Always throws, so directional moves have to go through GetNextInDirection, which
        /// EventSystemDashboard.AtMove calls.
        /// </summary>
        public override void OnMove(AxisEventData eventData)
        {
            throw new UnityException("Not supported because of BaseEventData not-overridable functions and singleton nature of eventSystem");
           
        }


        /// <summary>
        /// Maps a MoveDirection to the matching FindSelectableOn* call. MoveDirection.None falls
        /// through the switch and gives null, as does any direction with no candidate.
        /// </summary>
        public ButtonDashboard GetNextInDirection(MoveDirection moveDir) {
            ButtonDashboard nextSelectable = null;

            switch (moveDir)
            {
                case MoveDirection.Right:
                    nextSelectable = (ButtonDashboard) FindSelectableOnRight();
                    break;

                case MoveDirection.Up:
                    nextSelectable = (ButtonDashboard) FindSelectableOnUp();
                    break;

                case MoveDirection.Left:
                    nextSelectable = (ButtonDashboard) FindSelectableOnLeft();
                    break;

                case MoveDirection.Down:
                    nextSelectable = (ButtonDashboard) FindSelectableOnDown();
                    break;
            }
            return nextSelectable;
        }

        /// <summary>
        /// Scores every other button in this button's container list from a start point on this
        /// rect's edge and returns the highest scorer, or null when nothing lies ahead.
        /// </summary>
        public Selectable FindSelectableFromContainer(Vector3 dir) {
            dir = dir.normalized;
            // Turns the world direction back into local space so GetPointOnRectEdge can measure it
            // against the local rect. The Vector3-to-Vector2 conversion drops z.
            Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 pos = transform.TransformPoint(GetPointOnRectEdge(transform as RectTransform, localDir));
            float maxScore = Mathf.NegativeInfinity;
            Selectable bestPick = null;

            if (containerTag != null && selectableContainers.ContainsKey (containerTag)) {
                for (int i = 0; i < selectableContainers[containerTag].Count; ++i) {
                    Selectable sel = selectableContainers[containerTag][i];

                    // Skips this button and destroyed entries that are still in the list, because
                    // Unity's == treats destroyed objects as null.
                    if (sel == this || sel == null) {
                        continue;
                    }

                    // Leaves out non-interactable buttons and buttons with Mode.None, so they can
                    // never become a move target.
                    if (!sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) {
                        continue;
                    }

                    var selRect = sel.transform as RectTransform;
                    // Aims at the rect's visual centre rather than the pivot. A transform without
                    // a RectTransform uses its local origin.
                    Vector3 selCenter = selRect != null ? (Vector3)selRect.rect.center : Vector3.zero;
                    Vector3 myVector = sel.transform.TransformPoint(selCenter) - pos;

                    // Value that is the distance out along the direction.
                    float dot = Vector3.Dot(dir, myVector);

                    // Skip elements that are in the wrong direction or which have zero distance.
                    // This also ensures that the scoring formula below will not have a division by zero error.
                    if (dot <= 0)
                        continue;
                    // Guards the registry invariant that every button in a list carries that
                    // list's tag.
                    if (containerTag != ((ButtonDashboard)sel).containerTag) {
                        throw new UnityException("Found a ButtonDashboard with tag " + ((ButtonDashboard)sel).containerTag + " but is in selectableContainers[" + containerTag + "]");
                    }
                    // This scoring function has two priorities:
                    // - Score higher for positions that are closer.
                    // - Score higher for positions that are located in the right direction.
                    // This scoring function combines both of these criteria.
                    // It can be seen as this:
                    //   Dot.Product(dir, myVector.normalized) / myVector.magnitude
                    // The first part equals 1 if the direction of myVector is the same as dir, and 0 if it's orthogonal.
                    // The second part scores lower the greater the distance is by dividing by the distance.
                    // The formula below is equivalent but more optimized.
                    //
                    // If a given score is chosen, the positions that evaluate to that score will form a circle
                    // that touches pos and whose center is located along dir. A way to visualize the resulting functionality is this:
                    // From the position pos, blow up a circular balloon so it grows in the direction of dir.
                    // The first Selectable whose center the circular balloon touches is the one that's chosen.
                    float score = dot / myVector.sqrMagnitude;

                    // Worked example with dir = right: a candidate 10 units straight ahead scores
                    // 10/100 = 0.1, one at (4, 3) scores 4/25 = 0.16, so the nearer diagonal
                    // button wins. Ties keep the earlier list entry because the comparison is
                    // strict.
                    if (score > maxScore) {
                        maxScore = score;
                        bestPick = sel;
                    }
                }
            }
            return bestPick;
        }

        /// <summary>
        /// Scales dir so its larger component has magnitude 1 and then maps it onto the rect
        /// border. For a 100×50 rect centred at the origin, dir (1, 0.5) stays (1, 0.5) and gives
        /// (50, 12.5); a 45° direction becomes (1, 1) and gives the corner (50, 25).
        /// </summary>
        private static Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir) {
            if (rect == null)
                return Vector3.zero;
            // A zero direction skips the division and returns the rect centre.
            if (dir != Vector2.zero)
                dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            dir = rect.rect.center + Vector2.Scale(rect.rect.size, dir * 0.5f);
            return dir;
        }
        #endregion

        #region PointerMethods

        public override void OnPointerDown(PointerEventData eventData) {
            base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData) {
            base.OnPointerUp(eventData);
        }

        public override void OnPointerEnter(PointerEventData eventData) {
            base.OnPointerEnter(eventData);
        }

        public override void OnPointerExit(PointerEventData eventData) {
            base.OnPointerExit(eventData);
        }

        /// <summary>
        /// Raises the UnityEvent after Unity's own select handling. The dashboard's
        /// SetSelectedGameObject reaches this method through ExecuteEvents.selectHandler.
        /// </summary>
        public override void OnSelect(BaseEventData eventData) {
            base.OnSelect(eventData);
            OnSelectEvent.Invoke();
        }

        public override void OnDeselect(BaseEventData eventData) {
            base.OnDeselect(eventData);
            OnDeselectEvent.Invoke();
        }

        /// <summary>
        /// Routes selection to the dashboard instead of Unity's EventSystem. It returns early while
        /// the dashboard is already selecting, because SetSelectedGameObject would log an error and
        /// refuse a nested call. If instancesByTag has no entry for eventSystemID, the indexer
        /// throws.
        /// </summary>
        public override void Select() {
            if (EventSystemDashboard.instancesByTag[eventSystemID].alreadySelecting) {
                return;
            }
            EventSystemDashboard.instancesByTag[eventSystemID].SetSelectedGameObject(gameObject);
        }
        #endregion

        /// <summary>
        /// Of all states, only Disabled raises a custom event.
        /// </summary>
        protected override void DoStateTransition(SelectionState newState, bool instant) {
            base.DoStateTransition(newState, instant);
            switch(newState) {
                case SelectionState.Normal:
                    break;
                case SelectionState.Highlighted:
                    break;
                case SelectionState.Pressed:
                    break;
                case SelectionState.Disabled:
                    OnDisableEvent.Invoke();
                    break;
                default:
                    break;
            }
            lastState = newState;
        }
    }
}
