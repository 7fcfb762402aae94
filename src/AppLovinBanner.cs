/// <summary>
/// Banner that can show only when its condition is valid and AppLovin reports a preloaded
/// interstitial; orientation is ignored.
/// </summary>
public class AppLovinBanner : Banner
    {
        public AppLovinBanner()
        : base()
        {}

        public override bool CanShow(CrossPromo.MHBannerVersion.Orientation orientation)
        {
            bool conditionsValid = condition.IsValid();
            conditionsValid = conditionsValid && AppLovin.HasPreloadedInterstitial(null);
            return conditionsValid;
        }
    }
