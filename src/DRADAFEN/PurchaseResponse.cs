/*
 * Holds the order id for a completed purchase; IAPChannel.PurchaseEnd carries it alongside the
 * package and result.
 */
using UnityEngine;
using UnityEngine.Purchasing;

namespace DRADAFEN
{
    public class PurchaseResponse
    {
        /// <summary>
        /// To store.
        /// </summary>
        public string orderId;

        public PurchaseResponse(string orderId)
        {
            this.orderId = orderId;
        }
    }
}
