/*
 * Loads cross-promotion banner data as JSON and turns it into banner objects grouped by placement
 * zone. The local cache is read first, then a network response arrives through event bus
 * listeners. LoadContent parses into tmpBanners, and LoadContentAndInit copies that into banners
 * only when parsing succeeds, so a payload that fails to parse leaves the previous set in use. The
 * query methods filter banners by type and by CanShow for the current screen orientation, and the
 * random picks use cumulative chance weights. After each network outcome, the IAP layer is
 * initialised if its module is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

using SimpleJSON;

using Random = System.Random;
using DRADAFEN;
using Jalbelio.Base;
using Jalbelio.Events;



namespace CrossPromo {
	/// <summary>
	/// Call Init, or Init(true) in tests, before any query, because the query methods dereference
	/// banners and throw while it is still null.
	/// </summary>
	public class BannerManager: BelriLin {
		
		/// <summary>
		/// The live set read by every query method. A successful load replaces the whole
		/// dictionary.
		/// </summary>
		private Dictionary<RalraLio.PlacementZone, BannerGroup> banners;
		/// <summary>
		/// Every banner parsed from the latest payload, in order, including banners that ended up
		/// in no placement zone. It is rebuilt at the start of each LoadContent call, even a call
		/// that later fails.
		/// </summary>
		private List<Banner> bannerList;
		
		/// <summary>
		/// Staging map filled by LoadContent. LoadContentAndInit copies it into banners and then
		/// nulls it.
		/// </summary>
		private Dictionary<RalraLio.PlacementZone, BannerGroup> tmpBanners;
		
		/// <summary>
		/// Set only by the network listeners after they process data. It stays false when a failure
		/// or not-modified response finds no cached data.
		/// </summary>
		public bool finishedLoading = false;
		public bool initialized = false;
		
		/// <summary>
		/// Static, so one flag is shared across instances. It is set inside the IAP layer's ready
		/// callback.
		/// </summary>
		public static bool iapLayerLoaded = false;
		
		#region Dependency Injection helper methods that are used only for Unit Testing
		/// <summary>
		/// With true, creates an empty banners map without loading, registering listeners or
		/// sending a request, so tests can fill it through GetDummyBannersForTesting.
		/// </summary>
		public void Init(bool testScenario){ //Only for testing.
			if (testScenario) {
				this.banners = new Dictionary<RalraLio.PlacementZone, BannerGroup>();
				return;
			}
			this.Init ();
		}
		public Dictionary<RalraLio.PlacementZone, BannerGroup> GetDummyBannersForTesting() {
			return banners;
		}
		public Dictionary<RalraLio.PlacementZone, BannerGroup> GetDummyTempBannersForTesting() {
			return tmpBanners;
		}
		#endregion
		
		/// <summary>
		/// initialized turns true only once a payload parses, either synchronously from the cache
		/// inside Load or later from a listener.
		/// </summary>
		public void Init() {
			
			banners = new Dictionary<RalraLio.PlacementZone, BannerGroup>();
			initialized = false;
			Load();
		}
		
		/// <summary>
		/// Check for any banner of the type "type"
		/// </summary>
		/// <param name="type">The requested banner Type</param>
		/// <returns>
		/// True, if there is at least one banner of the requested type
		/// </returns>
		public bool HasBanner(RalraLio.Type type) {
			// Searches every zone. A banner listed in several zones is checked once per zone.
			var orient = GetOrientation();
			foreach (BannerGroup bg in banners.Values) {
				foreach (Banner b in bg.banners) {
					if (b.type == type && b.CanShow(orient)) {
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Check for valid banners of the type "type" in the specified placeholder
		/// </summary>
		/// <param name="type">The specified banner Type</param>
		/// <param name="placementZone">The PlacementZone to check</param>
		/// <returns>
		/// True, if there is at least one banner of the requested type
		/// </returns>
		public bool HasValidBanner(RalraLio.Type type, RalraLio.PlacementZone placementZone) {
			var orient = GetOrientation();
			// An unknown zone gives false instead of a dictionary lookup exception.
			if (!banners.ContainsKey(placementZone)) {
				return false;
			}
			var group = banners[placementZone];
			foreach (Banner b in group.banners) {
				if (b.type == type && b.CanShow(orient)) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		///	Gets maximum 1 random from each type in types list from the placementZone
		/// </summary>
		public List<Banner> GetRandomBanners(int maxBanners, RalraLio.Type type, RalraLio.PlacementZone placementZone) {
			// Returns up to maxBanners distinct banners. For example, maxBanners 3 with two
			// eligible banners returns two, then stops when GetRandomBanner returns null. It
			// returns null, never an empty list, for an unknown zone, for no matches, or for
			// maxBanners 0.
			var list = new List<Banner>();
			if (!banners.ContainsKey(placementZone)) {
				Log("failed to find placement id '" + placementZone.ToString() + "'");
				return null;
			}
			
			// Draws from a copy, so removing picked banners does not change the stored group.
			var tempList = new List<Banner>(banners[placementZone].banners);
			while (list.Count < maxBanners) {
				var ban = GetRandomBanner(tempList, type, placementZone);
				if (ban != null) {
					list.Add(ban);
					tempList.Remove(ban);
				} else {
					break;
				}
			}
			if (list.Count > 0) {
				return list;
			}
			else {
				return null;
			}
		}
		
		/// <summary>
		///	Gets a random banner based on its chance.
		/// Tries to precache the selected image
		/// </summary>
		private Banner GetRandomBanner(List<Banner> banners, RalraLio.Type type, RalraLio.PlacementZone placementZone) {
			// Builds cumulative weights for the eligible banners and picks the first one whose
			// running total reaches a random value from 0 to sum inclusive. With chances 3 and 5,
			// weightList is [3, 8]: values 0–3 pick the first banner (four outcomes) and 4–8 pick
			// the second (five outcomes). When all chances are 0, randV is 0 and the first
			// eligible banner wins.
			MHBannerVersion.Orientation orient = GetOrientation();
			int sum = 0;
			List<Banner> list = new List<Banner>();
			List<int> weightList = new List<int>();
			
			foreach (Banner b in banners) {
				if (b.type == type && b.CanShow(orient)) {
					list.Add(b);
					weightList.Add(sum + b.chance);
					sum += b.chance;
				} else {
					// Logs every skipped banner, including banners that are simply of another
					// type.
					Log("Banner not valid:" + b.slug + "/" + b.type.ToString());
				}
			}
			int result = 0;
			if (list.Count == 0) {
				return null;
			}
			
			Random rand = new Random();
			int randV = rand.Next(0, sum + 1);
			for (int i=0; i<weightList.Count; ++i) {
				if (randV <= weightList[i]) {
					result = i;
					break;
				}
			}
			
			return list[result];
		}
		
		private void LoadContentAndInit(string content, bool fromRequest){
			
			// On failure the old banners stay in use, and initialized drops to false only when no
			// banners are loaded at all.
			bool success = LoadContent(content, fromRequest);
			if (success) {
				if (tmpBanners != null) {
					banners = new Dictionary<RalraLio.PlacementZone, BannerGroup>(tmpBanners);
				}
				tmpBanners = null;
				
				initialized = true;
			}else if(banners.Count == 0){
				
				initialized = false;
			}
		}
		
		/// <summary>
		/// The cache is parsed synchronously first. Then the listeners are registered, and only
		/// after that is the request sent.
		/// </summary>
		public void Load() { //Try to load from file
			
			var content = JsonManager.Get();
			if (content != null && content != string.Empty) {
				LoadContentAndInit(content, false);
			}
			
			EventBus.Instance.AddListener<XPromoChannel.OnSuccess>(this, ev => {
				//Load new xpromo banners
				if (ev.response.statusCode == WebRequest.StatusCodes.OK) {
					JsonManager.Save(ev.response.response);
					LoadContentAndInit(ev.response.response, true);
				}
				else if (ev.response.statusCode == WebRequest.StatusCodes.NOT_MODIFIED){
					
					var cachedData = JsonManager.Get();
					// With nothing cached, the stored request hash is cleared and IAP starts, but
					// finishedLoading stays false.
					if (cachedData == null || cachedData == string.Empty) {
						MHPlayerPrefs.SetPref("mhxp_req_hash", string.Empty);
						InitializeIAP();
						return;
					}
					
					LoadContentAndInit(cachedData, false);
				}
				
				finishedLoading = true;
				InitializeIAP();
			});
			
			// A failed request falls back to the cached payload in the same way as the
			// not-modified case.
			EventBus.Instance.AddListener<XPromoChannel.OnFail>(this, ev => {
				
				var cachedData = JsonManager.Get();
				if (cachedData == null || cachedData == string.Empty) {
					MHPlayerPrefs.SetPref("mhxp_req_hash", string.Empty);
					InitializeIAP();
					return;
				}
				
				LoadContentAndInit(cachedData, false);
				finishedLoading = true;
				InitializeIAP();
			});
			
			Api.GetCrossPromos();
		}
		
		/// <summary>
		/// Runs after every network outcome. It does nothing when the module is missing or
		/// disabled; otherwise it publishes InitReady and sets the static flag once the layer
		/// reports it is ready.
		/// </summary>
		private void InitializeIAP(){
			if (GetMHModule<IAPMHModule>() == null || !GetMHModule<IAPMHModule>().enabled.AsBool) {
				return; //We don't need IAP
			}
			
			IAPLayer.Instance.Init(()=>{
				EventBus.Instance.Publish<DRADAFEN.IAPChannel.InitReady>(new DRADAFEN.IAPChannel.InitReady());
				iapLayerLoaded = true;
			});
		}
		
		/// <summary>
		/// Collects showable banners of the given types in the zone. Once a MOBILE_SALE banner
		/// appears, earlier non-sale banners are dropped and later ones are skipped. Example in
		/// order: A (normal, chance 2), S (sale, 4), B (normal, 1) gives banners [S], weights [4],
		/// sum 4. The weights are cumulative, as in GetRandomBanner.
		/// </summary>
		public BannerWeights GetGroupWeights(RalraLio.PlacementZone placementZone, List<RalraLio.Type> validTypes) {
			var sale = false;
			var orient = GetOrientation();
			var tmp = new List<Banner> ();
			// Compares each group's own placementZone rather than looking up the key, so every
			// group is visited.
			foreach (var pair in banners) {
				if(pair.Value.placementZone == placementZone){
					foreach (Banner b in pair.Value.banners) {
						if (validTypes.Contains(b.type)) {
							if(!b.CanShow(orient)){
								continue;
							}
							if(b.type == RalraLio.Type.MOBILE_SALE){
								if(!sale){
									tmp.Clear();
									sale = true;
								}
								tmp.Add(b);
							}else if(!sale){
								tmp.Add(b);
							}
							
						}
					}
				}
			}
			var weights = new List<int>();
			var sum = 0;
			foreach (var b in tmp) {
				weights.Add(sum + b.chance);
				sum += b.chance;
			}
			return new BannerWeights(tmp, weights, sum);
		}
		
		/// <summary>
		/// Returns false for null or empty input, or when parsing or the top-level structure
		/// throws. An error inside one banner is logged and only that banner is skipped. While
		/// parsing, it also starts image downloads, registers packages and stores the response
		/// hash, before success is known.
		/// </summary>
		public bool LoadContent(string jsonContent, bool fromRequest) {

			if (jsonContent == null || jsonContent == string.Empty) {
				return false;
			}
			
			// Staging is reset before parsing, so a failing call leaves a partial tmpBanners that
			// LoadContentAndInit does not copy.
			tmpBanners = new Dictionary<RalraLio.PlacementZone, BannerGroup>();
			bannerList = new List<Banner>();
			// One ImageManager per load records every image hash this payload requests, so cleanup
			// can delete any cached file the payload does not reference.
			var imageManager = new ImageManager();

			try {

				var root = SimpleJSON.JSON.Parse(jsonContent);


				var bannersData = root["data"]["banners"];

				for (var i = 0; i < bannersData.Count; i++) { //BANNERS Loop
					try{
						var bData = bannersData[i];
                        Banner banner;

                        // The type chooses the banner subclass, and unknown types fall back to
                        // MHBanner. Only MHBanner instances receive the parsed versions.
                        var type = RalraLio.Type.GetEnum(bData["type"].Value);
                        if (type == RalraLio.Type.APPLOVIN_INTERSTITIAL)
                        {
                            banner = new AppLovinBanner();
                        }
                        else if (type == RalraLio.Type.DIRECT_BUTTON)
                        {
                            banner = new MHDirectButton();
                        }
                        else if (type == RalraLio.Type.ADMOB_BANNER) {
                            banner = new AdMobBanner();
                        }
                        else if (type == RalraLio.Type.ADMOB_INTERSTITIAL) {
                            banner = new AdMobInterstitial();
                        }
                        else if (type == RalraLio.Type.ADMOB_REWARDED) {
                            banner = new AdMobRewarded();
                        }
                        else if (type == RalraLio.Type.FAN_BANNER) {
                            banner = new Jalbelio.FAN.AdFANBanner();
                        }
                        else if (type == RalraLio.Type.FAN_INTERSTITIAL) {
                            banner = new Jalbelio.FAN.AdFANInterstitial();
                        }
                        else if (type == RalraLio.Type.FAN_NATIVE_BUTTON) {
                            Log("Creating AdFANNativeAd");
                            banner = new Jalbelio.FAN.AdFANNativeAd();
                        }
                        else if (type == RalraLio.Type.EMPTY_SLOT) {
                            banner = new MHEmptyBanner();
                        }
                        else {
                            banner = new MHBanner();
                        }

						banner.type = type;
						banner.url = bData["url"].Value;
						// chance is required: if int.Parse throws, the whole banner is skipped.
						banner.chance = int.Parse(bData["chance"].Value);
						banner.slug = bData["slug"].Value;
						
						if (bData["date"] != null) { //won't be present at all
							banner.dateStart = System.Convert.ToInt64(bData["date"]["start"].Value);
							banner.dateEnd = System.Convert.ToInt64(bData["date"]["end"].Value);
						}
						
						try {
							banner.ios_app_id = bData["ios_app_id"].Value;
						}catch(System.Exception){ //Optional
						}
						try {
							banner.bundle_id = bData["bundle_id"].Value;
						}catch(System.Exception){ //Optional
						}
						var bVersionList = bData["versions"];
						JSONNode bVersionData = null;
						// Each version's image URL is the first base URL with an "https:" prefix
						// plus the short path. Its MD5 names the cache file, and version.image is
						// replaced by that local path. The downloaded flag is set later, from the
						// download callback.
						for (var j = 0; j < bVersionList.Count; j++) { //BVERSIONS Loop - only one version per banner now
							bVersionData = bVersionList[j];
							var version = new MHBannerVersion();
							version.image = "https:" + root["data"]["baseUrls"][0].Value + bVersionData["image"]["short"].Value;
							version.size.width = int.Parse(bVersionData["image"]["size"]["width"].Value);
							version.size.height = int.Parse(bVersionData["image"]["size"]["height"].Value);
							
							try {
								version.bannerSize.width = int.Parse(bVersionData["image"]["mobile_size"]["width"].Value);
								version.bannerSize.height = int.Parse(bVersionData["image"]["mobile_size"]["height"].Value);
							}catch(System.Exception){ //Optional
							}
							
							try {
								// A missing or non-numeric orientation leaves the field at its
								// default.
								version.orientation = (MHBannerVersion.Orientation)int.Parse(bVersionData["orientation"].Value);
							}catch(System.Exception){
							}
							
							try {
								version.slug = bVersionData["slug"].Value;
							}catch(System.Exception){ //Optional
							}
							
							version.backgroundColor = bVersionData["background_color"].Value;
							version.backgroundGradientStart = bVersionData["background_gradient_start"].Value;
							version.backgroundGradientEnd = bVersionData["background_gradient_end"].Value;
							

							var url = version.image;
							var fileHash = XPromoUtils.Md5(url);
							
							imageManager.Download(url, fileHash, () => { //On Logo Load
								version.downloaded = true;
							});
                            version.image = imageManager.expandImageHash(fileHash);

							
							var buttons = bVersionData["zones"];
							JSONNode button = null;
							for (var k = 0; k < buttons.Count; k++) { //BBUTTONS Loop
								button = buttons[k];
								var versionZone = new MHBannerVersionZone();
								versionZone.name = button["name"].Value;
								// Position and size are required: any parse failure throws out of
								// the zone loop and skips the whole banner.
								versionZone.bounds.top = float.Parse(button["position"]["top"].Value.Replace(",", "."));
								versionZone.bounds.left = float.Parse(button["position"]["left"].Value.Replace(",", "."));

								versionZone.bounds.width = float.Parse(button["size"]["width"].Value.Replace(",", "."));
								versionZone.bounds.height = float.Parse(button["size"]["height"].Value.Replace(",", "."));
								
								try {
									// If GetEnum throws, the zone type becomes NORMAL.
									versionZone.type = MHBannerVersionZone.Type.GetEnum(button["type"].Value);
								}catch(System.Exception){ //Optional
									versionZone.type = MHBannerVersionZone.Type.NORMAL;
								}

								try {
									versionZone.clickable = button["clickable"].AsInt==1?true:false;
								}catch(System.Exception){ //Optional
								}
								try {
									// A blank image name marks the zone as already downloaded, so
									// nothing waits for an image that does not exist.
									versionZone.image_normal = button["image_normal"].Value.Trim();
									if (versionZone.image_normal != string.Empty) {
										versionZone.image_normal = "https:" + root["data"]["baseUrls"][0].Value + versionZone.image_normal;
										var urli = versionZone.image_normal;
										var fileHashi = XPromoUtils.Md5(urli);
										
										imageManager.Download(urli, fileHashi, () => { //On Logo Load
											versionZone.downloaded_normal = true;
										});
										
										versionZone.image_normal = imageManager.expandImageHash(fileHashi);
									}else{
										versionZone.downloaded_normal = true;
									}
								}catch(System.Exception){ //Optional
								}
								try {
									versionZone.image_pressed = button["image_pressed"].Value.Trim();
									if (versionZone.image_pressed != string.Empty) {
										versionZone.image_pressed = "https:" + root["data"]["baseUrls"][0].Value + versionZone.image_pressed;
										var urli = versionZone.image_pressed;
										var fileHashi = XPromoUtils.Md5(urli);
										
										imageManager.Download(urli, fileHashi, () => { //On Logo Load
											versionZone.downloaded_pressed = true;
										});
										
										versionZone.image_pressed = imageManager.expandImageHash(fileHashi);
									}else{
										versionZone.downloaded_pressed = true;
									}
								}catch(System.Exception){ //Optional
								}
								try {
									versionZone.text = this.UnEscapeString(button["text"].Value);
								}catch(System.Exception){ //Optional
								}
								try {
									versionZone.other_text = this.UnEscapeString(button["other_text"].Value);
								}catch(System.Exception){ //Optional
								}

								try{
									if(versionZone.type != MHBannerVersionZone.Type.BUTTON){ // The server color response is not mapped to the ios colors. The color not present on the ios enums!
										versionZone.color = button["color"].Value;
									}

								}catch(System.Exception){ //Optional
								}
								try {
									versionZone.fontSize = float.Parse(button["fontSize"].Value.Replace(",", ".")); //In case the phone language is set to Hungarian it saves the numbers with "," instead of "."
								}catch(System.Exception){ //Optional
								}
								// A non-blank zone value for url, ios_app_id or bundle_id
								// overrides the banner-level value; a blank one inherits it.
								versionZone.url = button["url"].Value.Trim() == string.Empty? banner.url :
									button["url"].Value.Trim();
								versionZone.ios_app_id = button["ios_app_id"].Value.Trim() == string.Empty? banner.ios_app_id :
									button["ios_app_id"].Value.Trim();
								versionZone.bundle_id = button["bundle_id"].Value.Trim() == string.Empty? banner.bundle_id :
									button["bundle_id"].Value.Trim();

								versionZone.closeModal = button["close_modal"].AsInt==1?true:false;

								version.zones.Add(versionZone);
							} //End BBUTTONS Loop

							// Each non-empty package id is registered as a sale offer for its
							// paying status, current and old ids alike, before the load is known
							// to succeed.
							var packs = bVersionData["packages"];
							version.packNonPayer = packs["nonpayer"].Value;
							version.packRegular = packs["regular"].Value;
							version.packDolphin = packs["dolphin"].Value;
							
							version.oldPackNonPayer = packs["nonpayer_old"].Value;
							version.oldPackRegular = packs["regular_old"].Value;
							version.oldPackDolphin = packs["dolphin_old"].Value;
							
							if(version.packNonPayer != string.Empty) {
								DRADAFEN.DefaultMagicPackages.Instance.AddXpromoPackage(version.packNonPayer, DRADAFEN.PayingStatus.nonPayer, DRADAFEN.OfferType.sale, new List<ShopType>(){DRADAFEN.ShopType.sale});
							}
							if(version.packRegular != string.Empty) {
								DRADAFEN.DefaultMagicPackages.Instance.AddXpromoPackage(version.packRegular, DRADAFEN.PayingStatus.regular, DRADAFEN.OfferType.sale, new List<ShopType>(){DRADAFEN.ShopType.sale});
							}
							if(version.packDolphin != string.Empty) {
								DRADAFEN.DefaultMagicPackages.Instance.AddXpromoPackage(version.packDolphin, DRADAFEN.PayingStatus.dolphin, DRADAFEN.OfferType.sale, new List<ShopType>(){DRADAFEN.ShopType.sale});
							}
							
							if(version.oldPackNonPayer != string.Empty) {
								DRADAFEN.DefaultMagicPackages.Instance.AddXpromoPackage(version.oldPackNonPayer, DRADAFEN.PayingStatus.nonPayer, DRADAFEN.OfferType.sale, new List<ShopType>(){DRADAFEN.ShopType.sale});
							}
							if(version.oldPackRegular != string.Empty) {
								DRADAFEN.DefaultMagicPackages.Instance.AddXpromoPackage(version.oldPackRegular, DRADAFEN.PayingStatus.regular, DRADAFEN.OfferType.sale, new List<ShopType>(){DRADAFEN.ShopType.sale});
							}
							if(version.oldPackDolphin != string.Empty) {
								DRADAFEN.DefaultMagicPackages.Instance.AddXpromoPackage(version.oldPackDolphin, DRADAFEN.PayingStatus.dolphin, DRADAFEN.OfferType.sale, new List<ShopType>(){DRADAFEN.ShopType.sale});
							}
							
							
							if (banner is MHBanner) {
								((MHBanner)banner).AddVersion(version);
							}
                            
						} //End BVERSIONS Loop
						
						var conditions = bData["conditions"];
						// Yields null when the node has neither an OR nor an AND key.
						banner.condition = conditionsToModel(conditions);

						var placeholders = bData["placeholders"];
						RalraLio.PlacementZone pZone = null;
						// Each known zone gets the same banner instance. Unknown zones are logged
						// and skipped, so a banner with no valid zone appears only in bannerList.
						for (int j = 0; j < placeholders.Count; j++) { //PLACEHOLDERS Loop
							try {
								pZone = RalraLio.PlacementZone.GetEnum(placeholders[j].Value);
								if (pZone == null) { 
									throw new XPromoException("Unknown placementZone '"+placeholders[j].Value+"'");
								}
							}catch(System.Exception ex){
								Logger.Info("MHXP: Error! " + ex.Message);
								continue;
							}
							BannerGroup bg;
							if (!tmpBanners.ContainsKey(pZone)) {
								bg = new BannerGroup(pZone);
								tmpBanners.Add (pZone, bg);
							}else{
								bg = tmpBanners[pZone];
							}
							bg.Add(banner);
						} //End PLACEHOLDERS Loop
						bannerList.Add (banner);
					}catch(System.Exception e){
                        Logger.Error("MHXP: Error at banner " + i);
						Debug.LogException(e);
					}
				} //End BANNERS Loop

				try {
					// If reading the hash throws, an empty hash is stored instead.
					MHPlayerPrefs.SetPref("mhxp_req_hash", root["hash"].Value);
				}catch(System.Exception e) {
					MHPlayerPrefs.SetPref("mhxp_req_hash", string.Empty);
					Debug.LogException(e);
				}
			}catch(System.Exception e){ //There must be an error within the contents or it's a wrong version - keeping old one;
				Logger.Error("MHXP: Error!");
				Debug.LogException(e);
				return false;
			}
			// Cleanup runs only for network payloads, so loading from the cache never deletes
			// images.
			if (fromRequest) {
				imageManager.cleanup();
			}
			return true;
		}
		
		/// <summary>
		/// When both keys are present, OR takes precedence. Any exception is logged and yields
		/// null.
		/// </summary>
		private Condition conditionsToModel(JSONNode conditionObject) {
            try {
                if (conditionObject[Condition.Operation.OR.ToString()] != null) {
                    return processCondition(conditionObject, Condition.Operation.OR);
                } else if (conditionObject[Condition.Operation.AND.ToString()] != null) {
                    return processCondition(conditionObject, Condition.Operation.AND);
                }
            }
            catch (System.Exception e) {
                Logger.Error("MHXP Condition processing failure: " + e.Message);
                Debug.LogException(e);
            }
            return null;
		}

        /// <summary>
        /// Each array element becomes either a nested child Condition, built recursively through
        /// conditionsToModel, or a ConditionParam. condition.type reflects the last element
        /// processed. A param whose lookup throws is still added, with only the fields set before
        /// the exception.
        /// </summary>
        private Condition processCondition(JSONNode conditionObject, Condition.Operation operatorType)
        {
            var condition = new Condition();
            condition.op = operatorType;

            var conArray = conditionObject[operatorType.ToString()];
            for (var i = 0; i < conArray.Count; i++)
            {
                // The parameter variable is reused for the current array element.
                conditionObject = conArray[i];
                if (conditionObject[Condition.Operation.OR.ToString()] != null || conditionObject[Condition.Operation.AND.ToString()] != null)
                {
                    condition.type = Condition.Type.OPERATOR;
                    condition.conditions.Add(conditionsToModel(conditionObject));
                }
                else
                {
                    var condParam = new ConditionParam();
                    try
                    {
                        condParam.name = RalraLio.Param.GetEnum(conditionObject["param"].Value);
                        condParam.op = ConditionParam.Operation.GetEnum(conditionObject["op"].Value);
                        condParam.value = conditionObject["val"].Value;
                        condition.type = Condition.Type.PARAM;
                    }
                    catch (System.Exception)
                    {
                        Logger.Info("MHXP: Missing param '"+conditionObject["param"].Value+"')");
                    }
                    condition.conditionParams.Add(condParam); 
                }
            }
            return condition;
        }
		
		/// <summary>
		/// Removes the unnecessary escape - backslashes from a string. Ex: some\'s text -> some's text
		/// </summary>
		private string UnEscapeString(string input) {
			// Null and empty strings are returned unchanged.
			if (string.IsNullOrEmpty(input)) {
				return input;
			}
			try {
				input = input.Replace("\\'", "'");
			}catch(System.Exception e) {
				Logger.Warn ("Cound not unescape string " + input + ". " + e.Message);
			}
			return input;
		}
		
		/// <summary>
		/// Gets the current screen orientation
		/// </summary>
		public static MHBannerVersion.Orientation GetOrientation() {
			// Returns ANY off mobile platforms and for orientations other than the four portrait
			// and landscape values.
			var orient = MHBannerVersion.Orientation.ANY;
			if (Application.isMobilePlatform) {
				
				switch (Screen.orientation) {
				case ScreenOrientation.Portrait:
				case ScreenOrientation.PortraitUpsideDown:
					orient = MHBannerVersion.Orientation.PORTRAIT;
					break;
				case ScreenOrientation.LandscapeLeft:
				case ScreenOrientation.LandscapeRight:
					orient = MHBannerVersion.Orientation.LANDSCAPE;
					break;
				default:
					Debug.LogWarning ("Unknown orientation " + Screen.orientation.ToString());
					break;
				}
				
			}else{
				Debug.LogWarning ("GetOrientation works only on mobile.");
			}
			return orient;
		}
		
		
		/// <summary>
		/// weights holds cumulative totals parallel to banners. weightsSum equals the last entry,
		/// or 0 when the list is empty.
		/// </summary>
		public struct BannerWeights {
			public List<Banner> banners;
			public List<int> weights;
			public int weightsSum;
			
			public BannerWeights(List<Banner> banners, List<int> weights, int weightsSum){
				this.banners = banners;
				this.weights = weights;
				this.weightsSum = weightsSum;
			}
		}
		
	}
	
}
