/*
 * Shows a tower currency package with either a sale layout or a default layout, plays an attached
 * animation prefab, and announces magic currency received after a matching purchase. SetUI fills
 * the quantity texts and picks the layout. SetProductAnimationPrefab places the animation prefab
 * in the package animation slot and starts its animators after a short delay. ReleaseObject stops
 * those animators and detaches the prefab before the base release. Purchase results are filtered
 * by SKU, so only the view for the bought package reacts.
 */
using DG.Tweening;
using DRADAFEN;
using Jalbelio.Currencies;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
    public class TowerCurrencyPackageVM : CurrencyPackageVM
    {
        public GameObject animationSlot;
        public GameObject saleContainer;
        public GameObject defaultContainer;

        public Text quantitySale;
        public Text quantityBeforeSale;

        private const string animationName = "START";

        public void SetUI(int prefabIndex)
        {
            this.quantitySale.text = package.GetFirstProduct().GetQuantity().ToString();
            // The pre-sale figure is half the sale quantity using integer division, so a quantity
            // of 25 shows 12.
            this.quantityBeforeSale.text = (this.package.GetFirstProduct().GetQuantity() / 2).ToString();

            // The sale layout appears only for a SpecialSale-tagged package at a non-zero prefab
            // index; index 0 always uses the default layout.
            if (!this.package.HasTag(CurrencyPackage.TagType.SpecialSale) || prefabIndex == 0)
            {
                saleContainer.SetActive(false);
                defaultContainer.SetActive(true);
            }
            else
            {
                saleContainer.SetActive(true);
                defaultContainer.SetActive(false);
            }

        }

        public void SetProductAnimationPrefab(string prefabName)
        {
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("ShopModals", prefabName, "package_animation_slot", (go) =>
            {
                go.name = "ShopProductPrefab " + package.GetSku() + "_animated";
                go.SetActive(true);
                var mySequence = DOTween.Sequence();
                // Waits 0.3 seconds after the prefab is attached before starting the START
                // animations of its child animators.
                mySequence.AppendInterval(0.3f);
                mySequence.AppendCallback(
                    () =>
                    {
                        AnimationHelper.StartAllAnimatorAnimationsInChildren(go, animationName);
                    }
                );
                mySequence.Play();
            }, this.gameObject));
        }

        public override void ReleaseObject()
        {
            AnimationHelper.StopAllAnimatorAnimationsInChildren(this.gameObject, animationName);
            EventBus.Instance.Publish(new SlotChannel.DetachPrefab("package_animation_slot", this.gameObject));
            base.ReleaseObject();
        }

        protected override void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
        {
            base.AtPurchaseEnd(e);
            // Both SKUs must be non-empty and equal, so a package with an empty SKU never matches.
            if (e != null && e.package != null && this.package != null && !string.IsNullOrEmpty(e.package.GetSku()) && !string.IsNullOrEmpty(this.package.GetSku()) &&
                e.package.GetSku() == this.package.GetSku())
            {
                if (e.result == PurchaseResult.success || e.result == PurchaseResult.notValid)
                {
                    EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Magic>(this.animationSlot.transform.position));

                }
            }
        }
    }
}
