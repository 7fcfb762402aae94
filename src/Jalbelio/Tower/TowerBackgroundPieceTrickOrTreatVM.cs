/*
 * Trick-or-treat piece whose Build only records its lowest floor, leaving its name and scenery
 * untouched.
 */
using UnityEngine;
using DG.Tweening;

namespace Jalbelio.Tower
{
    public class TowerBackgroundPieceTrickOrTreatVM : TowerBackgroundPieceVM
    {
        public override void Build(int myBottomFloor)
        {
            this.myBottomFloor = myBottomFloor;
        }

    }
}
