/*
 * Animates a currency balance label counting up while pooled icons fly from a start point toward
 * the balance display. Start builds a pool of hidden icon instances under parentForIcon and a
 * fixed set of cloned parent containers, and a subclass loads the first amount and decides when to
 * run AddToQuantityText. That coroutine claims a free container and places it near startPosition.
 * It then plays a DOTween sequence that steps currentAmount up to the target, launching one pooled
 * icon per animationIconStep counted, and frees the container when it ends. Purchase events toggle
 * purchaseInprogress, and a purchase end calls UpdateTheCurrencyUI to catch up.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Base;
using DRADAFEN;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
    public class BaseCurrencyBalanceVM : LanmeLia
    {
        /// <summary>
        /// -1 means no amount has been read yet; a subclass loads the real value only while it is
        /// still -1, so ForceSetCurrentAmount called before Start keeps its value.
        /// </summary>
        protected int currentAmount = -1;

        public GameObject iconAnimated;
        public GameObject parentForIcon;
        public GameObject icon;

        /// <summary>
        /// Number of icon instances made up front; when all are active, further launches in
        /// StartNextAvailableIconAnimation are skipped rather than creating more.
        /// </summary>
        public int iconPoolSize = 10;

        /// <summary>
        /// Currency units counted per launched icon; also the divisor for the icon count in
        /// AddToQuantityText.
        /// </summary>
        public int animationIconStep = 5;
        /// <summary>
        /// Local x range, relative to the animation container, in which each flying icon starts
        /// when random positions are on.
        /// </summary>
        public float maxLeftOffsetFromCenter = -150;
        public float maxRightOffsetFromCenter = 90;
        public float maxRandomIconsOffset = 50;

        public float individualIconAnimationDuration = 0.5f;

        /// <summary>
        /// Length of the count-up tween; the sequence then waits individualIconAnimationDuration
        /// plus animationFinishedDelay so the last icon can land before completion.
        /// </summary>
        public float totalAnimationDuration = 1f;
        public float animationFinishedDelay = 1f;

        /// <summary>
        /// Upper bound on gains that can animate at the same time, since each running
        /// AddToQuantityText holds one container until its sequence completes.
        /// </summary>
        public int iconParentsMaxCount = 3;

        protected Vector3 startPosition;

        protected List<GameObject> iconsGO;

        protected bool isFromDailyFree;
        protected bool isFromConversion;

        public Text amount;
        public bool fakePurchaseTest;

        protected bool purchaseInprogress;

        /// <summary>
        /// Maps each container clone to whether a running animation holds it.
        /// </summary>
        private Dictionary<GameObject, bool> iconParents;

        protected bool randomIconPositions = true;

        /// <summary>
        /// Count of sequences currently playing; a new one waits one second if this is above zero.
        /// </summary>
        protected int runningAnimations = 0;

        private Sequence addToQuantityTextSequence;

        private void Start()
        {
            // The subclass hook must run before the label is set so that currentAmount holds the
            // loaded value rather than -1.
            base.Start();

            AttachListenersAndGetAmount();
            amount.text = currentAmount.ToString();
            CreateAnimatedIcons();
            CreateIconParents();

            eventBus.AddListener<IAPChannel.PurchaseStart>(this, AtPurchaseStart);
            eventBus.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
        }

        /// <summary>
        /// Subclasses subscribe to their currency events here and set currentAmount.
        /// </summary>
        protected virtual void AttachListenersAndGetAmount()
        {
        }

        /// <summary>
        /// Called once per sequence, before the container is released and runningAnimations drops.
        /// </summary>
        protected virtual void AnimationForIconsFinished()
        {
        }

        protected void CreateAnimatedIcons()
        {
            if (iconAnimated == null)
            {
                Logger.Error("iconAnimated is null!");
                return;
            }

            iconsGO = new List<GameObject>();

            // InitiateAnimatedIcon returns null when parentForIcon is missing, so the pool then
            // fills with null entries, which StartNextAvailableIconAnimation skips.
            while (iconsGO.Count < iconPoolSize)
            {
                iconsGO.Add(InitiateAnimatedIcon());
            }
        }

        /// <summary>
        /// Each clone copies the position and scale of parentForIcon and sits beside it under the
        /// same parent, so icons placed in any clone share its coordinate space.
        /// </summary>
        protected void CreateIconParents()
        {
            iconParents = new Dictionary<GameObject, bool>();

            for (int i = 0; i < iconParentsMaxCount; i++)
            {
                // Create the gameobject for the icon parents
                GameObject go = new GameObject();
                go.AddComponent<RectTransform>();
                go.name = parentForIcon.name + "(Clone " + i + ")";
                go.transform.SetParent(parentForIcon.transform.parent);
                go.transform.localPosition = parentForIcon.transform.localPosition;
                go.transform.localScale = parentForIcon.transform.localScale;

                iconParents.Add(go, false);
            }
        }

        /// <summary>
        /// Uses the first inactive pooled icon; an active icon is still in flight, so if every icon
        /// is active nothing is launched.
        /// </summary>
        protected void StartNextAvailableIconAnimation(GameObject iconAnimationParent)
        {
            if (iconsGO == null)
            {
                return;
            }

            foreach (GameObject iconGO in iconsGO)
            {
                if (iconGO != null && !iconGO.activeInHierarchy)
                {
                    ResetAnimationsForGO(iconGO, iconAnimationParent);

                    break;
                }
            }
        }

        protected GameObject InitiateAnimatedIcon()
        {
            if (iconAnimated == null)
            {
                Logger.Error("iconAnimated is null!");
                return null;
            }
            if (parentForIcon == null)
            {
                Logger.Error("parentForIcon is null!");
                return null;
            }

            // Each instance starts hidden under parentForIcon, which is where ResetAnimationsForGO
            // returns it after each flight.
            GameObject newIcon = Instantiate(iconAnimated);

            GameObjectHelper.ResetLocalPositionScaleRotation(newIcon, false);

            newIcon.gameObject.transform.SetParent(parentForIcon.transform);
            newIcon.transform.localScale = Vector3.one;
            newIcon.SetActive(false);

            return newIcon;
        }

        /// <summary>
        /// Moves an icon into the container, tweens it to the balance display and, on completion,
        /// hides it and puts it back under parentForIcon so the pool can reuse it.
        /// </summary>
        protected void ResetAnimationsForGO(GameObject icon, GameObject animationParentContainer)
        {
            icon.SetActive(true);
            icon.transform.SetParent(animationParentContainer.transform);
            icon.transform.localScale = Vector3.one;

            // With the default offsets each icon starts somewhere between -150 and 90 on the
            // container's local x axis.
            if (randomIconPositions)
            {
                icon.transform.localPosition = new Vector3(
                    Random.Range(maxLeftOffsetFromCenter, maxRightOffsetFromCenter),
                    0,
                    0);
            }
            else
            {
                icon.transform.localPosition = Vector3.zero;
            }

            // Runs when the position tween finishes and undoes the reparenting, so the icon is
            // inactive again and can be picked by StartNextAvailableIconAnimation.
            BoardChannel.AtFinish onComplete = new BoardChannel.AtFinish(
                success =>
                {
                    icon.SetActive(false);
                    icon.transform.SetParent(parentForIcon.transform);
                    icon.transform.localScale = Vector3.one;
                    icon.transform.localPosition = Vector3.zero;
                }
            );

            // Based on the currencyHolder position, we'll find the currency icon position
            Vector3 iconPosition = parentForIcon.transform.parent.transform.position;
            // The target is the world position of parentForIcon's parent, shifted 10 units right
            // on x.
            iconPosition.x = iconPosition.x + 10;

            TweenPositionAnimator iconMover = icon.GetComponent<TweenPositionAnimator>();
            TweenPositionAnimatorStep step = new TweenPositionAnimatorStep(
                iconPosition,
                individualIconAnimationDuration,
                Ease.Linear,
                0f
            );
            iconMover.AnimateAtPosition(step, onComplete, false);

            // Restarts from the start any tween targeting this icon with the id FadeAnimationID,
            // so a reused icon replays its fade.
            DOTween.Restart(icon, "FadeAnimationID", true, -1);
        }

        /// <summary>
        /// currencyToAdd sets how many icons fly and allCurrency is the value the label counts up
        /// to. When waitForStartPosition is true the 0.1 second wait happens before startPosition
        /// is read, leaving time for an event that sets it; otherwise the position is read first
        /// and the wait follows.
        /// </summary>
        protected IEnumerator AddToQuantityText(int currencyToAdd, int allCurrency, bool waitForStartPosition = false)
        {
            // Start the icon animations
            if (icon != null)
            {
                AnimationHelper.StartAllAnimationsInChildren(icon, "StartAnimation");
            }

            Vector3 randPosition;
            if (waitForStartPosition)
            {
                // Wait for starting position to be filled in
                yield return new WaitForSeconds(0.1f);

                if (randomIconPositions)
                {
                    // Picks a point in a square of half-width maxRandomIconsOffset around
                    // startPosition; with the default 50 and a start of (200, 300) x and y each
                    // fall within 50 of it.
                    randPosition = new Vector3(
                        Random.Range(
                            startPosition.x - maxRandomIconsOffset,
                            startPosition.x + maxRandomIconsOffset
                        ),
                        Random.Range(
                            startPosition.y - maxRandomIconsOffset,
                            startPosition.y + maxRandomIconsOffset
                        ),
                        0
                    );
                }
                else
                {
                    randPosition = startPosition;
                }
            }
            else
            {
                if (randomIconPositions)
                {
                    randPosition = new Vector3(
                        Random.Range(
                            startPosition.x - maxRandomIconsOffset,
                            startPosition.x + maxRandomIconsOffset
                        ),
                        Random.Range(
                            startPosition.y - maxRandomIconsOffset,
                            startPosition.y + maxRandomIconsOffset
                        ),
                        0
                    );
                }
                else
                {
                    randPosition = startPosition;
                }

                yield return new WaitForSeconds(0.1f);
            }

            // Start animation
            GameObject tempParent = null;
            // Takes the first container whose flag is false.
            foreach (KeyValuePair<GameObject, bool> entry in iconParents)
            {
                if (!entry.Value)
                {
                    tempParent = entry.Key;
                    break;
                }
            }

            if (tempParent != null)
            {
                // Marked busy before any further wait so a concurrent call cannot claim the same
                // container.
                iconParents[tempParent] = true;

                tempParent.transform.position = randPosition;
                Vector3 pos = tempParent.transform.localPosition;
                // The world position comes from startPosition, but local z is forced to 0 so the
                // container stays in the canvas plane.
                pos.z = 0;
                tempParent.transform.localPosition = pos;
            }
            else
            {
                // Every container is held by a running animation; iconParentsMaxCount bounds how
                // many gains may overlap.
                throw new UnityException("Could not find empty icon animation parent. Increase iconParentsMaxCount!");
            }

            // A single one-second wait, not a loop, so this sequence can still overlap one already
            // running.
            if (runningAnimations > 0)
            {
                yield return new WaitForSeconds(1f);
            }

            runningAnimations++;

            // Example: adding 23 with a step of 5 gives RoundToInt(4.6) = 5 as the cap on extra
            // launches.
            int animationIconCount = Mathf.RoundToInt((float)currencyToAdd / (float)animationIconStep);
            int currentAnimationCount = 1;
            // Marker of the amount at the last launch. Counting 100 to 123 with step 5, the setter
            // launches at 105, 110, 115 and 120, giving four extra icons plus the first one, each
            // also limited by free pool entries.
            int lastAnimationMarker = currentAmount;

            // Start first icon animation
            StartNextAvailableIconAnimation(tempParent);

            addToQuantityTextSequence = DOTween.Sequence();
            addToQuantityTextSequence.Append(
                DOTween.To(
                        () => currentAmount,
                        x =>
                        {
                            // The check uses currentAmount before it takes the new value x, and
                            // launches only when x changes, so repeated frames with the same
                            // integer launch nothing.
                            if (
                                x != currentAmount &&
                                currentAmount - lastAnimationMarker >= animationIconStep &&
                                currentAnimationCount <= animationIconCount
                            )
                            {
                                StartNextAvailableIconAnimation(tempParent);
                                ++currentAnimationCount;
                                lastAnimationMarker = currentAmount;
                            }

                            // Writing the field each frame keeps currentAmount equal to the shown
                            // number, which the getter and the next check rely on.
                            currentAmount = x;
                            amount.text = currentAmount.ToString();
                        },
                        allCurrency,
                        totalAnimationDuration
                    )
                    .SetEase(Ease.Linear)
            );
            // Padding after the count so the last launched icon can finish its flight before the
            // completion callback runs.
            addToQuantityTextSequence.AppendInterval(individualIconAnimationDuration + animationFinishedDelay);
            // Releases the container and the running count only here, so a killed sequence never
            // frees them.
            addToQuantityTextSequence.OnComplete(() =>
            {
                AnimationForIconsFinished();
                iconParents[tempParent] = false;
                runningAnimations--;
                addToQuantityTextSequence = null;
            });

            addToQuantityTextSequence.Play();

            yield return null;
        }

        /// <summary>
        /// Stops the running count-up, removes every child of parentForIcon, where idle pooled
        /// icons are kept, and drops this object's event listeners.
        /// </summary>
        protected void RemoveListeners()
        {
            if (addToQuantityTextSequence != null)
            {
                addToQuantityTextSequence.Kill();
            }

            if (parentForIcon != null)
            {
                GameObjectHelper.ClearChildren(parentForIcon.transform, false);
            }

            eventBus.RemoveAllListeners(this);
        }

        /// <summary>
        /// Subclasses compare the shown amount with their source of truth and start or skip an
        /// animation.
        /// </summary>
        protected virtual void UpdateTheCurrencyUI(bool waitForStartPosition)
        {
        }

        protected void AtPurchaseStart(IAPChannel.PurchaseStart e)
        {
            purchaseInprogress = true;
        }

        /// <summary>
        /// Updates ignored while the purchase ran are caught up here, waiting for a start position
        /// because a purchase may report one.
        /// </summary>
        protected void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
        {
            purchaseInprogress = false;

            UpdateTheCurrencyUI(true);
        }

        public void SetIconRandomPositions(bool randomnessEnabled)
        {
            this.randomIconPositions = randomnessEnabled;
        }

        public void SetIconStep(int newStep)
        {
            this.animationIconStep = newStep;
        }

        /// <summary>
        /// Sets only the field; the label changes on the next count-up or subclass update.
        /// </summary>
        public void ForceSetCurrentAmount(int amount)
        {
            this.currentAmount = amount;
        }
    }
}
