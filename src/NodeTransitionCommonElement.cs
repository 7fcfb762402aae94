using UnityEngine;

/// <summary>
/// Marks an element shown in both modals of a NodeTransition ("user_avatar", ...).
/// </summary>
public class NodeTransitionCommonElement : MonoBehaviour
{
	public string commonId;
}
