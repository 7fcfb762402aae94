/*
 * Banner whose CanShow always returns true, for any orientation or condition.
 */
namespace CrossPromo
{
    public class MHEmptyBanner : Banner
    {
        public MHEmptyBanner()
        {}

        public override bool CanShow(MHBannerVersion.Orientation orientation)
        {
            return true;
        }
    }
}
