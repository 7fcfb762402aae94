/*
 * The base class for slot animations. Each subclass names its container, starts animating targets,
 * stops and recycles them, and fills animatedObjects with a map from target to animation handle.
 */
using Jalbelio.Base;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Tower
{
    public abstract class TowerFloorSlotAnimation : LanmeLia
    {
        protected Dictionary<GameObject, object> animatedObjects;
        public abstract Container GetContainer();
        public abstract void StartAnimation(GameObject target);
        public abstract void StopAnimation();
        public abstract void Recycle();
    }
}
