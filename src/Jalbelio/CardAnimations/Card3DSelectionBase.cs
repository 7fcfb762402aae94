/*
 * Empty marker whose [SelectionBase] attribute makes scene-view clicks select this object instead
 * of its children.
 */
using UnityEngine;

namespace Jalbelio.CardAnimations
{
	[SelectionBase]
	public class Card3DSelectionBase : MonoBehaviour
	{

	}
}
