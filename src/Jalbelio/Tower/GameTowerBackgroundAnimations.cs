using System;
using DG.Tweening;
using UnityEngine;

namespace Jalbelio.Tower
{
	/// <summary>
	/// The curtain behind the tower round: the default pose over the board, down at the end of a
	/// lost round, up to show the tower after a win, and down with the tower while the elevator
	/// climbs. Each animation plays its Animator trigger and calls back once it has run.
	/// </summary>
	public class GameTowerBackgroundAnimations : Jalbelio.Base.LanmeLia
	{
		public Animator animator;
		public float animationDuration = 0.5f;

		public void SetDownSize()
		{
			SetTrigger("DownSize");
		}

		public void StartDefaultAnimation(Action finished)
		{
			Play("Default", finished);
		}

		public void StartDownAnimation(Action finished)
		{
			Play("Down", finished);
		}

		public void StartUpAnimation(Action finished)
		{
			Play("Up", finished);
		}

		public void StartTowerDownAnimation()
		{
			Play("TowerDown", null);
		}

		private void Play(string trigger, Action finished)
		{
			SetTrigger(trigger);
			Sequence seq = DOTween.Sequence();
			seq.AppendInterval(animationDuration);
			seq.AppendCallback(() =>
			{
				if (finished != null)
				{
					finished();
				}
			});
			seq.Play();
		}

		private void SetTrigger(string trigger)
		{
			if (animator != null)
			{
				animator.SetTrigger(trigger);
			}
		}
	}
}
