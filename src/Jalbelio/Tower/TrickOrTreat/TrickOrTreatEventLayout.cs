/*
 * Declares an empty subclass, so it behaves exactly like TowerLayout.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.MHRandom;
using UnityEngine;

namespace Jalbelio.Tower.TrickOrTreat
{
    public class TrickOrTreatEventLayout : TowerLayout
    {
    }
}
