/*
 * Base component for card animation players. Subclasses override Play, Stop, AnimationCount and
 * Release, keep their tweens in animationTweens so SetTweensTimeScale can change their speed, and
 * call Finished when done.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using AlraVex;
using UnityEngine;
using DG.Tweening;

namespace Jalbelio.CardAnimations
{
	public class CardAnimationPlayer : LanmeLia
	{

		public delegate void AnimationFinishedEvent();

		public event AnimationFinishedEvent OnAnimationFinished;

        public List<Tween> animationTweens;

        public int forcedAnimationId = -1;

        public virtual int AnimationCount()
        {
            return 0;
        }

        public virtual void Play()
        {
        }

        public virtual void Play(int index)
        {
            
        }

        public virtual void Stop()
        {

        }

        public void SetTweensTimeScale(float timeScale)
        {
            // Does nothing while animationTweens is null.
            if (animationTweens != null)
            {
                foreach (Tween tween in animationTweens)
                {
                    tween.timeScale = timeScale; 
                }
            }


        }

        protected virtual void Release()
        {
        }

        protected void Finished()
        {
            // Release runs before listeners are told. Afterwards every subscriber is dropped, so
            // callers must subscribe again before each play.
            Release();
            if (OnAnimationFinished != null)
            {
                OnAnimationFinished();
            }

            OnAnimationFinished = null;
        }

	}
}
