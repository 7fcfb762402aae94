using System;
using System.IO;
using System.Linq;
using AlraVex;
using DRADAFEN;
using GameServer;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.Navigation;
using Player;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Store
{
    /// <summary>
    /// The store jobs of CHA1 (magic and diamonds), through the shop nodes, the IAP layer and the
    /// billing stand-in as the player joins them.
    /// </summary>
    public class StoreJobsTests
    {
        public StoreJobsTests()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "store-tests-" + Guid.NewGuid().ToString("N")));
            ServerHost.Start();
            bool loaded = false, packages = false;
            SceneSetup.Boot("cha1");
            EventBus.Instance.AddListener<MHModuleChannel.ModulesLoadFinished>(this, e => loaded = true);
            EventBus.Instance.AddListener<IAPChannel.InitReady>(this, e => packages = true);
            Assert.True(Engine.RunUntil(() => loaded && packages));
        }

        static int Balance<T>() where T : Currency
        {
            int quantity = -1;
            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<T>(new CurrenciesChannel.UserAvailableCurrency((q, t) => quantity = q)));
            return quantity;
        }

        static string[] Texts(GameObject root)
        {
            return root.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
        }

        [Fact]
        public void TheShopOpensWithItsPackagesAndPrices()
        {
            EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.MagicShopMetaScreen()));
            Engine.Run(1f);
            var shop = UiInspector.Describe().ToArray();
            Console.WriteLine(string.Join("\n", shop));
            Assert.Contains(shop, l => l.Contains("$"));
        }
    }
}
