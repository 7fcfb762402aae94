/*
 * Runs tweens one after another by wrapping each in a paused DOTween Sequence kept in a list whose
 * index 0 is the current one. A finished sequence removes itself and, one frame later through
 * AnimationQueueManager, starts the new head. Appending also schedules a start one frame later if
 * the head is idle. InsertAnimation instead merges a tween into the last queued sequence at time
 * 0, so both play together.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

namespace Jalbelio.BoardV2
{
	public class AnimationQueue
	{
		private List<Sequence> animationsQueue;

		public AnimationQueue()
		{
			this.animationsQueue = new List<Sequence>();
		}

		public void AppendAnimation(Tween animation)
		{
			if (null == animation)
				return;

			var queueSequence = DOTween.Sequence();
			animation.Pause();
			queueSequence.Append(animation);
			queueSequence.OnComplete(() =>
			{
				// Removing the finished sequence makes the next one index 0.
				animationsQueue.Remove(queueSequence);
				if (animationsQueue.Count > 0)
				{
					AnimationQueueManager.Instance.WaitOneFrame(() =>
					{
						if (animationsQueue.Count > 0)
						{
							animationsQueue[0].Play();
						}
					});
				}
			});
			queueSequence.SetId("queued_" + (animation.id == null ? "null" : animation.id.ToString()));
			queueSequence.Pause();

			animationsQueue.Add(queueSequence);

			AnimationQueueManager.Instance.WaitOneFrame(() =>
			{
				// Skips an already playing head, so appending to a busy queue does not interrupt
				// it.
				if (animationsQueue.Count > 0 && !animationsQueue[0].IsPlaying())
				{
					animationsQueue[0].Play();
				}
			});
		}

		public void InsertAnimation(Tween animation)
		{
			if (null == animation)
				return;

			if (animationsQueue.Count == 0)
			{
				AppendAnimation(animation);
				return;
			}

			if (animationsQueue[animationsQueue.Count - 1].IsPlaying())
			{
				Logger.Error("Can't insert animation in already running sequence! Default to append");
				AppendAnimation(animation);
				return;
			}

			animation.Pause();
			// Inserted at time 0, the tween plays alongside that sequence's existing tweens rather
			// than after them.
			animationsQueue[animationsQueue.Count - 1].Insert(0, animation);
		}

		public void Clear()
		{
			// Iterates a copy because Kill(true) completes each sequence, and its OnComplete
			// removes it from animationsQueue during the loop.
			var tweenArr = new List<Sequence>(animationsQueue);
			foreach (var sequence in tweenArr)
			{
				sequence.Kill(true);
			}
			
			animationsQueue.Clear();
		}
	}
}
