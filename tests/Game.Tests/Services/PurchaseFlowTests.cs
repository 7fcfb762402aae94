using System;
using System.IO;
using System.Linq;
using DRADAFEN;
using GameServer;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using UnityEngine.Purchasing;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Services
{
    /// <summary>
    /// A shop package bought through the game's own flow (PurchaseStart → PurchaseManager →
    /// IAPLayer → UnityIAPInitializer → the billing stand-in), as IAPMHModule joins it at boot.
    /// </summary>
    public class PurchaseFlowTests
    {
        public PurchaseFlowTests()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "purchase-tests-" + Guid.NewGuid().ToString("N")));
            ServerHost.Start();
            bool loaded = false, packages = false;
            Player.SceneSetup.Boot("cha1");
            EventBus.Instance.AddListener<MHModuleChannel.ModulesLoadFinished>(this, e => loaded = true);
            EventBus.Instance.AddListener<IAPChannel.InitReady>(this, e => packages = true);
            Assert.True(Engine.RunUntil(() => loaded && packages));
        }

        static int Magic()
        {
            int quantity = -1;
            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>((q, t) => quantity = q));
            return quantity;
        }

        IAPChannel.PurchaseEnd Buy(CurrencyPackage package)
        {
            IAPChannel.PurchaseEnd end = null;
            EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, e => end = e);
            EventBus.Instance.Publish(new IAPChannel.PurchaseStart(package));
            Assert.True(Engine.RunUntil(() => end != null));
            EventBus.Instance.RemoveListener<IAPChannel.PurchaseEnd>(this, null);
            Engine.Run(0.5f);
            return end;
        }

        [Fact]
        public void AStorePurchaseIsUnpaidUnlessTheTestApprovesItAndThenGrantsItsGoodsOnce()
        {
            var package = CurrencyAssets.Instance.GetAllPackages()
                .First(p => p.GetType() == typeof(MagicPackage) && p.IsStorePackage() && !p.IsFree());
            int quantity = int.Parse(package.GetSku().Split('_')[0]);
            int before = Magic();

            var unpaid = Buy(package);
            Assert.Contains(unpaid.result, new[] { PurchaseResult.failed, PurchaseResult.canceled });
            Assert.Equal(before, Magic());

            StandInStore.ApproveOnePurchaseForTest(package.GetSku());
            var paid = Buy(package);
            Assert.Equal(PurchaseResult.success, paid.result);
            Assert.False(string.IsNullOrEmpty(paid.response.orderId));
            Assert.Equal(before + quantity, Magic());

            var again = Buy(package);
            Assert.NotEqual(PurchaseResult.success, again.result);
            Assert.Equal(before + quantity, Magic());
        }
    }
}
