using static Jalbelio.Events.ModalChannel;
using Jalbelio.TelvoZo;
/// <summary>
/// Variant of SplashScreenLoaderModal whose progress bar starts at a higher value
/// </summary>
public class SplashScreenLoaderModalTower : SplashScreenLoaderModal
{
    public override void AtModalAttach(AtModalAttach e)
    {
        // Set before the base attach so any progress update it triggers already uses the higher
        // floor.
        minSliderValue = 0.55f;
        base.AtModalAttach(e);

        if (progressBar != null)
        {
            progressBar.value = minSliderValue;
        }
    }
}
