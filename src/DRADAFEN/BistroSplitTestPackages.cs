/*
 * Builds a shared catalog of magic currency packages for a split test on one resource, with a v2
 * SKU group and a v3 SKU group stored under the resource values "tow1_magic_shop_v2" and
 * "tow1_magic_shop_v3". The constructor runs in a fixed order. It sets the resource's current
 * value and prepares an empty SKU map for each resource key. It then registers both groups through
 * the inherited AddPackage overloads, and only after that builds the upsale table, which looks
 * packages up by SKU. GetUpsalePackage later uses that table to pick the package to offer for a
 * given package, shop and paying status.
 */
using Jalbelio.Currencies;
using System.Collections.Generic;

namespace DRADAFEN
{
    /// <summary>
    /// Fills and reads the currentResourceValues and skusPerResourceValue collections and uses the
    /// AddPackage and GetPackage helpers it inherits from SplittestPackagesBase.
    /// </summary>
    public class BistroSplitTestPackages : SplittestPackagesBase
    {
        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static BistroSplitTestPackages _instance;

        /// <summary>
        /// Key under which both SKU groups are stored in skusPerResourceValue, and whose current
        /// value the constructor sets.
        /// </summary>
        private const string magicSplitTestResourceName = "tow1_magic_packages_group";

        /// <summary>
        /// Upsale table: each key pairs a shop type, a paying status and a source package, and the
        /// value is the package offered for it. It stays null until CreateUpsaleMapping runs.
        /// </summary>
        private Dictionary<UpsaleCondition, CurrencyPackage> upsalePackages;

        /// <summary>
        /// Factory passed to AddPackage for every magic-only package in both groups.
        /// </summary>
        private MagicPackageFactory packageFactory = new MagicPackageFactory();
        /// <summary>
        /// Factory passed to AddPackage only for the two menu-shop packages whose SKUs include a
        /// multiplier.
        /// </summary>
        private MagicAndMultiplierPackageFactory magicAndMultiplierPackageFactory = new MagicAndMultiplierPackageFactory();

        public static BistroSplitTestPackages Instance
        {
            get
            {
                // The first read builds the whole catalog through the constructor, and later reads
                // return that same object.
                if (_instance == null)
                {
                    _instance = new BistroSplitTestPackages();
                }

                return _instance;
            }
        }

        public BistroSplitTestPackages()
        {
            // Sets "tow1_magic_shop_v2" as the current value of the magic resource, the same
            // string used as the key of the v2 SKU list below.
            this.currentResourceValues.Add(magicSplitTestResourceName, "tow1_magic_shop_v2");

            // Gives each resource key a fresh, empty map from resource value to SKU list. Both Add
            // methods index into skusPerResourceValue[magicSplitTestResourceName], so this step
            // must run before them. The assignment replaces any map already stored for a key.
            foreach (var resource in this.currentResourceValues.Keys)
            {
                this.skusPerResourceValue[resource] = new Dictionary<string, List<string>>();
            }

            this.AddV2MagicPackages();
            this.AddV3MagicPackages();

            // Must come after both Add calls, because CreateUpsaleMapping fetches packages by SKU
            // from both groups. For example, "8_magic_5_v3" exists only once AddV3MagicPackages
            // has run.
            this.CreateUpsaleMapping();
        }

        /// <summary>
        /// Registers the v2 group. Each call names one status or one status list, plus the shops
        /// the package is listed in. Special-sale packages also pass false and the SpecialSale tag.
        /// The method ends by recording all nineteen v2 SKUs under "tow1_magic_shop_v2".
        /// </summary>
        protected void AddV2MagicPackages()
        {
            // Dolphins get their own list for the default-shop "20_magic_10", while nonPayer and
            // regular share payingStatuses. The two special-sale lists below split the statuses
            // the same way.
            var newPayingStatuses = new List<PayingStatus> { PayingStatus.dolphin };

            var payingStatuses = new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular };

            var specialSalePayingStatuses = new List<PayingStatus> { PayingStatus.dolphin };

            var specialSaleNonDolphinPayingStatuses = new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular };

            this.AddPackage(this.packageFactory, "20_magic_10", newPayingStatuses, OfferType.none, new List<ShopType> { ShopType.defaultShop });
            this.AddPackage(this.packageFactory, "22_magic_10", payingStatuses, OfferType.none, new List<ShopType> { ShopType.defaultShop });

            this.AddPackage(this.packageFactory, "40_magic_10", specialSalePayingStatuses, OfferType.none,
                new List<ShopType> { ShopType.specialSaleEventShop }, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale });
            this.AddPackage(this.packageFactory, "44_magic_10", specialSaleNonDolphinPayingStatuses, OfferType.none,
                new List<ShopType> { ShopType.specialSaleEventShop }, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale });

            // A single registration can cover several shops; this SKU is listed for both the
            // default shop and the special-sale shop.
            this.AddPackage(this.packageFactory, "2_magic_2", payingStatuses, OfferType.none
                , new List<ShopType> { ShopType.defaultShop, ShopType.specialSaleEventShop });

            this.AddPackage(this.packageFactory, "10_magic_5", payingStatuses, OfferType.none, new List<ShopType> { ShopType.defaultShop });

            this.AddPackage(this.packageFactory, "1_magic_1", payingStatuses, OfferType.none, new List<ShopType> { ShopType.newGameShop });

            // Kept in a variable because the v2 SKU list below reuses the same string.
            // CreateUpsaleMapping writes the literal again on its own, so the two places must
            // change together.
            var specialSale_20_magic_5_sku = "20_magic_5";
            this.AddPackage(this.packageFactory, specialSale_20_magic_5_sku, payingStatuses, OfferType.none,
                new List<ShopType> { ShopType.specialSaleEventShop }, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale });

            // From here on the single-status overload is used: first for dolphin-only packages,
            // then for whale-only ones.
            this.AddPackage(this.packageFactory, "4_magic_4", PayingStatus.dolphin, OfferType.none,
                new List<ShopType> { ShopType.defaultShop, ShopType.specialSaleEventShop });

            this.AddPackage(this.packageFactory, "44_magic_20", PayingStatus.dolphin,
                OfferType.none, new List<ShopType> { ShopType.defaultShop });

            this.AddPackage(this.packageFactory, "2_magic_2_new", PayingStatus.dolphin,
                OfferType.none, new List<ShopType> { ShopType.newGameShop });

            this.AddPackage(this.packageFactory, "88_magic_20", PayingStatus.dolphin,
                OfferType.none, new List<ShopType> { ShopType.specialSaleEventShop }, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale });

            this.AddPackage(this.packageFactory, "10_magic_10", PayingStatus.whale, OfferType.none
                , new List<ShopType> { ShopType.defaultShop, ShopType.specialSaleEventShop });

            this.AddPackage(this.packageFactory, "50_magic_25", PayingStatus.whale, OfferType.none
                , new List<ShopType> { ShopType.defaultShop });

            this.AddPackage(this.packageFactory, "110_magic_50", PayingStatus.whale, OfferType.none
                , new List<ShopType> { ShopType.defaultShop });

            this.AddPackage(this.packageFactory, "5_magic_5", PayingStatus.whale, OfferType.none
                , new List<ShopType> { ShopType.newGameShop });

            this.AddPackage(this.packageFactory, "100_magic_25", PayingStatus.whale, OfferType.none
                , new List<ShopType> { ShopType.specialSaleEventShop }, false,
                new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale } );

            this.AddPackage(this.packageFactory, "220_magic_50", PayingStatus.whale, OfferType.none
                , new List<ShopType> { ShopType.specialSaleEventShop }, false,
                new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale });

            //---- Magic and multiplier

            this.AddPackage(this.magicAndMultiplierPackageFactory, "60_magic_30_multiplier_40",
                new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular, PayingStatus.dolphin, PayingStatus.whale },
                OfferType.none, new List<ShopType> { ShopType.menuShop });

            // This list repeats by hand the SKUs registered above, so adding or renaming a v2
            // package means editing both places.
            this.skusPerResourceValue[magicSplitTestResourceName]["tow1_magic_shop_v2"] = new List<string>
            {
                "20_magic_10",
                "22_magic_10",
                "40_magic_10",
                "44_magic_10",
                "2_magic_2",
                "10_magic_5",
                "1_magic_1",
                specialSale_20_magic_5_sku,
                "4_magic_4",
                "44_magic_20",
                "2_magic_2_new",
                "88_magic_20",
                "10_magic_10",
                "50_magic_25",
                "110_magic_50",
                "5_magic_5",
                "100_magic_25",
                "220_magic_50",
                "60_magic_30_multiplier_40"
            };
        }

        /// <summary>
        /// Registers the v3 group through the overload that takes an exact map from shop type to
        /// the paying statuses allowed in that shop, so one SKU can reach different statuses in
        /// different shops. Before each call the map variable is set to a new dictionary rather
        /// than edited in place.
        /// </summary>
        protected void AddV3MagicPackages()
        {
            // For "1_magic_2_v3", nonPayer, regular and dolphin players get it in the new-game
            // shop, but only nonPayer and regular players get it in the default and special-sale
            // shops.
            var exactStatusMapping = new Dictionary<ShopType, List<PayingStatus>>
            {
                {
                    ShopType.newGameShop,
                    new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular, PayingStatus.dolphin }
                },
                {
                    ShopType.defaultShop,
                    new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular }
                },
                {
                    ShopType.specialSaleEventShop,
                    new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular }
                }
            };

            this.AddPackage(this.packageFactory, "1_magic_2_v3", exactStatusMapping, OfferType.none);

            exactStatusMapping = new Dictionary<ShopType, List<PayingStatus>>
            {
                {
                    ShopType.newGameShop,
                    new List<PayingStatus> { PayingStatus.whale }
                }
            };

            this.AddPackage(this.packageFactory, "2_magic_5_v3", exactStatusMapping, OfferType.none);

            // For "4_magic_5_v3", the default shop admits nonPayer and dolphin players, while the
            // special-sale shop admits only dolphins.
            exactStatusMapping = new Dictionary<ShopType, List<PayingStatus>>
            {
                {
                    ShopType.defaultShop,
                    new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.dolphin }
                },
                {
                    ShopType.specialSaleEventShop,
                    new List<PayingStatus> { PayingStatus.dolphin }
                }
            };

            this.AddPackage(this.packageFactory, "4_magic_5_v3", exactStatusMapping, OfferType.none);

            exactStatusMapping = new Dictionary<ShopType, List<PayingStatus>>
            {
                {
                    ShopType.defaultShop,
                    new List<PayingStatus> { PayingStatus.whale }
                },
                {
                    ShopType.specialSaleEventShop,
                    new List<PayingStatus> { PayingStatus.whale }
                }
            };

            this.AddPackage(this.packageFactory, "5_magic_10_v3", exactStatusMapping, OfferType.none);

            exactStatusMapping = new Dictionary<ShopType, List<PayingStatus>>
            {
                {
                    ShopType.defaultShop,
                    new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular }
                }
            };

            this.AddPackage(this.packageFactory, "10_magic_10_v3", exactStatusMapping, OfferType.none);

            exactStatusMapping = new Dictionary<ShopType, List<PayingStatus>>
            {
                {
                    ShopType.defaultShop,
                    new List<PayingStatus> { PayingStatus.regular, PayingStatus.dolphin }
                }
            };

            this.AddPackage(this.packageFactory, "25_magic_20_v3", exactStatusMapping, OfferType.none);

            exactStatusMapping = new Dictionary<ShopType, List<PayingStatus>>
            {
                {
                    ShopType.defaultShop,
                    new List<PayingStatus> { PayingStatus.whale }
                }
            };

            this.AddPackage(this.packageFactory, "28_magic_30_v3", exactStatusMapping, OfferType.none);

            exactStatusMapping = new Dictionary<ShopType, List<PayingStatus>>
            {
                {
                    ShopType.defaultShop,
                    new List<PayingStatus> { PayingStatus.dolphin }
                }
            };

            this.AddPackage(this.packageFactory, "65_magic_40_v3", exactStatusMapping, OfferType.none);

            exactStatusMapping = new Dictionary<ShopType, List<PayingStatus>>
            {
                {
                    ShopType.defaultShop,
                    new List<PayingStatus> { PayingStatus.whale }
                }
            };

            this.AddPackage(this.packageFactory, "75_magic_60_v3", exactStatusMapping, OfferType.none);

            exactStatusMapping = new Dictionary<ShopType, List<PayingStatus>>
            {
                {
                    ShopType.specialSaleEventShop,
                    new List<PayingStatus> { PayingStatus.nonPayer }
                }
            };

            // From here on each package appears only in the special-sale shop and, like the v2
            // special-sale packages, passes false and the SpecialSale tag.
            this.AddPackage(this.packageFactory, "8_magic_5_v3", exactStatusMapping, OfferType.none, false,
                new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale });

            exactStatusMapping = new Dictionary<ShopType, List<PayingStatus>>
            {
                {
                    ShopType.specialSaleEventShop,
                    new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular }
                }
            };

            this.AddPackage(this.packageFactory, "20_magic_10_v3", exactStatusMapping, OfferType.none, false,
                new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale });

            exactStatusMapping = new Dictionary<ShopType, List<PayingStatus>>
            {
                {
                    ShopType.specialSaleEventShop,
                    new List<PayingStatus> { PayingStatus.regular, PayingStatus.dolphin }
                }
            };

            this.AddPackage(this.packageFactory, "50_magic_20_v3", exactStatusMapping, OfferType.none, false,
                new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale });

            exactStatusMapping = new Dictionary<ShopType, List<PayingStatus>>
            {
                {
                    ShopType.specialSaleEventShop,
                    new List<PayingStatus> { PayingStatus.whale }
                }
            };

            this.AddPackage(this.packageFactory, "56_magic_30_v3", exactStatusMapping, OfferType.none, false,
                new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale });

            exactStatusMapping = new Dictionary<ShopType, List<PayingStatus>>
            {
                {
                    ShopType.specialSaleEventShop,
                    new List<PayingStatus> { PayingStatus.dolphin }
                }
            };

            this.AddPackage(this.packageFactory, "130_magic_40_v3", exactStatusMapping, OfferType.none, false,
                new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale });

            exactStatusMapping = new Dictionary<ShopType, List<PayingStatus>>
            {
                {
                    ShopType.specialSaleEventShop,
                    new List<PayingStatus> { PayingStatus.whale }
                }
            };

            this.AddPackage(this.packageFactory, "150_magic_60_v3", exactStatusMapping, OfferType.none, false,
                new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale });

            //---- Magic and multiplier

            var exactStatuses_4_5_5_10_10 = new List<PayingStatus>()
                           {
                               PayingStatus.nonPayer,
                               PayingStatus.regular,
                               PayingStatus.dolphin,
                               PayingStatus.whale
                           };

            // The menu-shop package goes back to the list-plus-shops overload and covers all four
            // paying statuses.
            this.AddPackage(this.magicAndMultiplierPackageFactory,
                "40_magic_30_multiplier_40_v3",
                exactStatuses_4_5_5_10_10,
                OfferType.none,
                new List<ShopType> { ShopType.menuShop }
                );

            // Sixteen v3 SKUs, fifteen magic-only packages plus the multiplier package, stored
            // under "tow1_magic_shop_v3" beside the v2 list for the same resource.
            this.skusPerResourceValue[magicSplitTestResourceName]["tow1_magic_shop_v3"] = new List<string>
            {
                "1_magic_2_v3",
                "2_magic_5_v3",
                "4_magic_5_v3",
                "5_magic_10_v3",
                "10_magic_10_v3",
                "25_magic_20_v3",
                "28_magic_30_v3",
                "65_magic_40_v3",
                "75_magic_60_v3",
                "8_magic_5_v3",
                "20_magic_10_v3",
                "50_magic_20_v3",
                "56_magic_30_v3",
                "130_magic_40_v3",
                "150_magic_60_v3",
                "40_magic_30_multiplier_40_v3"
            };
        }

        /// <summary>
        /// Builds the upsale table once; the null check turns later calls into no-ops. Each entry
        /// reads: in this shop, for this paying status, when the source package is this one, offer
        /// that one. Every lookup passes true as the second argument to GetPackage.
        /// </summary>
        private void CreateUpsaleMapping()
        {
            if (this.upsalePackages == null)
            {
                this.upsalePackages = new Dictionary<UpsaleCondition, CurrencyPackage>();

                var _20_magic_5 = "20_magic_5";
                // First pair: a nonPayer whose source package is "10_magic_5" in the default shop
                // is offered "20_magic_5". The regular entry that follows uses the same pair.
                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.nonPayer, this.GetPackage("10_magic_5", true)),
                            this.GetPackage(_20_magic_5, true));

                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.regular, this.GetPackage("10_magic_5", true)),
                            this.GetPackage(_20_magic_5, true));

                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.dolphin, this.GetPackage("20_magic_10", true)),
                            this.GetPackage("40_magic_10", true));

                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.whale, this.GetPackage("50_magic_25", true)),
                            this.GetPackage("100_magic_25", true));

                // Several entries share the same shop and status and differ only in the source
                // package, so the source package is what tells them apart.
                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.nonPayer, this.GetPackage("22_magic_10", true)),
                            this.GetPackage("44_magic_10", true));

                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.regular, this.GetPackage("22_magic_10", true)),
                            this.GetPackage("44_magic_10", true));

                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.dolphin, this.GetPackage("44_magic_20", true)),
                            this.GetPackage("88_magic_20", true));

                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.whale, this.GetPackage("110_magic_50", true)),
                            this.GetPackage("220_magic_50", true));

                // The v3 entries follow the same pattern, each pairing a default-shop v3 package
                // with a special-sale v3 package. For example, "4_magic_5_v3" leads to
                // "8_magic_5_v3".
                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.nonPayer, this.GetPackage("4_magic_5_v3", true)),
                            this.GetPackage("8_magic_5_v3", true));

                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.regular, this.GetPackage("10_magic_10_v3", true)),
                            this.GetPackage("20_magic_10_v3", true));

                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.dolphin, this.GetPackage("25_magic_20_v3", true)),
                            this.GetPackage("50_magic_20_v3", true));

                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.whale, this.GetPackage("28_magic_30_v3", true)),
                            this.GetPackage("56_magic_30_v3", true));

                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.nonPayer, this.GetPackage("10_magic_10_v3", true)),
                            this.GetPackage("20_magic_10_v3", true));

                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.regular, this.GetPackage("25_magic_20_v3", true)),
                            this.GetPackage("50_magic_20_v3", true));

                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.dolphin, this.GetPackage("65_magic_40_v3", true)),
                            this.GetPackage("130_magic_40_v3", true));

                this.upsalePackages.Add(
                             new UpsaleCondition(ShopType.defaultShop, PayingStatus.whale, this.GetPackage("75_magic_60_v3", true)),
                            this.GetPackage("150_magic_60_v3", true));
            }
        }


        /// <summary>
        /// Walks the entries and returns the value of the first one whose shop type, paying status
        /// and source package all equal the arguments, with the package compared by ==. It returns
        /// null when the table is missing, empty or has no match. Example: defaultShop, whale and
        /// the "50_magic_25" package give "100_magic_25".
        /// </summary>
        public override CurrencyPackage GetUpsalePackage(CurrencyPackage currencyPackage, ShopType shopType, PayingStatus payingStatus)
        {
            // Covers a call made before CreateUpsaleMapping has filled the table.
            if (this.upsalePackages == null || this.upsalePackages.Count == 0)
            {
                return null;
            }

            foreach (var upsalePackagePair in this.upsalePackages)
            {
                if (upsalePackagePair.Key.shopType == shopType
                    && upsalePackagePair.Key.payingStatus == payingStatus
                    && upsalePackagePair.Key.package == currencyPackage)
                {
                    return upsalePackagePair.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches on paying status alone: the result is true when uStatus is in other, whatever
        /// tShop is. Example: a whale checked against {nonPayer, regular} gives false in any shop.
        /// </summary>
        protected override bool UserMatchShop(PayingStatus uStatus, List<PayingStatus> other, ShopType tShop)
        {
            return other.Contains(uStatus);
        }
    }
}
