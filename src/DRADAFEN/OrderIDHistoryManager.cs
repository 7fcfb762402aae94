/*
 * Tracks purchased order ids and defines the currency shop packages, their factories and their
 * sort order. OrderIDHistoryManager is a singleton that listens for IAPChannel.PurchaseEnd on the
 * EventBus, appends each new order id to a list and saves it through a FileStorage.
 * GetLastOrderIds reads the newest entries back. Each package class sets its currency type in its
 * constructor, and in ParseSku splits a non-empty '_'-separated sku to fill priceSku and a new
 * products list. The factories map a currency type to a concrete package class, PackageComparer
 * puts piggy-bank packages first, and the daily free packages take their cooldown from a sticky
 * provider event.
 */
using Jalbelio.Base;
using Jalbelio.Events;

using System;
using System.Collections.Generic;
using System.Linq;

namespace DRADAFEN
{
    public class OrderIDHistoryManager : BelriLin
    {
        /// <summary>
        /// Wraps the list in a [Serializable] class so FileStorage&lt;OrderIDList&gt; can store and
        /// load it as a single object. Ids stay in insertion order, oldest first.
        /// </summary>
        [Serializable]
        private class OrderIDList
        {
            public List<string> list;
            public OrderIDList()
            {
                list = new List<string>();
            }
        }

        private class OrderIDHistoryStorage : Jalbelio.Framework.IO.FileStorage<OrderIDList>
        {
            /// <summary>
            /// GetKey returns this constant, so every load and save uses the same key.
            /// </summary>
            private const string storagePPKey = "orderIDHistoryPPKey";
            
            protected override string GetKey()
            {
                return storagePPKey;
            }
        }

        #region Singleton
        /// <summary>
        /// Set only as the constructor's last step, after the listeners are added. Until an
        /// instance is constructed it is null, so Instance can return null.
        /// </summary>
        private static OrderIDHistoryManager instance;
        public static OrderIDHistoryManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Unregisters the instance's EventBus listeners before clearing the field. A discarded
        /// instance then stops recording purchases, and the constructor's duplicate check allows a
        /// new instance. Does nothing when no instance exists.
        /// </summary>
        public static void ResetInstance()
        {
            if (instance != null)
            {
                instance.RemoveListeners();
                instance = null;
            }
        }
        #endregion
        
        private OrderIDList orderIDHistory;
        private OrderIDHistoryStorage storage;

        /// <summary>
        /// Throws if an instance already exists. Otherwise it loads the saved history, falls back
        /// to an empty list when LoadFile returns null, and only then subscribes and publishes
        /// itself as the instance.
        /// </summary>
        public OrderIDHistoryManager()
        {
            if(instance != null)
            {
                throw new UnityEngine.UnityException("OrderIDHistoryManager already created!");
            }

            storage = new OrderIDHistoryStorage();
            orderIDHistory = storage.LoadFile();
            if (orderIDHistory == null)
            {
                orderIDHistory = new OrderIDList();
            }

            AddListeners();

            instance = this; 
        }
        
        private void AddListeners()
        {
            EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
        }

        private void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        
        /// <summary>
        /// Records one order id per purchase and returns early for a missing response or an empty
        /// id. The id is appended only if the list lacks it, and the whole list is written to
        /// storage after each append. A repeated id is logged as an error and nothing is saved.
        /// </summary>
        private void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
        {
            if (!IsPurchaseValid(e))
            {
                return;
            }

            if (string.IsNullOrEmpty(e.response.orderId))
            {
                Logger.Error("Purchase order id is null or empty!");
                return;
            }
            
            if (!orderIDHistory.list.Contains(e.response.orderId))
            {
                Log($"Adding order id {e.response.orderId} to history!");
                orderIDHistory.list.Add(e.response.orderId);
                storage.SaveFile(orderIDHistory);
            }
            else
            {
                Logger.Error("Order id history already contains order id!");
            }
        }

        private bool IsPurchaseValid(IAPChannel.PurchaseEnd e)
        {
            return e.response != null && !String.IsNullOrEmpty(e.response.orderId);
        }

        /// <summary>
        /// Returns up to length of the most recent ids, oldest first. With list [a,b,c,d,e] and
        /// length 3, Min(5,3)=3 and GetRange(2,3) gives [c,d,e]. Length 10 gives the whole list,
        /// and an empty history gives an empty array. A negative length makes GetRange throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string[] GetLastOrderIds(int length)
        {
            int collectionLength = Math.Min(orderIDHistory.list.Count, length);
            return orderIDHistory.list.GetRange(orderIDHistory.list.Count - collectionLength, collectionLength)
                    .ToArray();
        }
    }
    
    /// <summary>
    /// Free daily diamond package for the default and zero diamond shops. Its amount and claim
    /// state come from a FreeDiamondsCooldown that a sticky provider event for DiamondsManager
    /// supplies.
    /// </summary>
    public class DailyFreeDiamondPackage : DiamondPackage, IFreePackage
    {
        protected Jalbelio.Currencies.Rewards.FreeDiamondsCooldown daily;
        protected DiamondProduct product;

        public DailyFreeDiamondPackage(List<PayingStatus> payingStatus)
                : base(
                        "daily_free",
                        payingStatus,
                        OfferType.none,
                        new List<ShopType>() {ShopType.defaultDiamondsShop, ShopType.zeroDiamondsShop},
                        isFree: true
                )
        {
            // Only the first paying status goes into the sku, so list [X, Y] gives "daily_free_X".
            // An empty list throws ArgumentOutOfRangeException.
            sku = "daily_free_" + payingStatus[0];
            isStorePackage = false;
            
            Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.Diamonds.DiamondsManager>>(this, AtDailyFreeProvider);

            // daily is set only by AtDailyFreeProvider. The provider event must therefore have
            // been delivered during AddListener for this check to pass; otherwise construction
            // throws.
            if (daily == null)
            {
                throw new UnityEngine.UnityException("DailyFreeMagicPackage doesnt have FreeMagicCooldown");
            }

            // The quantity is read once here and stays fixed. Later provider events replace daily
            // but not product.
            int quantity = daily.GetQuantity();
            product = new DiamondProduct(quantity, "free");
            products = new List<IAPProduct>();
            products.Add(product);
        }

        /// <summary>
        /// Offered only while a cooldown is present and reports that it can be claimed.
        /// </summary>
        public override bool IsValid()
        {
            return daily != null && daily.CanBeClaimed();
        }


        /// <summary>
        /// Runs the base consumption first and then reports the claim to the cooldown. With no
        /// cooldown it logs an error and skips the claim, but the base consumption has already run.
        /// </summary>
        public override void Consume(PurchaseResult purchaseResult)
        {
            base.Consume(purchaseResult);
            if (daily == null)
            {
                UnityEngine.Debug.LogError("DailyFreeDiamondPackage cannot be used because missing FreeDiamondsCooldown");
                return;
            }

            daily.AtClaim(this);
        }
        
        /// <summary>
        /// Runs on each provider event and replaces daily with the manager's current cooldown.
        /// </summary>
        private void AtDailyFreeProvider(Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.Diamonds.DiamondsManager> ev)
        {
            daily = ev.instance.GetDailyCooldown();
        }
        
        public IFreePackageType GetFreeType()
        {
            return IFreePackageType.DailyFree;
        }
        
        /// <summary>
        /// Does nothing for this package.
        /// </summary>
        public void ProductWasViewedInShop(ShopType type)
        {
            
        }
    }
    
    /// <summary>
    /// Magic counterpart of DailyFreeDiamondPackage for the default and zero shops. Its constructor
    /// does not require the cooldown. product and products are built in AtDailyFreeProvider, so
    /// they stay unset until that event arrives.
    /// </summary>
    public class DailyFreeMagicPackage : MagicPackage, IFreePackage
    {
        protected Jalbelio.Currencies.Rewards.FreeMagicCooldown daily;
        protected MagicProduct product;

        public DailyFreeMagicPackage(List<PayingStatus> payingStatus)
                : base(
                        "daily_free",
                        payingStatus,
                        OfferType.none,
                        new List<ShopType>() {ShopType.defaultShop, ShopType.zeroShop},
                        isFree: true
                )
        {
            sku = "daily_free_" + payingStatus[0];
            isStorePackage = false;
            
            Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.MagicManager>>(this, AtDailyFreeProvider);
        }

        public override bool IsValid()
        {
            return daily != null && daily.CanBeClaimed();
        }


        /// <summary>
        /// Logs the quantity from product, which only AtDailyFreeProvider builds, so that event
        /// must have arrived first. After that it consumes and claims as the diamond version does.
        /// </summary>
        public override void Consume(PurchaseResult purchaseResult)
        {
            Logger.Info("Got free " + product.GetQuantity() + " magic");
            base.Consume(purchaseResult);
            if (daily == null)
            {
                UnityEngine.Debug.LogError("DailyFreeMagicPackage cannot be used because missing FreeMagicCooldown");
                return;
            }

            daily.AtClaim(this);
        }

        /// <summary>
        /// Each provider event rebuilds product and products from the cooldown's current quantity
        /// and replaces any earlier list.
        /// </summary>
        private void AtDailyFreeProvider(Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.MagicManager> ev)
        {
            daily = ev.instance.GetDailyCooldown();

            int quantity = daily.GetQuantity();
            product = new MagicProduct(quantity, "free");
            products = new List<IAPProduct>();
            products.Add(product);
        }
        
        public IFreePackageType GetFreeType()
        {
            return IFreePackageType.DailyFree;
        }
        
        public void ProductWasViewedInShop(ShopType type)
        {
            
        }
    }

    /// <summary>
    /// Diamond-currency package. Both constructors forward to CurrencyPackage and only set
    /// currencyType.
    /// </summary>
    public class DiamondPackage : CurrencyPackage
    {
        #region SKU

        /// <summary>
        /// Zero-based position of the price among the '_'-separated sku parts.
        /// </summary>
        public const int SKU_INDEX_PRICE = 2;
        public const char SKU_SEPARATOR = '_';
        
        #endregion

        public DiamondPackage(string sku,
            List<PayingStatus> target,
            OfferType type, 
            List<ShopType> list,
            bool isFree = false,
            IEnumerable<TagType> tags = null)
                : base(sku,
                target,
                type,
                list,
                isFree,
                tags)
        {
            currencyType = Jalbelio.Currencies.CurrencyName.Diamonds;
        }
        
        public DiamondPackage(string sku, Dictionary<ShopType, List<PayingStatus>> target,
            OfferType type,
            bool isFree = false,
            IEnumerable<TagType> tags = null)
                : base(sku, target, type, isFree, tags)
        {
            currencyType = Jalbelio.Currencies.CurrencyName.Diamonds;
        }

        /// <summary>
        /// The price is the third '_'-separated part, e.g. "a_b_4.99" gives 4.99. float.Parse
        /// throws on a non-numeric part and uses the invariant culture's decimal format. When
        /// TryParse fails, the product list stays empty.
        /// </summary>
        public override void ParseSku()
        {
            // A null or empty sku leaves priceSku and products as they were.
            if (string.IsNullOrEmpty(sku))
                return;

            string[] skuArray = sku.Split(new char[] {SKU_SEPARATOR});

            int index = 0;
            foreach (string part in skuArray)
            {
                switch (index)
                {
                    case SKU_INDEX_PRICE:
                        priceSku = float.Parse(part, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                }

                index++;
            }

            // products is replaced on every parse, so calling this again discards the earlier
            // products.
            products = new List<IAPProduct>();
            DiamondProduct diamondProduct;
            if (DiamondProduct.TryParse(sku, skuArray, out diamondProduct))
            {
                products.Add(diamondProduct);
            }
        }
    }
    
    /// <summary>
    /// Maps the diamond currency to DiamondPackage. Each overload passes its arguments unchanged to
    /// the matching DiamondPackage constructor.
    /// </summary>
    public class DiamondPackageFactory : PackageFactory<Jalbelio.Currencies.Currency.Diamonds>
    {
        public override CurrencyPackage GetPackage(string sku,
            List<PayingStatus> target,
            OfferType type,
            List<ShopType> shopTypeList,
            bool isFree = false,
            IEnumerable<CurrencyPackage.TagType> tags = null)
        {
            return new DiamondPackage(sku, target, type, shopTypeList, isFree, tags);
        }

        public override CurrencyPackage GetPackage(string sku,
            Dictionary<ShopType, List<PayingStatus>> target,
            OfferType type,
            bool isFree = false,
            IEnumerable<CurrencyPackage.TagType> tags = null)
        {
            return new DiamondPackage(sku, target, type, isFree, tags);
        }
    }

    /// <summary>
    /// Also keyed to the Magic currency, but it builds MagicAndReshufflePackage, which adds a
    /// reshuffle product when ReshuffleProduct.TryParse succeeds on the sku.
    /// </summary>
    public class MagicAndReshufflePackageFactory : PackageFactory<Jalbelio.Currencies.Currency.Magic>
    {
        public override CurrencyPackage GetPackage(string sku,
            List<PayingStatus> target,
            OfferType type,
            List<ShopType> shopTypeList,
            bool isFree = false,
            IEnumerable<CurrencyPackage.TagType> tags = null)
        {
            return new MagicAndReshufflePackage(sku, target, type, shopTypeList, isFree, tags);
        }

        public override CurrencyPackage GetPackage(string sku,
            Dictionary<ShopType, List<PayingStatus>> target,
            OfferType type,
            bool isFree = false,
            IEnumerable<CurrencyPackage.TagType> tags = null)
        {
            return new MagicAndReshufflePackage(sku, target, type, isFree, tags);
        }
    }
    
    public class MagicPackageFactory : PackageFactory<Jalbelio.Currencies.Currency.Magic>
    {
        public override CurrencyPackage GetPackage(string sku,
            List<PayingStatus> target,
            OfferType type,
            List<ShopType> shopTypeList,
            bool isFree = false,
            IEnumerable<CurrencyPackage.TagType> tags = null)
        {
            return new MagicPackage(sku, target, type, shopTypeList, isFree, tags);
        }

        public override CurrencyPackage GetPackage(string sku,
            Dictionary<ShopType, List<PayingStatus>> target,
            OfferType type,
            bool isFree = false,
            IEnumerable<CurrencyPackage.TagType> tags = null)
        {
            return new MagicPackage(sku, target, type, isFree, tags);
        }
    }

    /// <summary>
    /// Overrides both overloads of MagicPackageFactory so that it yields WelcomeMagicPackage
    /// instead of MagicPackage.
    /// </summary>
    public class MagicWelcomePackageFactory : MagicPackageFactory
    {
        public override CurrencyPackage GetPackage(string sku,
            List<PayingStatus> target,
            OfferType type,
            List<ShopType> shopTypeList,
            bool isFree = false,
            IEnumerable<CurrencyPackage.TagType> tags = null)
        {
            return new WelcomeMagicPackage(sku, target, type, shopTypeList, isFree, tags);
        }

        public override CurrencyPackage GetPackage(string sku,
            Dictionary<ShopType, List<PayingStatus>> target,
            OfferType type,
            bool isFree = false,
            IEnumerable<CurrencyPackage.TagType> tags = null)
        {
            return new WelcomeMagicPackage(sku, target, type, isFree, tags);
        }
    }

    /// <summary>
    /// T appears only in the constraint and names the currency that each subclass serves. The two
    /// overloads mirror the two package constructor shapes. One takes a shop list with one
    /// paying-status list, the other a dictionary of paying statuses per shop.
    /// </summary>
    public abstract class PackageFactory<T> where T : Jalbelio.Currencies.Currency
    {
        public abstract CurrencyPackage GetPackage(string sku,
            List<PayingStatus> target,
            OfferType type,
            List<ShopType> shopTypeList,
            bool isFree = false,
            IEnumerable<CurrencyPackage.TagType> tags = null);

        public abstract CurrencyPackage GetPackage(string sku,
            Dictionary<ShopType, List<PayingStatus>> target,
            OfferType type,
            bool isFree = false,
            IEnumerable<CurrencyPackage.TagType> tags = null);
    }
    
    /// <summary>
    /// Maps the Reshuffle currency to ReshufflePackage with the same argument forwarding.
    /// </summary>
    public class ReshufflePackageFactory : PackageFactory<Jalbelio.Currencies.Currency.Reshuffle>
    {
        public override CurrencyPackage GetPackage(string sku,
            List<PayingStatus> target,
            OfferType type,
            List<ShopType> shopTypeList,
            bool isFree = false,
            IEnumerable<CurrencyPackage.TagType> tags = null)
        {
            return new ReshufflePackage(sku, target, type, shopTypeList, isFree, tags);
        }

        public override CurrencyPackage GetPackage(string sku,
            Dictionary<ShopType, List<PayingStatus>> target,
            OfferType type,
            bool isFree = false,
            IEnumerable<CurrencyPackage.TagType> tags = null)
        {
            return new ReshufflePackage(sku, target, type, isFree, tags);
        }
    }
    
    /// <summary>
    /// Magic package whose sku can also yield a reshuffle product, with its price at part 4 instead
    /// of part 2.
    /// </summary>
    public class MagicAndReshufflePackage : MagicPackage
    {
        /// <summary>
        /// A separate private constant, because MagicPackage's SKU_INDEX_PRICE is private and is
        /// left unaffected. With parts "p0_p1_p2_p3_4.99", priceSku becomes 4.99.
        /// </summary>
        private const int SKU_INDEX_PRICE = 4;
        
        public MagicAndReshufflePackage(string sku,
                List<PayingStatus> target,
                OfferType type,
                List<ShopType> list,
                bool isFree = false,
                IEnumerable<TagType> tags = null) : base(sku,
                target,
                type,
                list,
                isFree,
                tags)
        {
            currencyType = Jalbelio.Currencies.CurrencyName.Magic;
        }

        public MagicAndReshufflePackage(string sku, Dictionary<ShopType, List<PayingStatus>> target,
            OfferType type, bool isFree = false,
            IEnumerable<TagType> tags = null) : base(sku, target, type, isFree, tags)
        {
            currencyType = Jalbelio.Currencies.CurrencyName.Magic;
        }
        
        /// <summary>
        /// Unlike MagicPackage.ParseSku, this adds no InGameTimeProduct. Both TryParse calls run
        /// independently on the same parts, so products may hold zero, one or two entries, magic
        /// first.
        /// </summary>
        public override void ParseSku()
        {
            if (string.IsNullOrEmpty(sku))
                return;

            string[] skuArray = sku.Split(new char[] {SKU_SEPARATOR});

            int index = 0;
            foreach (string part in skuArray)
            {
                switch (index)
                {
                    case SKU_INDEX_PRICE:
                        priceSku = float.Parse(part, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                }

                index++;
            }

            products = new List<IAPProduct>();
            MagicProduct magicProduct;
            if (MagicProduct.TryParse(sku, skuArray, out magicProduct))
            {
                products.Add(magicProduct);
            }
            ReshuffleProduct reshuffleProduct;
            if (ReshuffleProduct.TryParse(sku, skuArray, out reshuffleProduct, true))
            {
                products.Add(reshuffleProduct);
            }
        }
    }

    /// <summary>
    /// Magic-currency package whose sku can yield both a magic product and an in-game time product.
    /// </summary>
    public class MagicPackage : CurrencyPackage
    {
        #region SKU

        private const int SKU_INDEX_PRICE = 2;
        /// <summary>
        /// Protected so MagicAndReshufflePackage splits its sku with the same separator.
        /// </summary>
        protected const char SKU_SEPARATOR = '_';

        #endregion

        public MagicPackage(string sku,
                List<PayingStatus> target,
                OfferType type,
                List<ShopType> list,
                bool isFree = false,
                IEnumerable<TagType> tags = null)
                : base(sku,
                        target,
                        type,
                        list,
                        isFree,
                        tags)
        {
            currencyType = Jalbelio.Currencies.CurrencyName.Magic;
        }

        public MagicPackage(string sku, Dictionary<ShopType, List<PayingStatus>> target,
                OfferType type,
                bool isFree = false,
                IEnumerable<TagType> tags = null)
                : base(sku, target, type, isFree, tags)
        {
            currencyType = Jalbelio.Currencies.CurrencyName.Magic;
        }

        /// <summary>
        /// Reads the price from part 2, then tries a MagicProduct and an InGameTimeProduct on the
        /// same parts. Each is added only when its TryParse succeeds, magic first.
        /// </summary>
        public override void ParseSku()
        {
            if (string.IsNullOrEmpty(sku))
                return;

            string[] skuArray = sku.Split(new char[] {SKU_SEPARATOR});

            int index = 0;
            foreach (string part in skuArray)
            {
                switch (index)
                {
                    case SKU_INDEX_PRICE:
                        priceSku = float.Parse(part, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                }

                index++;
            }

            products = new List<IAPProduct>();
            MagicProduct magicProduct;
            if (MagicProduct.TryParse(sku, skuArray, out magicProduct))
            {
                products.Add(magicProduct);
            }

            InGameTimeProduct timeProduct;

            if (InGameTimeProduct.TryParse(sku, skuArray, out timeProduct))
            {
                products.Add(timeProduct);
            }
        }
    }

    /// <summary>
    /// Sorts piggy-bank packages ahead of all others, and within each group by ascending priceSku.
    /// For example, piggy 9.99, diamond 0.99 and piggy 4.99 sort to piggy 4.99, piggy 9.99, diamond
    /// 0.99.
    /// </summary>
    public class PackageComparer : IComparer<CurrencyPackage>
    {
        public int Compare(CurrencyPackage a, CurrencyPackage b)
        {
            bool isPiggyA = a is PiggyBankPackage;
            bool isPiggyB = b is PiggyBankPackage;

            if (isPiggyA && isPiggyB)
            {
                return a.GetPriceSku().CompareTo(b.GetPriceSku());
            }

            if (isPiggyA)
            {
                return -1;
            }

            if (isPiggyB)
            {
                return 1;
            }

            return a.GetPriceSku().CompareTo(b.GetPriceSku());
        }
    }

    /// <summary>
    /// Piggy-bank package whose validity depends on the module being enabled and on how many
    /// piggy-bank purchases storage has recorded.
    /// </summary>
    public class PiggyBankPackage : CurrencyPackage
    {
        #region SKU

        /// <summary>
        /// Part 0 of the sku holds the purchase number this package is for, and part 2 holds the
        /// price.
        /// </summary>
        public const int SKU_INDEX_PURCHASE_NUMBER = 0;
        public const int SKU_INDEX_PRICE = 2;
        public const char SKU_SEPARATOR = '_';

        #endregion

        private PiggyBankMHModule module;
        private PiggyBankStorageBase storage;

        protected PiggyBankProduct piggyBankProduct;

        public PiggyBankPackage(string sku,
                List<PayingStatus> target,
                OfferType type,
                List<ShopType> list,
                bool isFree = false,
                IEnumerable<TagType> tags = null) : base(
                sku,
                target,
                type,
                list,
                isFree,
                tags)
        {
            currencyType = Jalbelio.Currencies.CurrencyName.PiggyBank;
            InitDependencies();
        }

        /// <summary>
        /// Fetches the module directly but gets storage through a provider event, and fills each
        /// only while it is still null. The constructor calls this, and ParseSku calls it again.
        /// </summary>
        private void InitDependencies()
        {
            if (module == null)
                module = BelriLin.GetMHModule<PiggyBankMHModule>();

            if (storage == null)
            {
                Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<PiggyBankStorageBase>>(this, (e) => {
                    storage = e.instance;
                });
            }
        }

        public override bool IsValid()
        {
            // False unless the module is present and enabled.
            bool isValid = module != null && module.enabled.AsBool;
            bool isItTime = false;
            if (isValid)
            {
                // Maps the sku's purchase number to the stored count: 1 matches stored 0, 2
                // matches stored 1, 3 matches stored 2 or 3, and 5 matches any stored value above
                // 3. For example, part 0 "3" gives purchase 2, valid when stored is 2 or 3. Any
                // other purchase number is never valid.
                int purchase = purchaseNumber - 1;
                int stored = storage.PiggyBankPurchaseNumber;

                if (purchase == 0 && purchase == stored)
                    isItTime = true;
                if (purchase == 1 && purchase == stored)
                    isItTime = true;
                if (purchase == 2 && (stored >= 2 && stored <= 3))
                    isItTime = true;
                if (purchase == 4 && stored > 3)
                    isItTime = true;
            }

            return isItTime;
        }

        /// <summary>
        /// Besides the price, this parses the purchase number from part 0 with int.Parse, which
        /// throws on non-numeric text. The product is built from the whole sku, not from the split
        /// parts.
        /// </summary>
        public override void ParseSku()
        {
            if (string.IsNullOrEmpty(sku))
                return;

            InitDependencies();

            string[] skuArray = sku.Split(new char[] {SKU_SEPARATOR});

            int index = 0;
            foreach (string part in skuArray)
            {
                switch (index)
                {
                    case SKU_INDEX_PRICE:
                        priceSku = float.Parse(part, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case SKU_INDEX_PURCHASE_NUMBER:
                        purchaseNumber = int.Parse(part);
                        break;
                }

                index++;
            }

            piggyBankProduct = new PiggyBankProduct(sku);
            products = new List<IAPProduct>();
            products.Add(piggyBankProduct);
        }
    }   

    /// <summary>
    /// Reshuffle-currency package that reads its price from part 2 and tries a single
    /// ReshuffleProduct.
    /// </summary>
    public class ReshufflePackage : CurrencyPackage
    {
        #region SKU
        public const int SKU_INDEX_PRICE = 2;
        public const char SKU_SEPARATOR = '_';

        #endregion

        public ReshufflePackage(string sku,
                List<PayingStatus> target,
                OfferType type,
                List<ShopType> list,
                bool isFree = false,
                IEnumerable<TagType> tags = null)
                : base(sku,
                        target,
                        type,
                        list,
                        isFree,
                        tags)
        {
            currencyType = Jalbelio.Currencies.CurrencyName.Reshuffle;
        }

        public ReshufflePackage(string sku, Dictionary<ShopType, List<PayingStatus>> target,
                OfferType type,
                bool isFree = false,
                IEnumerable<TagType> tags = null)
                : base(sku, target, type, isFree, tags)
        {
            currencyType = Jalbelio.Currencies.CurrencyName.Reshuffle;
        }

        public override void ParseSku()
        {
            if (string.IsNullOrEmpty(sku))
                return;

            string[] skuArray = sku.Split(new char[] {SKU_SEPARATOR});

            for (int index = 0; index < skuArray.Length; index++)
            {
                // The literal 2 equals SKU_INDEX_PRICE.
                if (index == 2)
                {
                    priceSku = float.Parse(skuArray[index], System.Globalization.CultureInfo.InvariantCulture);
                    continue;
                }
            }

            products = new List<IAPProduct>();
            ReshuffleProduct reshuffleProduct;
            // Passes false as the last argument, where MagicAndReshufflePackage passes true for
            // the same call.
            if (ReshuffleProduct.TryParse(sku, skuArray, out reshuffleProduct, false))
            {
                products.Add(reshuffleProduct);
            }
        }

    }

}
