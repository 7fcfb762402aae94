/*
 * Basement piece whose Build only records its lowest floor, skipping the base name and scenery
 * changes.
 */
using UnityEngine;

namespace Jalbelio.Tower
{
    public class TowerBackgroundPieceBasementVM : TowerBackgroundPieceVM
    {
        public override void Build(int myBottomFloor)
        {
            this.myBottomFloor = myBottomFloor;
        }
    }
}
