using Jalbelio.AdMob;
using Jalbelio.AdMob.Rewarded;
using Jalbelio.Events;

namespace CrossPromo
{
	/// <summary>
	/// A cross-promo AdMob banner: showable while it has not expired, its condition holds and the
	/// AdMob manager is there to give the banner data.
	/// </summary>
	public class AdMobBanner : Banner {

		public override bool CanShow(MHBannerVersion.Orientation orientation) {
			if (IsExpired())
				return false;

			bool valid = condition.IsValid();

			bool hasManager = false;
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AdMobManager>>(this, (StickyChannel.ProviderRequestAsync<AdMobManager> e) => {
				hasManager = e.instance != null;
			});

			return valid && hasManager;
		}
	}

	/// <summary>
	/// This works the same as AdMobBanner but checks that an interstitial is loaded.
	/// </summary>
	public class AdMobInterstitial : Banner {

		public override bool CanShow(MHBannerVersion.Orientation orientation) {
			if (IsExpired())
				return false;

			bool valid = condition.IsValid();

			bool hasInterstitial = false;
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AdMobManager>>(this, (StickyChannel.ProviderRequestAsync<AdMobManager> e) => {
				hasInterstitial = e.instance.HasInterstitial();
			});

			return valid && hasInterstitial;
		}
	}

	/// <summary>
	/// This works the same as AdMobBanner but checks that a rewarded video is loaded.
	/// </summary>
	public class AdMobRewarded : Banner {

		public override bool CanShow(MHBannerVersion.Orientation orientation) {
			if (IsExpired())
				return false;

			bool valid = condition.IsValid();

			bool hasRewardedVideo = false;
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AdMobRewardedManager>>(this, (StickyChannel.ProviderRequestAsync<AdMobRewardedManager> e) => {
				hasRewardedVideo = e.instance.HasRewardedVideo();
			});

			return valid && hasRewardedVideo;
		}
	}
}
