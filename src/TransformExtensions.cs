/*
 * Transform helpers: zeroing local z, and DOTween tweens that move only x and y or follow a
 * target, each returned paused so the caller must Play it.
 */
using UnityEngine;
using DG.Tweening;

public static class TransformExtensions {
	public static void ResetLocalPositionZ(this Transform t){
		Vector3 v = t.localPosition;
		v.z = 0;
		t.localPosition = v;
	}
	//https://answers.unity.com/questions/1279189/extension-method-to-tween-localposition-x-and-y-onl.html
	public static Tween DoLocalMoveXY(this Transform t, Vector3 destination, float duration, Ease ease = Ease.OutQuad){
		Tween tween = DOTween.To(() => t.localPosition, newValue => t.localPosition = new Vector3(newValue.x, newValue.y, t.localPosition.z), destination, duration).SetEase(ease);
		tween.Pause();
		return tween;
	}
	public static Tween DoMoveXY(this Transform t, Vector3 destination, float duration, Ease ease){
		Tween tween = DOTween.To(() => t.position, newValue => t.position = new Vector3(newValue.x, newValue.y, t.position.z), destination, duration).SetEase(ease);
		tween.Pause();
		return tween;
	}
	public static Tween FollowXY(this Transform t, Transform target, float duration, Ease ease){
		float dummyValue = 0;
		// The tween only eases a 0-to-1 factor; each update lerps from the current position toward
		// the target's current position, reaching it exactly at 1 even if the target moved.
		Tween tween = DOTween.To(() => dummyValue, newValue => {
			t.position = Vector2.Lerp(t.position,target.position,newValue);
		}, 1, duration).SetEase(ease);
		tween.Pause();
		return tween;
	}
}
