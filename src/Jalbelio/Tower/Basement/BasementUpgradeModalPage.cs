/*
 * Base class for the modal's pages. Subclasses implement Init and the fades, and call
 * FadeOutAnimationFinished to raise OnFadeOutFinished, which the modal uses to move to the next
 * step.
 */
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.Tower.Basement
{
	public abstract class BasementUpgradeModalPage : LanmeLia {

		public delegate void FadeOutFinished();
		public event FadeOutFinished OnFadeOutFinished;

		public abstract void Init(BasementUpgradeModal parentModal);
		public abstract void FadeIn();
		public abstract void FadeOut();

		public virtual void FadeInAnimationFinished() { }

		public virtual void FadeOutAnimationFinished() {
			// If no handler is subscribed, finishing a fade-out does nothing.
			if (OnFadeOutFinished != null) {
				OnFadeOutFinished();
			}
		}
	}
}
