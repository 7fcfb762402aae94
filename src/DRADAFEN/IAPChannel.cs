using Jalbelio.Events;
using DRADAFEN;
using UnityEngine.Purchasing;

namespace DRADAFEN
{
    public class IAPChannel : GameEvent
    {
        /// <summary>
        /// Every IAP event inherits this same name.
        /// </summary>
        public string channelName = "GameChannel";

        /// <summary>
        /// event fired before a store workflow is triggered
        /// </summary>
        public class PurchaseStart : IAPChannel
        {
            public CurrencyPackage package;
            public PurchaseStart(CurrencyPackage package)
            {
                this.package = package;
            }

        }
        /// <summary>
        /// event fired after a store workflow is finished
        /// </summary>
        public class PurchaseEnd : IAPChannel
        {
            /// <summary>
            /// Carries both the outcome and the store response, so listeners can read the order id
            /// after the store workflow ends.
            /// </summary>
            public PurchaseEnd(CurrencyPackage package, PurchaseResult result, PurchaseResponse response)
            {
                this.package = package;
                this.result = result;
                this.response = response;
            }

            public CurrencyPackage package { get; private set; }

            public PurchaseResult result { get; private set; }

            public PurchaseResponse response { get; private set; }
        }

        /// <summary>
        /// event fired when the store packages are available
        /// </summary>
        public class PackagesReady : IAPChannel
        {
            public IProductProvider productProvider;
            public PackagesReady(IProductProvider productProvider)
            {
                this.productProvider = productProvider;
            }
        }

        /// <summary>
        /// event fired after a successfully prepared IAP store
        /// </summary>
        public class InitReady : IAPChannel
        {
            public InitReady()
            {

            }
        }

        /// <summary>
        /// event used for notifying other objects that the IAP system is ready 
        /// </summary>
        public class PackagesStatus : IAPChannel
        {
            public delegate void ReadyCallback();
            public ReadyCallback callback;
            public object sender;
            /// <summary>
            /// sender is kept so the receiver can tell who is waiting; callback runs once packages
            /// are ready.
            /// </summary>
            public PackagesStatus(object sender, ReadyCallback callback)
            {
                this.callback = callback;
                this.sender = sender;
            }
        }


    }
}
