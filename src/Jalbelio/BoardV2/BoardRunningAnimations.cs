/*
 * Tracks the tweens running on board transforms, so callers can ask whether a transform, directly
 * or as a linked target, is still animating, and can kill or complete those tweens. Two lists are
 * kept. runningAnimations refuses a second animation of the same type on the same target and
 * drives every query and count. allAnimations accepts anything and only feeds
 * GetMaxAnimationsDuration and Clear. Callers add an entry when a tween starts and remove it with
 * the same target and tween. Apart from Clear, nothing here removes entries on its own.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Utils;
using UnityEngine;


namespace Jalbelio.BoardV2
{
    public class BoardRunningAnimations
    {
        #region Data

        /// <summary>
        /// Kinds used for the duplicate check and the type filters; GetAnimationTypeForMovePayload
        /// maps moves onto them.
        /// </summary>
        public enum AnimationType
        {
            Flip,
            Drag,
            Move,
            DeckReset,
            WrongMove,
        }

        /// <summary>
        /// One entry: the primary target, optional extra transforms the tween also affects, its
        /// kind and the tween. Lookups compare target and tween by reference.
        /// </summary>
        class RunningAnimation
        {
            public Transform target;
            public List<Transform> linkedTargets;
            public AnimationType type;
            public Tween animation;

            public RunningAnimation(Transform target, List<Transform> linkedTargets, AnimationType type, Tween animation)
            {
                this.target = target;
                this.type = type;
                this.linkedTargets = linkedTargets;
                this.animation = animation;
            }

            /// <summary>
            /// Debug text made of the type, target name, each linked name followed by a comma, and
            /// the tween id or "null".
            /// </summary>
            public override string ToString()
            {
                string str = "RunningAnimation " + type.ToString() + " " + target.name + " ";
                if(linkedTargets != null)
                {
                    foreach (Transform t in linkedTargets)
                    {
                        str += t.name + ",";
                    }
                }

                str += " " + (animation == null ? "null" : animation.id);

                return str;
            }
        }

        #endregion

        /// <summary>
        /// Entries here are never checked for duplicates and are read only for the longest duration
        /// and by Clear.
        /// </summary>
        List<RunningAnimation> allAnimations = new List<RunningAnimation>();
        /// <summary>
        /// Entries checked by IsAnimating, the counts and KillRunningAnimations.
        /// </summary>
        List<RunningAnimation> runningAnimations = new List<RunningAnimation>();


        /// <summary>
        /// Checks only the primary target; a transform that is merely linked returns false here but
        /// counts in GetAnimationCount.
        /// </summary>
        public bool IsAnimating(Transform target)
        {
            if(runningAnimations != null && runningAnimations.Count > 0)
            {
                foreach(RunningAnimation ra in runningAnimations)
                {
                    if(ra.target == target)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// AddAnimation uses this to reject a second animation of the same type on one target.
        /// </summary>
        public bool IsAnimating(Transform target, AnimationType animationType)
        {
            if (runningAnimations != null && runningAnimations.Count > 0)
            {
                foreach (RunningAnimation ra in runningAnimations)
                {
                    if (ra.target == target && ra.type == animationType)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Largest delay plus duration over allAnimations, or 0 when it is empty. For example,
        /// tweens with delay 0.1 and duration 0.3, and with no delay and duration 0.35, give 0.4.
        /// Entries only in runningAnimations are ignored.
        /// </summary>
        public float GetMaxAnimationsDuration()
        {
            float maxDuration = 0f;
            foreach(RunningAnimation ra in allAnimations)
            {
                maxDuration = Mathf.Max(maxDuration, ra.animation.Delay() + ra.animation.Duration());
            }

            return maxDuration;
        }


        /// <summary>
        /// Counts entries where the transform is the primary target or one of the linked targets;
        /// each entry counts at most once.
        /// </summary>
        public int GetAnimationCount(Transform target)
        {
            int count = 0;
            foreach (RunningAnimation ra in runningAnimations)
            {
                if (ra.target == target || (ra.linkedTargets != null && ra.linkedTargets.Contains(target)))
                {
                    count++;
                }
            }

            return count;
        }


        public int GetAnimationCount(Transform target, AnimationType animationType)
        {
            int count = 0;
            foreach (RunningAnimation ra in runningAnimations)
            {
                if (ra.type == animationType)
                {
                    if (ra.target == target || (ra.linkedTargets != null && ra.linkedTargets.Contains(target)))
                    {
                        count++;
                    }
                }
            }

            return count;
        }


        /// <summary>
        /// The type filter uses Contains, so an empty type list always gives 0.
        /// </summary>
        public int GetAnimationCount(Transform target, List<AnimationType> animationTypes)
        {
            int count = 0;
            foreach (RunningAnimation ra in runningAnimations)
            {
                if (animationTypes.Contains(ra.type))
                {
                    if (ra.target == target || (ra.linkedTargets != null && ra.linkedTargets.Contains(target)))
                    {
                        count++;
                    }
                }
            }

            return count;
        }


        /// <summary>
        /// Throws when the target already has a running animation of this type, even with a
        /// different tween, so the earlier one must be removed or killed first. Different types on
        /// the same target are allowed.
        /// </summary>
        public void AddAnimation(Transform target, AnimationType animationType, Tween animation)
        {
            if (IsAnimating(target, animationType))
            {
                string desc = target.parent.name + "/" + target.name;
                throw new UnityException(desc + " is already running a " + animationType.ToString() + " animation. Kill it before starting a new one!");
            }
            runningAnimations.Add(new RunningAnimation(target, null, animationType, animation));
        }

        /// <summary>
        /// No duplicate check, so repeated calls add separate entries.
        /// </summary>
        public void AddAnimationInAllAnimations(Transform target, AnimationType animationType, Tween animation)
        {
            allAnimations.Add(new RunningAnimation(target, null, animationType, animation));
        }


        public void AddAnimation(Transform target, List<Transform> linkedTargets, AnimationType animationType, Tween animation)
        {
            if (IsAnimating(target, animationType))
            {
                string desc = target.parent.name + "/" + target.name;
                throw new UnityException(desc + " is already running a " + animationType.ToString() + " animation. Kill it before starting a new one!");
            }
            runningAnimations.Add(new RunningAnimation(target, linkedTargets, animationType, animation));
        }

        public void AddAnimationInAllAnimations(Transform target, List<Transform> linkedTargets, AnimationType animationType, Tween animation)
        {
            allAnimations.Add(new RunningAnimation(target, linkedTargets, animationType, animation));
        }


        /// <summary>
        /// Removes the first entry with this target and this exact tween, doing nothing if there is
        /// none. The callback gets true only when no remaining entry names the target as primary or
        /// linked, so a card still linked in another move gives false.
        /// </summary>
        public void RemoveAnimation(Transform target, Tween animation, Action<bool> callback = null)
        {
            int i = -1;
            for (int j = 0; j < runningAnimations.Count; j++)
            {
                RunningAnimation ra = runningAnimations[j];
                if (ra.target == target && ra.animation == animation)
                {
                    i = j;
                    break;
                }
            }

            if (i != -1)
            {
                runningAnimations.RemoveAt(i);
            }

            bool nobodyAnimating = (GetAnimationCount(target) == 0);

            if (callback != null)
            {
                callback(nobodyAnimating);
            }
        }


        /// <summary>
        /// Removes only the first matching entry and returns silently when none matches.
        /// </summary>
        public void RemoveAnimationFromAllAnimations(Transform target, Tween animation, Action<bool> callback = null)
        {
            int i = -1;
            for (int j = 0; j < allAnimations.Count; j++)
            {
                RunningAnimation ra = allAnimations[j];
                if (ra.target == target && ra.animation == animation)
                {
                    i = j;
                    break;
                }
            }

            if (i == -1)
            {
                return;
            }

            allAnimations.RemoveAt(i);
        }


        /// <summary>
        /// Tweens are collected first, without duplicates, so a tween registered twice has its
        /// completion handler run once. Collecting first also means handlers that call
        /// RemoveAnimation don't change runningAnimations while it is enumerated. Kill() without
        /// completing leaves the tween where it stopped after the handler has run.
        /// </summary>
        public void KillRunningAnimations(Transform target, AnimationType animationType)
        {
            List<Tween> animations = new List<Tween>();
            foreach(BoardRunningAnimations.RunningAnimation ra in runningAnimations)
            {
                if(ra.target == target && ra.type == animationType && !animations.Contains(ra.animation))
                {
                    animations.Add(ra.animation);
                }
            }
            foreach(Tween t in animations)
            {
                if (t.onComplete != null)
                {
                    t.onComplete();
                }

                t.Kill();
            }

            animations.Clear();
            animations = null;
        }


        /// <summary>
        /// An invalid payload maps to WrongMove whatever its move type; unlisted move types throw
        /// NotImplementedException.
        /// </summary>
        public AnimationType GetAnimationTypeForMovePayload(MovePayload movePayload)
        {
            if(!movePayload.isValid)
            {
                return AnimationType.WrongMove;
            }

			switch (movePayload.moveCardType)
			{
			case MovePayload.Type.PileToPile:
			case MovePayload.Type.Magic:
			case MovePayload.Type.FreeMagic:
			case MovePayload.Type.DragEnd:
			case MovePayload.Type.CardTap:
                return AnimationType.Move;
            case MovePayload.Type.FaceUp:
			case MovePayload.Type.FaceDown:
                return AnimationType.Flip;
			case MovePayload.Type.DrawDeckReset:
				return AnimationType.DeckReset;
			case MovePayload.Type.DragStart:
                return AnimationType.Drag;
            default:
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Kill(true) completes each tween, running its OnComplete, before killing it. Copying the
        /// tweens first keeps handlers that remove entries from modifying the list being iterated.
        /// Both lists are emptied at the end.
        /// </summary>
        public void Clear()
        {
            
            List<Tween> animations = new List<Tween>();
            foreach (RunningAnimation ra in runningAnimations)
            {
                animations.Add(ra.animation);
            }

            foreach (Tween t in animations)
            {
                t.Kill(true);
            }
            animations.Clear();
            
            // The emptied list is reused to complete and kill the allAnimations tweens the same
            // way.
            foreach (RunningAnimation animation in allAnimations)
            {
                animations.Add(animation.animation);
            }

            foreach (Tween t in animations)
            {
                t.Kill(true);
            }

            runningAnimations.Clear();
            allAnimations.Clear();
        }
    }
}
