using DG.Tweening;
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.Tower.TrickOrTreat
{
	/// <summary>
	/// When moving something from a parent that can be dynamicly modified by the surrounding area (like the ladder on each floor),
	/// add this component to the parent, so authors can set rules about the scaling/positioning.
	/// </summary>
	[ExecuteInEditMode, DisallowMultipleComponent]
	public class TrickOrTreatTowerContainerSlot : TowerContainerSlot
	{
	}
}
