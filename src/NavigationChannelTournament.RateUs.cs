/// <summary>
/// The rate-us modal's answer.
/// </summary>
public partial class NavigationChannelTournament
{
	/// <summary>
	/// Carries which rate-us modal was shown and whether its yes answer was pressed; both fields
	/// are public and writable.
	/// </summary>
	public class RateUsTracking : NavigationChannelTournament
	{
		public RateHelper.RateModalType modalType;
		public bool pressedYes;

		public RateUsTracking(RateHelper.RateModalType modalType, bool pressedYes)
		{
			this.modalType = modalType;
			this.pressedYes = pressedYes;
		}
	}
}
