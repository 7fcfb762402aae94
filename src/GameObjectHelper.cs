/*
 * Static helpers for Unity objects: destroying objects or children in a way that also works in the
 * editor, instantiating and parenting prefabs, resetting local transforms, anchoring
 * RectTransforms to stretch or center, copying sizes, and searching the hierarchy by name. Several
 * are extension methods.
 */
using UnityEngine;

public static class GameObjectHelper
{
	public static void Clear(GameObject gameObject, bool forceDestroyImmediately = false)
	{
		// Destroy is deferred to the end of the frame and is not allowed in edit mode outside
		// play, so editor tools, and callers that need the object gone at once, get
		// DestroyImmediate instead.
		if (Application.isEditor && !Application.isPlaying || forceDestroyImmediately)
		{
			GameObject.DestroyImmediate(gameObject);
		}
		else
		{
			GameObject.Destroy(gameObject);
		}
	}
	public static void ClearChildren(Transform transform, bool forceDestroyImmediately = false)
	{

		// Children are taken from the last one, so immediate destruction, which shrinks the list,
		// skips none of them.
		for (int i = transform.childCount - 1; i >= 0; i--)
		{
			Clear(transform.GetChild(i).gameObject, forceDestroyImmediately);
		}
	}

	public static GameObject InstantiateGOFromPrefabAndAddToParent(GameObject prefab, GameObject parent)
	{
		GameObject gameobjectProto = (GameObject)GameObject.Instantiate(prefab);
		// The reset happens before parenting, and SetParent keeps world placement, so the copy
		// keeps the world position and rotation from the reset; only its local scale is forced
		// back to one afterwards.
		ResetLocalPositionScaleRotation(gameobjectProto);
		gameobjectProto.gameObject.transform.SetParent(parent.transform);
		gameobjectProto.transform.localScale = Vector3.one;
		return gameobjectProto;
	}

	public static void ResetLocalPositionScaleRotation(this GameObject gameObject, bool resetRectOffset = false)
	{
		Transform trf = gameObject.GetComponent<Transform>();
		// A RectTransform is also the Transform, so on UI objects both blocks run. The second
		// block also clears anchoredPosition, and it clears the offsets only when resetRectOffset
		// is set, which puts the rect edges on its anchors.
		RectTransform rectTrf = gameObject.GetComponent<RectTransform>();


		if(trf != null)
		{
			trf.localPosition = Vector3.zero;
			trf.localScale = Vector3.one;
			trf.localRotation = Quaternion.identity;
		}

		if(rectTrf != null)
		{
			rectTrf.localPosition = Vector3.zero;
			rectTrf.anchoredPosition = Vector3.zero;
			rectTrf.localScale = Vector3.one;
			rectTrf.localRotation = Quaternion.identity;

			if(resetRectOffset)
			{
				rectTrf.offsetMin = Vector2.zero;
				rectTrf.offsetMax = Vector2.zero;
			}
		}
	}

	public static void SetParentKeepScale(GameObject target, GameObject newParent)
	{
		Vector3 cachedScale = target.transform.localScale;
		// SetParent keeps world scale by changing localScale, so the old local scale is written
		// back.
		target.transform.SetParent(newParent.transform);
		target.transform.localScale = cachedScale;
	}


	public static void SetStretched(this GameObject gameObject)
	{
		ResetLocalPositionScaleRotation(gameObject, true);

		RectTransform rectTrf = gameObject.GetComponent<RectTransform>();
		rectTrf.anchorMin = Vector2.zero;
		rectTrf.anchorMax = Vector2.one;
	}

	public static void ResetAnchoredPositionIfStretched(this GameObject gameObject)
	{
		RectTransform rectTrf = gameObject.GetComponent<RectTransform>();
		if(rectTrf.anchorMin == Vector2.zero && rectTrf.anchorMax == Vector2.one)
		{
			rectTrf.offsetMin = Vector2.zero;
			rectTrf.offsetMax = Vector2.zero;
		}
	}

	//set anchors at the center and anchored at the center
	public static void SetCenterd(GameObject gameObject)
	{
		RectTransform rectTrf = gameObject.GetComponent<RectTransform>();

		// The size is read before the anchors move; once both anchors are at the center, sizeDelta
		// equals the rect size, so the element keeps its width and height.
		float width = rectTrf.rect.width;
		float height = rectTrf.rect.height;
		Vector2 center = new Vector2(0.5f, 0.5f);
		rectTrf.anchorMin = center;
		rectTrf.anchorMax = center;
		rectTrf.pivot = center;

		rectTrf.sizeDelta = new Vector2(width, height);

	}

	public static bool CopyRectTransform(this GameObject source,GameObject destination)
	{
		RectTransform rectTrfSource = source.GetComponent<RectTransform>();
		RectTransform rectTrfDestination = destination.GetComponent<RectTransform>();

		// Only the size is copied, and nothing changes when either object lacks a RectTransform.
		if(rectTrfSource == null || rectTrfDestination == null)
		{
			return false;
		}

		rectTrfDestination.SetWidth(rectTrfSource.rect.width);
		rectTrfDestination.SetHeight(rectTrfSource.rect.height);

		return true;
	}

	public static GameObject FindChildRecursive(GameObject go, string childName)
	{
		// Depth-first search: each child is tested before its own subtree, so the first match in
		// that order wins; the result is null when nothing matches.
		foreach(Transform child in go.transform)
		{
			if(child.name == childName)
				return child.gameObject;


			var next = FindChildRecursive(child.gameObject, childName);
			if(next != null)
				return next;
		}

		return null;
	}

	public static void StretchToParent(this GameObject go) 
	{
		if (go == null) 
		{
			return;
		}

		var rt = go.GetComponent<RectTransform>();
		if (rt == null) 
		{
			return;
		}
	
		rt.anchorMin = new Vector2(0,0);
		rt.anchorMax = new Vector2(1,1);
		rt.offsetMax = rt.offsetMin = new Vector2(0,0);
	}

}
