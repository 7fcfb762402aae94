/*
 * Sizing, bounds and tweening helpers for RectTransforms. The tween helper builds a DOTween tween
 * on anchoredPosition and returns it paused, so the caller must call Play.
 */
using UnityEngine;
using DG.Tweening;

public static class RectTransformExtension {

	public static float GetWidthFromLocalCorners(this RectTransform self){
		Vector3[] cornersVectors = new Vector3[4];
		self.GetLocalCorners(cornersVectors);
		if (cornersVectors != null && cornersVectors.Length == 4){
			return cornersVectors[1].x - cornersVectors[2].x;
		}else{
			return 0;
		}
	}

	/// <summary>
	/// Splits the size change by pivot: with pivot (0.5, 0.5), a width of 100 growing to 120 moves
	/// offsetMin.x by -10 and offsetMax.x by +10, so the rect grows around its pivot.
	/// </summary>
	public static void SetSize(this RectTransform trans, Vector2 newSize) {
		Vector2 oldSize = trans.rect.size;
		Vector2 deltaSize = newSize - oldSize;
		trans.offsetMin = trans.offsetMin - new Vector2(deltaSize.x * trans.pivot.x, deltaSize.y * trans.pivot.y);
		trans.offsetMax = trans.offsetMax + new Vector2(deltaSize.x * (1f - trans.pivot.x), deltaSize.y * (1f - trans.pivot.y));
	}

	public static void SetWidth(this RectTransform trans, float newSize) {
		// Keeps the current height and resizes only the width through SetSize, so the pivot rule
		// applies.
		SetSize(trans, new Vector2(newSize, trans.rect.size.y));
	}

	public static void SetHeight(this RectTransform trans, float newSize) {
		SetSize(trans, new Vector2(trans.rect.size.x, newSize));
	}

	public static Rect GetWorldRect(this RectTransform rt, Vector2 scale) {
		// Convert the rectangle to world corners and grab the first corner
		Vector3[] corners = new Vector3[4];
		rt.GetWorldCorners(corners);
		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 0 is the
		// bottom-left corner used as the rect's position.
		Vector3 topLeft = corners[0];
        
		// Rescale the size appropriately based on the current Canvas scale
		Vector2 scaledSize = new Vector2(scale.x * rt.rect.size.x, scale.y * rt.rect.size.y);
        
		return new Rect(topLeft, scaledSize);
	}

	//https://answers.unity.com/questions/883638/recttransformanchoredposition-animation.html
	public static Tween DoLocalMoveAnchoredPosition(this RectTransform t, Vector3 destination, float duration, Ease ease = Ease.OutQuad)
	{
		Tween tween = DOTween.To(() => t.anchoredPosition, newValue =>
			t.anchoredPosition = new Vector3(newValue.x, newValue.y, t.localPosition.z), destination, duration).SetEase(ease);
		tween.Pause();
		return tween;
	}
}
