/*
 * Copies a target's world position onto this object each frame after Update, leaving rotation and
 * scale alone.
 */
using UnityEngine;

namespace Jalbelio.BoardV2.Utils
{
    public class FollowTransform : MonoBehaviour
    {
        public Transform target;

        public void LateUpdate()
        {
            transform.position = target.position;
        }
    }
}
