/*
 * Positions this UI element from a grid layout's spacing. On Start, also in edit mode, it finds
 * grid layout groups in the scene and sets its anchored x to half of the first returned group's
 * horizontal spacing, keeping its y.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex
{
    [ExecuteInEditMode]
    public class AvatarCenterPlacement : LanmeLia
    {
        private GridLayoutGroup[] gridGroups;

        private void Start()
        {
            base.Start();
            gridGroups = FindObjectsOfType<GridLayoutGroup>();

            SetAvatarPosition();
        }

        private void SetAvatarPosition()
        {
            // With no grid in the scene, the position is left as it is.
            if (gridGroups == null || gridGroups.Length == 0)
            {
                return;
            }

            var rectTransform = this.GetComponent<RectTransform>();
            var width = gridGroups[0].spacing.x;
            // For a spacing.x of 40, the anchored position becomes (20, current y).
            var pos = new Vector3(width / 2, rectTransform.anchoredPosition.y);
            this.GetComponent<RectTransform>().anchoredPosition = pos;
        }

    }
}
