/*
 * Moves this object under a shop modal's parent when a shop of one of the listed types opens, and
 * puts it back when that shop closes. Four global-bus listeners route the modal and the
 * during-round convert open and close events to ShopOpened and ShopClosed. ShopOpened saves
 * parent, local scale, world rotation and local position in fields that ShopClosed restores, so a
 * close needs a prior open to restore anything meaningful. When disableRaycastTargets is set,
 * child Graphics that were raycast targets are switched off, recorded and switched back on at
 * close. The UnityEvents fire after each move.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Events;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AlraVex
{
    public class MoveMyselfInShop : Jalbelio.Base.LanmeLia 
    {
        public DRADAFEN.ShopType.Type[] shopTypes;
        public bool moveBackToOriginalLocalPosition;
        public bool disableRaycastTargets;
        protected Transform originalParent;
        protected Vector3 originalScale;
        protected Quaternion originalRotation;
        protected Vector3 originalLocalPosition;
        /// <summary>
        /// Holds only Graphics whose raycastTarget was true when the shop opened, so closing
        /// doesn't turn on ones that were off before.
        /// </summary>
        protected List<Graphic> raycastTargets;

        public UnityEvent OnMoveToShop = new UnityEvent();
        public UnityEvent OnMoveBack = new UnityEvent();

        void Start()
        {
            base.Start();

            Jalbelio.Events.EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, delegate(ShopChannel.ShopModalOpened ev){
                ShopOpened(ev.shopModel.GetShopType(), ev.modalParent);
            });

            Jalbelio.Events.EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, delegate(ShopChannel.ShopModalFinished ev){
                ShopClosed(ev.shopModel.GetShopType());
            });

			Jalbelio.Events.EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundOpened>(this, delegate(ShopChannel.ConvertDuringRoundOpened ev){
                ShopOpened(ev.shopModel.GetShopType(), ev.modalParent);
			});

			Jalbelio.Events.EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundFinished>(this, delegate(ShopChannel.ConvertDuringRoundFinished ev){
                ShopClosed(ev.shopModel.GetShopType());
			});
        }

        protected void ShopClosed(DRADAFEN.ShopType shopType)
        {
            if(IsAValidShopType(shopType))
            {
                Log("MoveMyselfInShop ", gameObject.name + " move back");

                // SetParent keeps the world position, so the local position is put back only when
                // moveBackToOriginalLocalPosition is set.
                transform.SetParent(originalParent);
                // Scale is restored as a local value because reparenting under the modal
                // recomputed localScale to keep the world size.
                transform.localScale = originalScale;
                transform.rotation = originalRotation;

                if(moveBackToOriginalLocalPosition)
                {
                    transform.localPosition = originalLocalPosition;
                }

                if(disableRaycastTargets && raycastTargets != null && raycastTargets.Count > 0)
                {
                    foreach(Graphic raycastTarget in raycastTargets)
                    {
                        raycastTarget.raycastTarget = true;
                    }
                }

                OnMoveBack.Invoke();
            }
        }

        protected void ShopOpened(DRADAFEN.ShopType shopType, Transform modalParent)
        {
            if(IsAValidShopType(shopType))
            {
                if(gameObject == null)
                {
                    // These checks only log, and the method carries on.
                    Debug.LogError("MoveMyselfInShop me GO is null");
                }
                if(modalParent.gameObject == null)
                {
                    Debug.LogError("MoveMyselfInShop e.modalParent GO is null");
                }

                Log("MoveMyselfInShop ", gameObject.name + " move to " + modalParent.gameObject.name);

                originalParent = transform.parent;
                originalScale = transform.localScale;
                originalRotation = transform.rotation;
                originalLocalPosition = transform.localPosition;

                // Default SetParent keeps world position, rotation and scale, changing only the
                // local values.
                transform.SetParent(modalParent);

                if(disableRaycastTargets)
                {
                    var myRaycastTargets = GetComponentsInChildren<Graphic>();
                    foreach(Graphic raycastTarget in myRaycastTargets)
                    {
                        if(raycastTarget.raycastTarget)
                        {
                            if(raycastTargets == null)
                            {
                                raycastTargets = new List<Graphic>();
                            }

                            raycastTargets.Add(raycastTarget);

                            raycastTarget.raycastTarget = false;
                        }
                    }
                }

                OnMoveToShop.Invoke();
            }
        }

        /// <summary>
        /// Linear match on the enum; an empty shopTypes array means the object never moves.
        /// </summary>
        protected bool IsAValidShopType(DRADAFEN.ShopType shopType)
        {
            foreach(DRADAFEN.ShopType.Type type in shopTypes)
            {
                if(type == shopType.type)
                {
                    return true;
                }
            }

            return false;
        }

        void OnDestroy()
        {
            // Clears listeners from the inherited eventBus, and is skipped when that field is
            // null.
            if(eventBus != null)
            {
                eventBus.RemoveAllListeners(this);
            }
        }
    }
}
