/*
 * A floating slot animation. It drops the target by a random amount below its position, then loops
 * it forever along a relative Catmull-Rom path: left, up, right, then back to the lowered start,
 * repeated for each loop. Each offset is a random integer from minOffset up to but not including
 * maxOffset. Killing a tween puts its target back at its original position. Stop and Recycle both
 * kill every tracked tween and drop the dictionary, so the next StartAnimation creates it again.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Tower
{
    public class TowerFloorFloaterSlotAnimation : TowerFloorSlotAnimation
    {
        public int minOffset = 50;
        public int maxOffset = 100;
        public float loopDuration = 1f;
        public float loops = 3f;

        public override Container GetContainer()
        {
            return Container.tt_floater;
        }

        public override void StartAnimation(GameObject target)
        {
            if (animatedObjects == null)
                animatedObjects = new Dictionary<GameObject, object>();
            List<Vector3> path = new List<Vector3>();
            Vector2 originalPosition = target.transform.localPosition;

            //Jump to start position
            int startPos = Random.Range(minOffset, maxOffset);
            Vector2 startOffset = new Vector3(0, -startPos);
            target.transform.localPosition = originalPosition + startOffset;

            // Because loops is a float, the loop runs ceil(loops) times. A value of 2.5 gives 3
            // cycles of waypoints but a duration of 2.5 × loopDuration.
            for (int i = 0; i < loops; i++)
            {
                //Left
                int minusOffsetX = Random.Range(minOffset, maxOffset);
                // Waypoints are relative to the lowered start, so subtracting startOffset lifts
                // them back to the original height. Example: startPos 70 and minusOffsetX 60 give
                // (-60, 70), which is the original position plus (-60, 0).
                path.Add(new Vector2(-minusOffsetX, 0) - startOffset);

                //Up
                int offsetYUp = Random.Range(minOffset, maxOffset);
                path.Add(new Vector2(0, offsetYUp) - startOffset);

                //Right
                int offsetXright = Random.Range(minOffset, maxOffset);
                path.Add(new Vector2(offsetXright, 0) - startOffset);

                // Returning to zero closes each cycle at the lowered start, so the infinite loop
                // restarts without a jump.
                path.Add(Vector2.zero);
            }
            

            // SetLoops(-1) repeats the path without end. OnKill restores the original position
            // whenever the tween is killed.
            Tweener tween = target.transform.DOLocalPath(path.ToArray(), loopDuration * loops, PathType.CatmullRom, PathMode.Sideways2D, 5).SetRelative(true).SetLoops(-1).SetEase(Ease.Linear).OnKill(() =>
            {
                target.transform.localPosition = originalPosition;
            });

            // Dictionary.Add throws if the same target is started again before its tween has been
            // killed.
            animatedObjects.Add(target, tween);
        }

        public override void StopAnimation()
        {
            KillAnimations();
        }

        public override void Recycle()
        {
            KillAnimations();
        }

        private void KillAnimations()
        {
            if (animatedObjects == null || animatedObjects.Count == 0)
                return;
            // Values are stored as object and cast back to Tweener here.
            foreach (Tweener anim in animatedObjects.Values)
            {
                anim.Kill();
            }
            animatedObjects.Clear();
            animatedObjects = null;
        }
    }
}
