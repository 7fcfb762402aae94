/*
 * Bundles a product sku with two IAPLayer callbacks, one for a finished purchase and one for a
 * finished and validated purchase, so both travel together as one request.
 */
using UnityEngine;
using UnityEngine.Purchasing;

namespace DRADAFEN
{
    public class PurchaseRequest
    {
        public string sku;
        public IAPLayer.PurchaseFinishedAndValidatedCallback finishedAndValidated;
        public IAPLayer.PurchaseFinishedCallback finished;

        public PurchaseRequest(string sku, IAPLayer.PurchaseFinishedAndValidatedCallback finishedAndValidated, IAPLayer.PurchaseFinishedCallback finished)
        {
            this.sku = sku;
            this.finished = finished;
            this.finishedAndValidated = finishedAndValidated;
        }
    }
}
