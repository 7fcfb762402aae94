/*
 * Flies a pooled particle from this object's position to a requested target when
 * StartMagicButtonUseMagicAnimation arrives. The particle spins while it moves, and the event's
 * callback runs once it lands. Start finds the container, registers the listeners and warms the
 * pool. The static flag limits the warm-up to the first instance. activeParticles holds the
 * particles in flight so BeforeStopGame can stop and release them.
 */
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.BoardV2;
using UnityEngine;

namespace AlraVex
{
    public class MagicButtonAnimator : LanmeLia
    {
        /// <summary>
        /// Static, so later animator instances skip warming the pool again.
        /// </summary>
        private static bool poolCreated = false;

        /// <summary>
        /// Both reported to GetMagicButtonUseAnimationDuration requesters and used as the flight
        /// time, so callers can wait exactly as long as the move takes.
        /// </summary>
        public const float animationDuration = 1.0f;
        private const float rotationDuration = 0.5f;
        private Transform particleContainer;
        public GameObject particlePrefab;
        private List<GameObject> activeParticles = new List<GameObject>();

        private void Start()
        {
            particleContainer = GetCanvasModal();
            if (particleContainer == null)
            {
                Debug.LogError("CanvasModal not found in MHNavManager");
            }
            AddListeners();
            InitPool();
        }

        private void AddListeners()
        {
            EventBus.Instance.AddListener<BoardV2Channel.GetMagicButtonUseAnimationDuration>(this, new EventBus.EventDelegate<BoardV2Channel.GetMagicButtonUseAnimationDuration>((e) =>
            {
                if (e.callback != null)
                {
                    e.callback(animationDuration);
                }
            }));
            EventBus.Instance.AddListener<BoardV2Channel.StartMagicButtonUseMagicAnimation>(this, AtStartMagicButtonUseMagicAnimation);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtStopGame);
        }

        private void InitPool()
        {
            if (poolCreated)
            {
                return;
            }

            PoolManager.WarmPool(particlePrefab, 5);
            poolCreated = true;
        }
        
        private void AtStartMagicButtonUseMagicAnimation(BoardV2Channel.StartMagicButtonUseMagicAnimation e)
        {
            GameObject particle = PoolManager.SpawnObject(particlePrefab);
            particle.SetActive(true);
            particle.transform.SetParent(particleContainer);
            GameObjectHelper.ResetLocalPositionScaleRotation(particle);            
            // Set after the local reset so the particle starts at this object's world position
            // whatever the container's transform is.
            particle.transform.position = transform.position;
            activeParticles.Add(particle);
            
            // The spin lasts half as long as the flight, so it ends before the particle arrives.
            particle.transform.DOLocalRotate(new Vector3(0, 0, 360), rotationDuration, RotateMode.Fast).SetEase(Ease.Linear);
            particle.transform.DOMove(e.toPosition, animationDuration, true).OnComplete(
                ()=>
                {
                    // Removing before release keeps activeParticles to particles still flying, so
                    // AtStopGame cannot release this one a second time.
                    activeParticles.Remove(particle);
                    PoolManager.ReleaseObject(particle);
                    if (e.callback != null)
                    {
                        e.callback();
                    }
                });
        }

        void AtStopGame(GameChannel.BeforeStopGame e)
        {
            foreach (GameObject activeParticle in activeParticles)
            {
                // DOKill without completing means OnComplete never runs for these particles, so
                // their event callbacks are not invoked.
                activeParticle.transform.DOKill();
                
                // GameObject should not be destroyed, because it is part of a pool
                PoolManager.ReleaseObject(activeParticle);
            }
            activeParticles.Clear();
        }

        private void OnDestroy()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
