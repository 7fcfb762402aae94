/// <summary>
/// Chooses the rewarded-ad provider at app start from the provider_type setting, which defaults to
/// xpromo. The chosen provider registers itself on the event bus in its constructor.
/// </summary>
[System.Serializable] 
public class RewardedAdProviderMHModule : MHModule
{
	public Jalbelio.Framework.Modules.MHModuleProperty provider_type = new Jalbelio.Framework.Modules.MHModuleProperty("provider_type", "xpromo");
	
	private Jalbelio.AdsFree.IRewardedAdProvider provider;
	#region MHModule API

    public override void AtStartApp()
    {
		// Any provider_type other than xpromo throws NotImplementedException during AtStartApp.
		switch(provider_type.AsString)
		{
			case "xpromo":
				provider = new Jalbelio.AdsFree.XPromoRewardedAdProvider();
				break;
			default:
				throw new System.NotImplementedException("Provider " + provider_type.AsString + " not implemented!");
		}
		provider.ToString();
    }

    #endregion
}
