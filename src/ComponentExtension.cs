/*
 * Walks up to the topmost ancestor and returns its component of type T.
 */
using UnityEngine;

public static class ComponentExtension
{
	public static T GetComponentInRoot<T>(this Component component) where T : Component
	{
		Transform transform = component.transform;
		while (transform.parent != null)
		{
			transform = transform.parent;
		}
		return transform.GetComponent<T>();
	}
}
