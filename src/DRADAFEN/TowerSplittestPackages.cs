/*
 * Builds the magic-currency package catalogue for a split test and answers which package to offer
 * as an upsale. The constructor names the split-test resource, gives it an empty SKU map,
 * registers the v2 and v3 packages through the base AddPackage overloads, and then builds the
 * upsale table from packages looked up by SKU. The two Add methods also record which SKUs belong
 * to the "tow1_magic_shop_v2" and "tow1_magic_shop_v3" groups, and the resource starts out
 * pointing at the v2 group. GetUpsalePackage reads the table, and UserMatchShop narrows
 * eligibility to the paying status alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADAFEN;
using Jalbelio.Currencies;
namespace DRADAFEN
{
public class TowerSplittestPackages : SplittestPackagesBase
{
    /// <summary>
    /// Backing field for the lazily built singleton; it stays null until Instance is first read.
    /// </summary>
    static TowerSplittestPackages _instance;
    /// <summary>
    /// Declared with new, so it hides the base class's Instance: code that reads
    /// SplittestPackagesBase.Instance gets the base member, not this one.
    /// </summary>
    public static new TowerSplittestPackages Instance
    {
        get
        {
            // The first read runs the constructor, so all package registration and the upsale
            // table are built at that moment; later reads return the same object.
            if (_instance == null)
                _instance = new TowerSplittestPackages();

            return _instance;
        }
    }
    /// <summary>
    /// Key of the split test in currentResourceValues and skusPerResourceValue; its values are the
    /// group names "tow1_magic_shop_v2" and "tow1_magic_shop_v3".
    /// </summary>
    const string magicSplitTestResourceName = "tow1_magic_packages_group";

    /// <summary>
    /// Upsale table from a shop, status and shown package to the package to offer instead; it stays
    /// null until CreateUpsaleMapping runs.
    /// </summary>
    Dictionary<UpsaleCondition, CurrencyPackage> upsalePackages;

    /// <summary>
    /// Factory used for every magic-only package; the two reshuffle SKUs go through the factory on
    /// the next line.
    /// </summary>
    MagicPackageFactory packageFactory = new MagicPackageFactory();
    MagicAndReshufflePackageFactory magicAndReshufflePackageFactory = new MagicAndReshufflePackageFactory();
    public TowerSplittestPackages() : base()
    {
        // The resource starts with the v2 group name, which matches the SKU list
        // AddV2MagicPackages stores under that name.
        currentResourceValues.Add(magicSplitTestResourceName, "tow1_magic_shop_v2");

        // Runs after the Add above so the magic resource gets its own empty map; every key present
        // at this point gets a fresh empty map.
        foreach (string a in currentResourceValues.Keys)
        {
            skusPerResourceValue[a] = new Dictionary<string, List<string>>();
        }

        // These calls store SKU lists in the map made by the loop above, so the loop must run
        // first.
        AddV2MagicPackages();
        AddV3MagicPackages();

        // Must run last: it resolves SKUs with GetPackage, so every package it names has to be
        // registered already.
        CreateUpsaleMapping();
    }

    /// <summary>
    /// Registers the 19 v2 packages and lists their SKUs as the v2 group. This overload and the
    /// single-status one apply the same status list to every shop given.
    /// </summary>
    protected void AddV2MagicPackages()
    {
        AddPackage(packageFactory, "20_magic_10", new List<PayingStatus> { PayingStatus.dolphin }, OfferType.none, new List<ShopType> { ShopType.defaultShop }, false, null, true);
        AddPackage(packageFactory, "22_magic_10", new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular }, OfferType.none, new List<ShopType> { ShopType.defaultShop }, false, null, true);
        AddPackage(packageFactory, "40_magic_10", new List<PayingStatus> { PayingStatus.dolphin }, OfferType.none, new List<ShopType> { ShopType.specialSaleEventShop }, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale } , true);
        AddPackage(packageFactory, "44_magic_10", new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular }, OfferType.none, new List<ShopType>() { ShopType.specialSaleEventShop }, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale }, true);
        AddPackage(packageFactory, "2_magic_2", new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular }, OfferType.none, new List<ShopType>() { ShopType.defaultShop, ShopType.specialSaleEventShop }, false, null, true);
        AddPackage(packageFactory, "10_magic_5", new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular }, OfferType.none, new List<ShopType> { ShopType.defaultShop }, false, null, true);
        AddPackage(packageFactory, "1_magic_1", new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular }, OfferType.none, new List<ShopType> { ShopType.newGameShop }, false, null, true);
        // The SKU "20_magic_5" is kept in a variable so that the registration and the group list
        // below use the same string; CreateUpsaleMapping spells it as a literal.
        string temp = "20_magic_5";
        AddPackage(packageFactory, temp, new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular }, OfferType.none, new List<ShopType>() { ShopType.specialSaleEventShop }, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale }, true);

        // From here on, the single-status overload is used for the dolphin and whale packages.
        AddPackage(packageFactory, "4_magic_4", PayingStatus.dolphin, OfferType.none, new List<ShopType> { ShopType.defaultShop, ShopType.specialSaleEventShop }, false, null, true);
        AddPackage(packageFactory, "44_magic_20", PayingStatus.dolphin, OfferType.none, new List<ShopType> { ShopType.defaultShop }, false, null, true);
        AddPackage(packageFactory, "2_magic_2_new", PayingStatus.dolphin, OfferType.none, new List<ShopType> { ShopType.newGameShop }, false, null, true);
        AddPackage(packageFactory, "88_magic_20", PayingStatus.dolphin, OfferType.none, new List<ShopType>() { ShopType.specialSaleEventShop }, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale }, true);
        AddPackage(packageFactory, "10_magic_10", PayingStatus.whale, OfferType.none, new List<ShopType> { ShopType.defaultShop, ShopType.specialSaleEventShop }, false, null, true);
        AddPackage(packageFactory, "50_magic_25", PayingStatus.whale, OfferType.none, new List<ShopType> { ShopType.defaultShop }, false, null, true);
        AddPackage(packageFactory, "110_magic_50", PayingStatus.whale, OfferType.none, new List<ShopType> { ShopType.defaultShop }, false, null, true);
        AddPackage(packageFactory, "5_magic_5", PayingStatus.whale, OfferType.none, new List<ShopType> { ShopType.newGameShop }, false, null, true);
        AddPackage(packageFactory, "100_magic_25", PayingStatus.whale, OfferType.none, new List<ShopType>() { ShopType.specialSaleEventShop }, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale }, true);
        AddPackage(packageFactory, "220_magic_50", PayingStatus.whale, OfferType.none, new List<ShopType>() { ShopType.specialSaleEventShop }, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale }, true);
        // The reshuffle package goes through the other factory, lists all four paying statuses and
        // only the menu shop.
        AddPackage(magicAndReshufflePackageFactory, "60_magic_10_reshuffle_40", new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular, PayingStatus.dolphin, PayingStatus.whale }, OfferType.none, new List<ShopType> { ShopType.menuShop }, false, null, true);


        // Lists exactly the 19 SKUs registered above, in the same order; a package that was
        // registered but left out of this list is not part of the v2 group.
        skusPerResourceValue[magicSplitTestResourceName]["tow1_magic_shop_v2"] = new List<string>(){
            "20_magic_10",
            "22_magic_10",
            "40_magic_10",
            "44_magic_10",
            "2_magic_2",
            "10_magic_5",
            "1_magic_1",
            temp,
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
            "60_magic_10_reshuffle_40"
        };
    }

    /// <summary>
    /// Registers the 16 v3 packages. Most use the overload that takes a shop-to-status map, so each
    /// shop can get its own statuses.
    /// </summary>
    protected void AddV3MagicPackages()
    {
        // Example of per-shop statuses: dolphin is listed for the new-game shop but not for the
        // default or special-sale shops.
        AddPackage(packageFactory, "1_magic_2_v3", new Dictionary<ShopType, List<PayingStatus>>()
	   {
		   { ShopType.newGameShop, new List<PayingStatus>(){ PayingStatus.nonPayer, PayingStatus.regular, PayingStatus.dolphin } },
		   { ShopType.defaultShop, new List<PayingStatus>(){ PayingStatus.nonPayer, PayingStatus.regular } },
		   { ShopType.specialSaleEventShop, new List<PayingStatus>(){ PayingStatus.nonPayer, PayingStatus.regular } },
	   }, OfferType.none, false, null, true);
        AddPackage(packageFactory, "2_magic_5_v3", new Dictionary<ShopType, List<PayingStatus>>()
       {
           { ShopType.newGameShop, new List<PayingStatus>(){ PayingStatus.whale } },
       }, OfferType.none, false, null, true);
        // Here the default shop lists nonPayer and dolphin, while the special-sale shop lists
        // dolphin only.
        AddPackage(packageFactory, "4_magic_5_v3", new Dictionary<ShopType, List<PayingStatus>>()
       {
           { ShopType.defaultShop, new List<PayingStatus>(){ PayingStatus.nonPayer, PayingStatus.dolphin } },
           { ShopType.specialSaleEventShop, new List<PayingStatus>(){ PayingStatus.dolphin } },
       }, OfferType.none, false, null, true);
        AddPackage(packageFactory, "5_magic_10_v3", new Dictionary<ShopType, List<PayingStatus>>()
       {
           { ShopType.defaultShop, new List<PayingStatus>(){ PayingStatus.whale } },
           { ShopType.specialSaleEventShop, new List<PayingStatus>(){ PayingStatus.whale } },
       }, OfferType.none, false, null, true);
        AddPackage(packageFactory, "10_magic_10_v3", new Dictionary<ShopType, List<PayingStatus>>()
       {
           { ShopType.defaultShop, new List<PayingStatus>(){ PayingStatus.nonPayer, PayingStatus.regular } },
       }, OfferType.none, false, null, true);
        AddPackage(packageFactory, "25_magic_20_v3", new Dictionary<ShopType, List<PayingStatus>>()
       {
           { ShopType.defaultShop, new List<PayingStatus>(){ PayingStatus.regular, PayingStatus.dolphin } },
       }, OfferType.none, false, null, true);
        AddPackage(packageFactory, "28_magic_30_v3", new Dictionary<ShopType, List<PayingStatus>>()
       {
           { ShopType.defaultShop, new List<PayingStatus>(){ PayingStatus.whale } },
       }, OfferType.none, false, null, true);
        AddPackage(packageFactory, "65_magic_40_v3", new Dictionary<ShopType, List<PayingStatus>>()
       {
           { ShopType.defaultShop, new List<PayingStatus>(){ PayingStatus.dolphin } },
       }, OfferType.none, false, null, true);
        AddPackage(packageFactory, "75_magic_60_v3", new Dictionary<ShopType, List<PayingStatus>>()
       {
           { ShopType.defaultShop, new List<PayingStatus>(){ PayingStatus.whale } },
       }, OfferType.none, false, null, true);
        // The special-sale packages from here to the reshuffle entry carry the SpecialSale tag,
        // like the special-sale packages in v2.
        AddPackage(packageFactory, "8_magic_5_v3", new Dictionary<ShopType, List<PayingStatus>>()
       {
           { ShopType.specialSaleEventShop, new List<PayingStatus>(){ PayingStatus.nonPayer } },
       }, OfferType.none, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale }, true);
        AddPackage(packageFactory, "20_magic_10_v3", new Dictionary<ShopType, List<PayingStatus>>()
       {
           { ShopType.specialSaleEventShop, new List<PayingStatus>(){ PayingStatus.nonPayer, PayingStatus.regular } },
       }, OfferType.none, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale }, true);
        AddPackage(packageFactory, "50_magic_20_v3", new Dictionary<ShopType, List<PayingStatus>>()
       {
           { ShopType.specialSaleEventShop, new List<PayingStatus>(){ PayingStatus.regular, PayingStatus.dolphin } },
       }, OfferType.none, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale }, true);
        AddPackage(packageFactory, "56_magic_30_v3", new Dictionary<ShopType, List<PayingStatus>>()
       {
           { ShopType.specialSaleEventShop, new List<PayingStatus>(){ PayingStatus.whale } },
       }, OfferType.none, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale }, true);
        AddPackage(packageFactory, "130_magic_40_v3", new Dictionary<ShopType, List<PayingStatus>>()
       {
           { ShopType.specialSaleEventShop, new List<PayingStatus>(){ PayingStatus.dolphin } },
       }, OfferType.none, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale }, true);
        AddPackage(packageFactory, "150_magic_60_v3", new Dictionary<ShopType, List<PayingStatus>>()
       {
           { ShopType.specialSaleEventShop, new List<PayingStatus>(){ PayingStatus.whale } },
       }, OfferType.none, false, new List<CurrencyPackage.TagType> { CurrencyPackage.TagType.SpecialSale }, true);
        // Like the v2 reshuffle package, this uses the other factory, all four statuses and only
        // the menu shop, through the list overload.
        AddPackage(magicAndReshufflePackageFactory, "40_magic_10_reshuffle_40_v3", new List<PayingStatus> { PayingStatus.nonPayer, PayingStatus.regular, PayingStatus.dolphin, PayingStatus.whale }, OfferType.none , new List<ShopType>(){ShopType.menuShop}, false, null, true);

        // Holds the 16 v3 SKUs in registration order. The comma after the last entry is allowed by
        // C# collection initializers.
        skusPerResourceValue[magicSplitTestResourceName]["tow1_magic_shop_v3"] = new List<string>(){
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
            "40_magic_10_reshuffle_40_v3",

        };
    }

    /// <summary>
    /// Builds the upsale table only once: if upsalePackages is already set, nothing is rebuilt.
    /// Each entry pairs a default-shop package with a special-sale package for the same status.
    /// </summary>
    void CreateUpsaleMapping()
    {
        if (upsalePackages == null)
        {
            // All 16 conditions use the default shop, and each status has four entries, two from
            // v2 and two from v3. Each source package is registered for that status in the default
            // shop. Each target is a special-sale package tagged SpecialSale. Example: a dolphin
            // shown "25_magic_20_v3" maps to "50_magic_20_v3". No status lists the same source
            // package twice, so each shop, status and package trio matches at most one entry.
            upsalePackages = new Dictionary<UpsaleCondition, CurrencyPackage>
            {
                { new UpsaleCondition(ShopType.defaultShop, PayingStatus.nonPayer, GetPackage("10_magic_5", true)), GetPackage("20_magic_5", true)},
                { new UpsaleCondition(ShopType.defaultShop, PayingStatus.regular,  GetPackage("10_magic_5", true)), GetPackage("20_magic_5", true)},
                { new UpsaleCondition(ShopType.defaultShop, PayingStatus.dolphin, GetPackage("20_magic_10", true)), GetPackage("40_magic_10", true) },
                { new UpsaleCondition(ShopType.defaultShop, PayingStatus.whale,   GetPackage("50_magic_25", true)), GetPackage("100_magic_25", true)},
                { new UpsaleCondition(ShopType.defaultShop, PayingStatus.nonPayer, GetPackage("22_magic_10", true)), GetPackage("44_magic_10", true)},
                { new UpsaleCondition(ShopType.defaultShop, PayingStatus.regular,  GetPackage("22_magic_10", true)), GetPackage("44_magic_10", true)},
                { new UpsaleCondition(ShopType.defaultShop, PayingStatus.dolphin, GetPackage("44_magic_20", true)), GetPackage("88_magic_20", true) },
                { new UpsaleCondition(ShopType.defaultShop, PayingStatus.whale,   GetPackage("110_magic_50", true)), GetPackage("220_magic_50", true)},
                
                { new UpsaleCondition(ShopType.defaultShop, PayingStatus.nonPayer, GetPackage("4_magic_5_v3", true)), GetPackage("8_magic_5_v3", true)},
                { new UpsaleCondition(ShopType.defaultShop, PayingStatus.regular,  GetPackage("10_magic_10_v3", true)), GetPackage("20_magic_10_v3", true)},
                { new UpsaleCondition(ShopType.defaultShop, PayingStatus.dolphin, GetPackage("25_magic_20_v3", true)), GetPackage("50_magic_20_v3", true) },
                { new UpsaleCondition(ShopType.defaultShop, PayingStatus.whale,   GetPackage("28_magic_30_v3", true)), GetPackage("56_magic_30_v3", true)},

                {new UpsaleCondition(ShopType.defaultShop, PayingStatus.nonPayer, GetPackage("10_magic_10_v3", true)), GetPackage("20_magic_10_v3", true)},
                {new UpsaleCondition(ShopType.defaultShop, PayingStatus.regular,  GetPackage("25_magic_20_v3", true)), GetPackage("50_magic_20_v3", true)},
                {new UpsaleCondition(ShopType.defaultShop, PayingStatus.dolphin, GetPackage("65_magic_40_v3", true)), GetPackage("130_magic_40_v3", true) },
                {new UpsaleCondition(ShopType.defaultShop, PayingStatus.whale,   GetPackage("75_magic_60_v3", true)), GetPackage("150_magic_60_v3", true)},            
            };
        }
    }

    /// <summary>
    /// Scans the table instead of doing a key lookup, comparing the three fields of each condition,
    /// and returns the first match or null. Example: whale, default shop, "50_magic_25" gives
    /// "100_magic_25"; the same package in the special-sale shop gives null, because only
    /// default-shop conditions exist.
    /// </summary>
    public override CurrencyPackage GetUpsalePackage(CurrencyPackage currencyPackage, ShopType shopType, PayingStatus payingStatus)
    {
        // Returns null both before the table is built and when it has no entries.
        if (upsalePackages == null || upsalePackages.Count == 0)
            return null;

        foreach (var pair in upsalePackages)
        {
            // The shown package is compared with the package GetPackage returned when the table
            // was built, so the caller must pass a package from the same lookup.
            if (pair.Key.shopType == shopType && pair.Key.payingStatus == payingStatus && pair.Key.package == currencyPackage)
                return pair.Value;
        }

        return null;
    }

    /// <summary>
    /// Checks only whether the user's status is in the list; tShop is ignored, so the shop plays no
    /// part in this check. A null list throws a NullReferenceException.
    /// </summary>
    protected override bool UserMatchShop(PayingStatus uStatus, List<PayingStatus> other, ShopType tShop)
    {
        return other.Contains(uStatus);
    }
}
}
