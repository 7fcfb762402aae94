/*
 * Shows or hides the blocker objects, either at once or by fading blockerGroup's alpha with
 * DOTween.
 */
using DG.Tweening;
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.BoardV2
{
	public class BlockerAnimator : LanmeLia
	{
		public GameObject emptyGFXBlocker;
		public GameObject imageBlocker;
		public CanvasGroup blockerGroup;

		public void Set(bool active, bool overlayActive)
		{
			if (active)
			{
				emptyGFXBlocker.SetActive(true);

				// If active is true and overlayActive is false, imageBlocker keeps its current
				// state.
				if (overlayActive)
				{
					imageBlocker.SetActive(true);
				}
			}
			else
			{
				emptyGFXBlocker.SetActive(false);
				imageBlocker.SetActive(false);
			}
		}

		public void SetAnimated(bool active, float duration)
		{
			if (active)
			{
				blockerGroup.alpha = 0;
				imageBlocker.SetActive(true);

				var seq = DOTween.Sequence();
				seq.Insert(0, blockerGroup.DOFade(1, duration));
				seq.Play();
			}
			else
			{
				// Unlike Set, this never touches emptyGFXBlocker. Fading out starts from full
				// alpha and deactivates imageBlocker only when the fade ends.
				blockerGroup.alpha = 1;
				imageBlocker.SetActive(true);

				var seq = DOTween.Sequence();
				seq.Insert(0, blockerGroup.DOFade(0, duration));
				seq.OnComplete(() =>
				{
					imageBlocker.SetActive(false);
				});
				seq.Play();
			}
		}
	}
}
