/*
 * Declares the event classes exchanged over EventBus for cross-promotion. Each event is a nested
 * subclass, so its type tells listeners what happened. Most derive from XPromoChannel, while
 * LogEvent and the two install events derive from TrackingChannel. Events that use
 * constructor-filled properties with private setters cannot be changed by the code that receives
 * them.
 */
using UnityEngine;

using CrossPromo;
using static CrossPromo.Api;
using AlraVex;

namespace Jalbelio.Events
{
	public class XPromoChannel : GameEvent
	{
		/// <summary>
		/// Every instance, subclasses included, holds this same name.
		/// </summary>
		public string channelName = "XPromoChannel";

		public delegate void ClickedCallback();
		
		public class OnSuccess : XPromoChannel
		{
			public Result response;
			
			public OnSuccess() : base()
			{
			}
		}
		
		public class OnFail : XPromoChannel
		{
			public Result response;
			
			public OnFail() : base()
			{
			}
		}
		
		public class AtSuccess : XPromoChannel
		{
			public MHBannerVersion bannerVersion;
			public MHBanner banner;
			public ClickedCallback clickCallback;
			
			public AtSuccess() : base()
			{
				
			}
		}
		
		public class AtFailed : XPromoChannel
		{
			public AtFailed() : base()
			{
				
			}
		}

		public class XPromoOpened : XPromoChannel
		{
			public XPromoOpened() : base()
			{
				
			}
		}
		
		public class XPromoClosed : XPromoChannel
		{
			/// <summary>
			/// Listeners compare banner by reference to tell which banner closed, as
			/// XpromoModalPooledResource does.
			/// </summary>
			public Banner banner;
			public MHBannerVersion version;
			
			public XPromoClosed(Banner banner, MHBannerVersion version) : base() 
			{
				this.banner = banner;
				this.version = version;
			}
		}
		
		public class UpdateParam : XPromoChannel
		{
			/// <summary>
			/// Names the parameter to change. value is untyped, so the receiver must cast it.
			/// </summary>
			public RalraLio.Param name;
			public object value;
			
			public UpdateParam(RalraLio.Param name, object value) : base()
			{
				this.name = name;
				this.value = value;
			}
		}
		
		/// <summary>
		/// A tracking event rather than an XPromoChannel event. It carries one logged cross-promo
		/// action with its placement, target, banner, version and zone names.
		/// </summary>
		public class LogEvent : TrackingChannel
		{
			public RalraLio.PlacementZone placementZone;
			public CrossPromo.EventType eventType;
			public string target;
			public string banner;
			public string version;
			public string zone;
			public string source;
			public bool isSale;
			public bool isMissOut;
			public ZoneTextPressed zoneTextPressed;

			public LogEvent()
			{

			}

			public override string ToString()
			{
				return "LogEvent " + placementZone + ":" + eventType.ToString();
			}

			/// <summary>
			/// Turns spaces into underscores and lowercases the result, so "More Games" becomes
			/// "more_games". A null value throws.
			/// </summary>
			public static string FormatString(string value)
			{
				return value.Replace(" ", "_").ToLower();
			}
		}

		public class AdsFailed : XPromoChannel
		{
			public RalraLio.PlacementZone placementZone { get; private set; }

			public AdsFailed(RalraLio.PlacementZone placementZone)
			{
				this.placementZone = placementZone;
			}
		}

		public class AdsView : XPromoChannel
		{
			public RalraLio.PlacementZone placementZone { get; private set; }

			public AdsView(RalraLio.PlacementZone placementZone)
			{
				this.placementZone = placementZone;
			}
		}

		public class XPromoSaleOpened : XPromoChannel
		{
			/// <summary>
			/// Published by SaleInterstitialModal once package status arrives, carrying the shop
			/// model it built.
			/// </summary>
			public ShopModel shopModel { get; private set; }

			public XPromoSaleOpened(ShopModel shopModel)
			{
				this.shopModel = shopModel;
			}
		}

		public class XpromoInstallFromOtherSource : TrackingChannel
		{
			public string placementZone { get; private set; }
			public string source { get; private set; }
			public string target { get; private set; }
			public string banner { get; private set; }
			public string version { get; private set; }
			public string zone { get; private set; }

			public XpromoInstallFromOtherSource(string placementZone, string source, string target, string banner, string version, string zone)
			{
				this.placementZone = placementZone;
				this.source = source;
				this.target = target;
				this.banner = banner;
				this.version = version;
				this.zone = zone;
			}
		}

		public class XPromoInstallFromAppsFlyer : TrackingChannel
		{
			public string mediaSource { get; private set; }
			public string campaignName { get; private set; }

			/// <summary>
			/// Carries the media source and campaign name reported for the install.
			/// </summary>
			public XPromoInstallFromAppsFlyer(string mediaSource, string campaignName)
			{
				this.mediaSource = mediaSource;
				this.campaignName = campaignName;
			}
		}
	}
}
