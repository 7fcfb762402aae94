/*
 * Holds the currency packages that a shop shows for a shop type, offer type and paying status. The
 * first constructor uses the packages it is given, or asks CurrencyAssets for valid ones, and
 * sorts them with PackageComparer. The sort is descending for dolphin status when
 * orderDescForDolphin is set, and ascending otherwise. The second constructor holds at most the
 * upsale package for the last purchase. GetPackages, GetNumberOfPackages and HasPackages fetch
 * again from CurrencyAssets whenever the list is null or empty, so an upsale model with no package
 * gets the regular valid list on its first read.
 */
using System.Collections.Generic;
using System.Linq;
using Jalbelio.Base;
using DRADAFEN;

public class ShopModel : BelriLin
{
	protected ShopType type;

	protected OfferType offer;

	protected PayingStatus status;

	protected List<CurrencyPackage> packages;

	/// <summary>
	/// Set only by the constructors. The upsale constructor forces it to false.
	/// </summary>
	public bool orderDescForDolphin { get; private set; }

    public ShopModel(ShopType type, OfferType offerType, PayingStatus status, ICollection<CurrencyPackage> packagesUnordered = null, bool orderDescForDolphin = true)
	{
		this.type = type;
		this.offer = offerType;
		this.status = status;
		this.orderDescForDolphin = orderDescForDolphin;
		FetchPackages(packagesUnordered);
	}

	public ShopModel(ShopType type, OfferType offerType, PayingStatus status, ShopType previousShopType, CurrencyPackage lastPurchasedPackage)
	{
		this.type = type;
		this.offer = offerType;
		this.status = status;
		orderDescForDolphin = false;
		FetchUpsalePackage(previousShopType, lastPurchasedPackage);
	}

	protected void FetchPackages(ICollection<CurrencyPackage> packagesUnordered = null)
	{
		if (packagesUnordered == null)
		{
			packagesUnordered = CurrencyAssets.Instance.GetValidPackages(type, status, offer);
		}
		var packageComparer = new PackageComparer();

		if (orderDescForDolphin && status == PayingStatus.dolphin)
		{
			packages = new List<CurrencyPackage>(packagesUnordered.OrderByDescending(package => package, packageComparer)).ToList();
		}
		else
		{
			packages = new List<CurrencyPackage>(packagesUnordered.OrderBy(package => package, packageComparer)).ToList();
		}

        // An empty result is logged but kept as it is. The next read through GetPackages fetches
        // again.
        if (packages.Count == 0)
		{
			Logger.Warn("ShopModel created but with an empty package list." + type.ToString());
		}
	}

	/// <summary>
	/// Throws when the last purchase is null. A null upsale result leaves the list empty.
	/// </summary>
	protected void FetchUpsalePackage(ShopType previousShopType, CurrencyPackage lastPurchasedPackage)
	{
		if (lastPurchasedPackage == null)
		{
			throw new UnityEngine.UnityException("Trying to get upsale pacakge for null!");
		}

		packages = new List<CurrencyPackage>();
		var upsalePackage = CurrencyAssets.Instance.GetUpsalePackage(lastPurchasedPackage, previousShopType, status);
		if (upsalePackage != null)
		{
			packages.Add(upsalePackage);
		}

		if (packages.Count == 0)
		{
			Logger.Warn("ShopModel created but with an empty package list." + type.ToString());
		}
	}

	public ShopType GetShopType()
	{
		return type;
	}

	public List<CurrencyPackage> GetPackages()
	{
		if (packages == null || packages.Count == 0)
		{
			FetchPackages();
		}
		return packages;
	}

	public int GetNumberOfPackages()
	{
		if (packages == null || packages.Count == 0)
		{
			FetchPackages();
		}
		return packages.Count;
	}

	/// <summary>
	/// Skips free and PiggyBank packages and keeps the first package with the strictly lowest SKU
	/// price. The seed from packages[0] gives way to the first eligible package, because
	/// lowestPricePackage starts null. For example, prices 0 (free), 4.99, 1.99, 1.99 return the
	/// 1.99 at index 2. Returns null when no package qualifies, and does not fetch again.
	/// </summary>
	public CurrencyPackage GetLowestPricePackage()
	{
		if (packages == null || packages.Count == 0)
		{
			return null;
		}

		float lowestPrice = packages[0].GetPriceSku();
		CurrencyPackage lowestPricePackage = null;

		foreach (CurrencyPackage package in packages)
		{
			if (!package.IsFree() && package.currencyType != Jalbelio.Currencies.CurrencyName.PiggyBank)
			{
				if (lowestPricePackage == null || lowestPrice > package.GetPriceSku())
				{
					lowestPricePackage = package;
					lowestPrice = package.GetPriceSku();
				}
			}	
		}

		return lowestPricePackage;
	}

	/// <summary>
	/// Returns the last paid, valid PiggyBank package in list order, or null.
	/// </summary>
	public CurrencyPackage GetPiggyBankPackage()
	{
		if (packages == null || packages.Count == 0)
		{
			return null;
		}

		CurrencyPackage piggyBankPackage = null;

		foreach (CurrencyPackage package in packages)
		{
			if (!package.IsFree() && package.IsValid() && package.currencyType == Jalbelio.Currencies.CurrencyName.PiggyBank)
			{
				piggyBankPackage = package;
			}
		}

		return piggyBankPackage;
	}

	/// <summary>
	/// Keeps free packages, and drops invalid ones only when includeInvalid is false. Both branches
	/// append at the end, so the result follows the sorted list order. It reads packages directly,
	/// without the refetch that GetPackages does.
	/// </summary>
	public List<CurrencyPackage> GetFreePackages(bool includeInvalid = true)
	{
		List<CurrencyPackage> freePackages = new List<CurrencyPackage>();
		foreach (CurrencyPackage package in packages)
		{
			if (package.IsFree())
			{
				if (includeInvalid || (!includeInvalid && package.IsValid()))
				{
					if (package is IRewardedAdPackage)
					{
						freePackages.Add(package);
					}
					else
					{
						freePackages.Insert(freePackages.Count, package);
					}
				}
			}
		}
		return freePackages;
	}

	public PayingStatus GetUserPayingStatus()
	{
		return status;
	}

	/// <summary>
	/// Calls GetPackages twice; the first call can trigger a fetch when the list is empty.
	/// </summary>
	public bool HasPackages()
	{
		return GetPackages() != null && GetPackages().Count > 0;
	}

	public override string ToString()
	{
		return string.Format("[ShopModel] {0} {1} {2}", type, offer, status);
	}
}
