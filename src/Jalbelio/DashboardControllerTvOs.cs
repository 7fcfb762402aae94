using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Jalbelio.MHInput;

namespace Jalbelio
{
    namespace TVOS
    {
        /// <summary>
        /// Turns remote touches into drag, move, swipe and tap events, and the Submit, PlayPause
        /// and Menu buttons into timed button presses.
        /// </summary>
        public class DashboardControllerTvOs : DashboardControllerBase
        {
            /// <summary>
            /// Keys missing from this map still work but are reported by their Unity key name, with
            /// a warning each press.
            /// </summary>
            protected Dictionary<KeyCode, string> buttonMapping = new Dictionary<KeyCode, string>
        {
                {KeyCode.M, "Magic"},
                {KeyCode.U, "Undo"},
                {KeyCode.D, "Draw"},
                {KeyCode.Tab, "ToggleDebug"},
                {KeyCode.JoystickButton14, "Submit"},
                {KeyCode.JoystickButton15, "PlayPause"},
                {KeyCode.JoystickButton0, "Menu"}
            };

            // Track the different keys pressed so we can hold or long-press if needed
            private Dictionary<KeyCode, ButtonPressTimer> buttonTimers = new Dictionary<KeyCode, ButtonPressTimer>();

            // Minimum distance that the touch must not move by to consider a 'TAP'
            private bool enableTap = false;
            /// <summary>
            /// Used both as the per-frame delta limit for drags and as the total-movement limit for
            /// taps; with 10, a drag needs a frame delta above 10, that is a squared magnitude
            /// above 100.
            /// </summary>
            private float maxTapDistance = 10;
            // The maximum time the player can keep their finger down and still be considered a 'TAP'
            private float maxTapTime = 0.2f;
            // The minimum time that the user can hold their finger down to be considered a 'LONG PRESS'
            private float minLongClickTime = 1.25f;
            // The minimum distance from the current position that the user must move in order to count as 'MOVE'
            private float minMoveDistance = 100;
            // The minimum distance from the current position that the user must move in order to count as 'DRAG'
            private float minDragDistance = 10;
            // The minimum distance that needs to be moved between touch down and up events for a 'SWIPE'
            // we use this because a TouchMoved event is not always called
            private float minSwipeDistance = 250;
            // The maximum time (since touch down) that the user must release their finger by for a 'SWIPE'
            private float maxSwipeTime = 0.4f;
            // Values to nomralize x,y values to
            private float directionNormalizeValue = 500;
            // Time to wait between recognized button presses
            private float buttonThrottleTime = 0.1f;


            // The direction that was moved in (if any)
            private MoveDirection currentMoveDirection;
            // The id of the finger being tracked
            private int lastFingerId = -1;
            // The touch info for that finger
            private Touch currentTouch;


            // The time that we began tracking this touch
            private float startTime;
            // The totoal movement since the player put their finger down
            private Vector2 totalDelta;
            // The movement since we last sent a move event
            private Vector2 currentDelta;
            // Has a move event been sent?
            private bool sentMoveEvent = false;

            /// <summary>
            /// Processing runs every frame, independently of the event system activating this
            /// module.
            /// </summary>
            void Update()
             {
                 Process();
             }

            protected override bool ShouldActivate()
            {
                // We always process player input
                return false;
             }

            /////////////////////////////////////////////////////////////
            // INPUTS //
            ////////////
            protected override void Process()
             {
                 // Touch runs before buttons, so a tap's timer is pressed and released in the same
                 // frame as any button handling.
                 ProcessTouch();
                 ProcessButtons();
             }

            void ProcessTouch()
            {
                Touch[] touches = Input.touches;
                if (touches == null || touches.Length == 0)
                {
                    return;
                }

                // Only one finger is followed at a time; other fingers are ignored until this one
                // ends or is cancelled.
                if (lastFingerId == -1)
                {
                    // Start tracking the first finger
                    lastFingerId = touches[0].fingerId;
                    currentTouch = touches[0];
                }
                else
                {
                    // find the touch that matches
                    foreach (Touch touch in touches)
                    {
                        if (touch.fingerId == lastFingerId)
                        {
                            currentTouch = touch;
                            break;
                        }
                    }
                }

                // Our finger is down or moved, track it
                switch (currentTouch.phase)
                {
                    case TouchPhase.Began:
                        TouchStarted();
                        break;

                    case TouchPhase.Moved:
                    // Stationary frames also go through TouchMoved, so the move timing check keeps
                    // running while the finger rests.
                    case TouchPhase.Stationary:
                        TouchMoved();
                        break;

                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        TouchEnded();
                        break;
                }
            }

            void TouchStarted()
            {
                // Swipe and tap decisions depend on these being zeroed at touch-down, since both
                // read totalDelta and sentMoveEvent at release.
                sentMoveEvent = false;

                startTime = Time.time;
                totalDelta = Vector2.zero;
                currentDelta = Vector2.zero;

                // With taps enabled, the Mouse0 timer is pressed here and must be released by
                // SendTap; otherwise it never fires.
                if (enableTap)
                    KeyDown(KeyCode.Mouse0, Submit);
            }

            void TouchMoved()
            {
                // totalDelta decides swipes and taps at release; currentDelta is reset after every
                // move so it measures travel since the last move.
                totalDelta += currentTouch.deltaPosition;
                currentDelta += currentTouch.deltaPosition;

                var xDelta = Mathf.Abs(currentDelta.x);
                var yDelta = Mathf.Abs(currentDelta.y);

                // A drag needs both total travel past minDragDistance and a fast enough single
                // frame, so slow creeping sends no drag.
                if (Mathf.Abs(totalDelta.x) > minDragDistance || Mathf.Abs(totalDelta.y) > minDragDistance)
                    if (currentTouch.deltaPosition.sqrMagnitude > maxTapDistance * maxTapDistance)
                        Drag(currentDelta, currentDelta / directionNormalizeValue);

                if (xDelta >= minMoveDistance || yDelta >= minMoveDistance)
                {
                    // Moves wait until the swipe window has passed so a quick flick is reported as
                    // a swipe, not a move.
                    if (Time.time - startTime > maxSwipeTime)
                    {
                        // Ties between axes go to the horizontal direction.
                        if (xDelta < yDelta)
                        {
                            if (Mathf.Sign(currentDelta.y) < 0)
                                Move(MoveDirection.Down);
                            else
                                Move(MoveDirection.Up);
                        }
                        else
                        {
                            if (Mathf.Sign(currentDelta.x) < 0)
                                Move(MoveDirection.Left);
                            else
                                Move(MoveDirection.Right);
                        }
                        // Once a move is sent, the release can no longer become a swipe or a tap.
                        sentMoveEvent = true;
                        // Clearing currentDelta means another move needs a further 100 pixels; for
                        // example, 230 pixels of slow travel sends two moves.
                        currentDelta = Vector2.zero;
                    }
                }
            }

            void TouchEnded()
            {
                // Swipe is checked first; a release counts as a tap only if no swipe was sent.
                if (!SendSwipe())
                {
                    SendTap();
                }

                // Releasing the finger id lets the next touch, from any finger, become the tracked
                // one.
                ResetTouch();
            }

            void ResetTouch()
            {
                lastFingerId = -1;
                totalDelta = Vector2.zero;
                currentDelta = Vector2.zero;
                sentMoveEvent = false;
        }

            bool SendSwipe()
            {
                // If enough time has passed, return, we don't want a swipe
                var currentTime = Time.time;
                // With maxSwipeTime 0.4, a release 0.5 seconds after touch-down is never a swipe,
                // whatever the distance.
                if (currentTime - startTime > maxSwipeTime) return false;

                if (sentMoveEvent) return false;

                var xDelta = Mathf.Abs(totalDelta.x);
                var yDelta = Mathf.Abs(totalDelta.y);

                // At least one axis must reach 250 pixels in total travel.
                if (xDelta < minSwipeDistance && yDelta < minSwipeDistance) return false;

                if (xDelta < yDelta)
                {
                    if (Mathf.Sign(totalDelta.y) < 0)
                        Swipe(MoveDirection.Down);
                    else
                        Swipe(MoveDirection.Up);
                }
                else
                {
                    if (Mathf.Sign(totalDelta.x) < 0)
                        Swipe(MoveDirection.Left);
                    else
                        Swipe(MoveDirection.Right);
                }
                return true;
            }

            void SendTap()
            {
                if (sentMoveEvent)
                    return;

                // With taps disabled no Mouse0 timer was pressed, so no release is sent.
                if (!enableTap)
                    return;

                // Send a tap if we should, Validate the touch took place in a small spatial area
                if (Mathf.Abs(totalDelta.x) < maxTapDistance && Mathf.Abs(totalDelta.y) < maxTapDistance)
                {
                    // Releasing the timer lets it classify the press from its held time, using
                    // tap, long-press and throttle limits.
                    KeyUp(KeyCode.Mouse0);
                }
            }

            void ProcessButtons()
            {
                if (CheckKey(KeyCode.JoystickButton14))
                {
                    // Submit fires on every release of the button, in addition to the button
                    // timer's own event.
                    Submit(ButtonState.OnRelease, "None");
                }

                // PlayPause feeds only its timer; the return value is unused because no extra
                // action runs on release.
                CheckKey(KeyCode.JoystickButton15);

                if (CheckKey(KeyCode.JoystickButton0))
                {
                    Cancel();
                }
            }

            /// <summary>
            /// Returns true only on the frame the key is released; the press itself only starts a
            /// timer.
            /// </summary>
            bool CheckKey(KeyCode kCode)
            {
                if (Input.GetKeyDown(kCode))
                {
                    KeyDown(kCode, ButtonEvent);
                }

                if (Input.GetKeyUp(kCode))
                {
                    KeyUp(kCode);
                    return true;
                }

                return false;
            }

            void KeyDown(KeyCode keyCode, ButtonPressTimer.OnButtonEvent callback)
            {
                string buttonName = keyCode.ToString();
                if (buttonMapping.ContainsKey(keyCode))
                {
                    // Use our mapped key, instead of this unity key's name
                    buttonName = buttonMapping[keyCode];
                }
                else
                {
                    // There was no mapped key specified, so use the default, but print a warning
                    Logger.Warn("Pressed button " + keyCode.ToString() + " but no mapping found");
                }

                if (!buttonTimers.ContainsKey(keyCode))
                {
                    // Timers are created once per key and reused, keeping the callback given on
                    // the first press even if a later press passes another.
                    buttonTimers.Add(keyCode, new ButtonPressTimer(buttonName, callback));
                }
                buttonTimers[keyCode].Pressed();
            }

            void KeyUp(KeyCode keyCode)
            {
                // A release with no earlier press is logged and dropped rather than creating a
                // timer.
                if (!buttonTimers.ContainsKey(keyCode))
                {
                    Logger.Warn("Received " + keyCode + " key up event but not key down!");
                }
                else
                {
                    buttonTimers[keyCode].Released(maxTapTime, minLongClickTime, buttonThrottleTime);
                }
            }

            // Use the arrow keys with or w/o the ALT key to Mimic Touch Events if needed 
            void ProcessEditor()
            {
                // Arrow keys give moves without Alt and swipes with Alt, so keyboard input can
                // stand in for the remote.
                if (!IsAltDown() && Input.GetKeyUp(KeyCode.UpArrow))
                {
                    Move(MoveDirection.Up);
                }
                if (!IsAltDown() && Input.GetKeyUp(KeyCode.DownArrow))
                {
                    Move(MoveDirection.Down);
                }
                if (!IsAltDown() && Input.GetKeyUp(KeyCode.LeftArrow))
                {
                    Move(MoveDirection.Left);
                }
                if (!IsAltDown() && Input.GetKeyUp(KeyCode.RightArrow))
                {
                    Move(MoveDirection.Right);
                }

                if (IsAltDown() && Input.GetKeyUp(KeyCode.UpArrow))
                {
                    Swipe(MoveDirection.Up);
                }
                if (IsAltDown() && Input.GetKeyUp(KeyCode.DownArrow))
                {
                    Swipe(MoveDirection.Down);
                }
                if (IsAltDown() && Input.GetKeyUp(KeyCode.LeftArrow))
                {
                    Swipe(MoveDirection.Left);
                }
                if (IsAltDown() && Input.GetKeyUp(KeyCode.RightArrow))
                {
                    Swipe(MoveDirection.Right);
                }

                // For Explicit SUBMIT Events
                if (Input.GetKeyUp(KeyCode.Return)) {
                    Submit(ButtonState.OnRelease, "None");
                }

                // For Explicit Cancel Events
                if (Input.GetKeyUp(KeyCode.Escape)) {
                    Cancel();
                }

                // Process Buttons
                foreach (KeyCode kCode in buttonMapping.Keys) {
                    CheckKey(kCode);
                }
            }

            bool IsAltDown()
            {
                if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                    return true;

                return false;
            }
        }
    }
}
