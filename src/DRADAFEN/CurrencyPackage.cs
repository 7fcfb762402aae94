using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Currencies;
using UnityEngine;
using AlraVex;
using static Jalbelio.Events.StickyChannel;

namespace DRADAFEN{

	public abstract class CurrencyPackage : BelriLin {

		public enum TagType{

			BestValue,
			MostPopular,
			Smallest,
			SpecialSale,

		}

		protected string sku;

		protected float priceSku;
		protected List<IAPProduct> products;
		protected List<TagType> tags;
		protected static UserManager userManager;
		protected bool isFree;

		protected OfferType offerType = OfferType.none;


		protected Dictionary<ShopType,List<PayingStatus>> targetShopAndPayingStatus = new Dictionary<ShopType, List<PayingStatus>>();

		protected bool isStorePackage = true;

		/// <summary>
		/// Each shop gets its own copy of the target list, so later changes to one shop's statuses
		/// do not touch the others or the caller's list.
		/// </summary>
		public CurrencyPackage(string sku, List<PayingStatus> target, OfferType type,  List<ShopType> list, bool isFree = false, IEnumerable<TagType> tags = null){
			this.sku = sku;
			offerType = type; 
			this.isFree = isFree;

			foreach (ShopType item in list) {
				List<PayingStatus> list2 = new List<PayingStatus> (target);
				targetShopAndPayingStatus.Add (item, list2);
			}
			if (tags != null) {
				this.tags = new List<TagType> (tags);
			}
			// Subclasses must fill products in ParseSku. Only SKUs containing "free" may leave it
			// empty, and this is checked by the SKU text, not the isFree flag.
			ParseSku();
			if (!sku.Contains("free")){
				if (products == null || products.Count == 0) {
					throw new UnityException ("Package but contains no products."+sku);
				}
			}
		}
		/// <summary>
		/// Keeps the caller's dictionary itself rather than a copy, so outside changes show up in
		/// this package.
		/// </summary>
		public CurrencyPackage(string sku, Dictionary<ShopType,List<PayingStatus>> target, OfferType type, bool isFree = false, IEnumerable<TagType> tags = null){
			this.sku = sku;
			offerType = type;
			this.isFree = isFree;
			// A null dictionary here makes GetTargetUser and GetShopType throw later.
			targetShopAndPayingStatus = target;
			if (tags != null) {
				this.tags = new List<TagType> (tags);
			}
			ParseSku();
			if (!sku.Contains("free")){
				if ( products == null || products.Count == 0) {
					throw new UnityException ("Package but contains no products."+sku);
				}
			}

		}
		public abstract void ParseSku ();

		public virtual void Consume( PurchaseResult purchaseResult ){
			// Throws when products is null, which a "free" SKU package is allowed to have.
			foreach (IAPProduct product in products) {
				product.Consume (purchaseResult);
			}
		}

		/// <summary>
		/// Always true otherwise override.
		/// To use to validate (extra server side) a offer.
		///The payment is already done to the IAP store, this is an extra validation option
		/// </summary>
		public virtual bool IsValid(){
			return true;
		}
			

		public string GetSku(){
			return sku;
		}
		public float GetPriceSku(){
			return priceSku;
		}
		public string name { get; set; }
		public float price { get; set; }
		public string displayPrice { get; set; }
		public string currencyCode { get; set; }
		public int purchaseNumber { get;set; }
		public List<IAPProduct> GetProducts(){
			return products;
		}

		/// <summary>
		/// Gets the first product of the package, Null if there are no products.
		/// </summary>
		/// <returns>The first product.</returns>
		public IAPProduct GetFirstProduct(){
			if (products == null || products.Count == 0) {
				return null;
			}
			return products [0];
		}
		/// <summary>
		/// Gets the second product of the package, Null if there are no second product or only one is present.
		/// </summary>
		/// <returns>The second product.</returns>
		public IAPProduct GetSecondProduct(){
			if (products == null || products.Count < 2) {
				return null;
			}
			return products [1];
		}

		/// <summary>
		/// Gets the product of a certain type, Null if no product of that type is present.
		/// </summary>
		/// <returns>The product of that type.</returns>
		public T GetProduct<T>() where T : IAPProduct{
			// Requires the exact type, so a subclass of T does not match.
			if (products == null || products.Count == 0) {
				return null;
			}
			foreach (var p in products) {
				if (p.GetType () == typeof(T)) {
					return p as T;
				}
			}
			return null;
		}

		public Jalbelio.Currencies.CurrencyName currencyType {
			get;
			protected set;
		}
		public OfferType GetOfferType(){
			return offerType;
		}

		/// <summary>
		/// Returns the stored list itself, not a copy, or null for a shop this package does not
		/// target.
		/// </summary>
		public List<PayingStatus> GetTargetUser( ShopType shopType ){
			if (targetShopAndPayingStatus.ContainsKey (shopType)) {
				return targetShopAndPayingStatus [shopType];
			}
			return null;
		}

		/// <summary>
		/// Gets the shop type where this package is targeted.
		/// </summary>
		/// <returns>The shop type.</returns>
		public List<ShopType> GetShopType(){
			return new List<ShopType>( targetShopAndPayingStatus.Keys );
		}

		/// <summary>
		/// True if a package has a particular tag. Always return false if a package has no tags.
		/// </summary>
		/// <returns><c>true</c>, if tag was hased, <c>false</c> otherwise.</returns>
		/// <param name="tag">Tag.</param>
		public bool HasTag(TagType tag){
			if (tags == null || tags.Count == 0) {
				return false;
			}
			return tags.Contains (tag);
		}

		/// <summary>
		/// Adding a tag that is already present does nothing.
		/// </summary>
		public void AddTag(TagType tag){
			if (tags == null) {
				tags = new List<TagType> ();
			}
			if (!tags.Contains (tag)) {
				tags.Add (tag);
			}
		}
		/// <summary>
		/// Null when the package was created without tags and AddTag was never called.
		/// </summary>
		public List<TagType> GetTags(){
			return tags;
		}


		public bool IsFree(){
			return isFree;
		}

		public bool IsStorePackage(){
			return isStorePackage;
		}

		public override string ToString ()
		{
			return string.Format ("[CurrencyPackage: sku={0}]", sku);
		}
	}



}
