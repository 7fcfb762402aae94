/*
 * Sizes this UI element to span a set number of grid columns: at start it collects every
 * GridLayoutGroup in the scene and sizes from the first one's horizontal spacing, then resizes
 * again whenever a spacing-update event arrives.
 */
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
    public class CellWidthResizer : Jalbelio.Base.LanmeLia
    {

        [SerializeField]
        int columnsSpan;

        [SerializeField]
        bool extraSpace; // add a column if there's weird spacing

        GridLayoutGroup[] gridGroups;

        // Use this for initialization
        void Start()
        {
            base.Start();

            gridGroups = FindObjectsOfType<GridLayoutGroup>();

            EventBus.Instance.AddListener<BoardChannel.GridLayoutGroupUpdatedSpacing>(this, AtGridUpdated);
            SetCellWidth(gridGroups[0].spacing.x);

        }

        // Update is called once per frame
        void Update()
        {

        }

        void AtGridUpdated(BoardChannel.GridLayoutGroupUpdatedSpacing e)
        {
            SetCellWidth(e.newSpacing);
        }

        void SetCellWidth(float spacing)
        {

            if (gridGroups == null || gridGroups.Length == 0)
            {
                return;
            }

            int span = extraSpace ? columnsSpan : columnsSpan - 1;
            // With columnsSpan 3 and extraSpace off, span is 2; spacing 10 and cell width 100 give
            // 10*2 + 100*3 = 320, which is three cells and the two gaps between them.
            float width = spacing * span + gridGroups[0].cellSize.x * columnsSpan;
            if (this != null && GetComponent<RectTransform>() != null)
            {
                GetComponent<RectTransform>().offsetMax = new Vector2(width, 0);
            }
        }
    }
}
