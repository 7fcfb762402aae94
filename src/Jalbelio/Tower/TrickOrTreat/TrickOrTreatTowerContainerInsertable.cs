/*
 * Declares an empty subclass, so it behaves exactly like TowerContainerInsertable.
 */
using DG.Tweening;
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.Tower.TrickOrTreat
{
    public class TrickOrTreatTowerContainerInsertable : TowerContainerInsertable
    {
    }
}
