/// <summary>
/// The bottom of the navigation stack: its node is resumed when everything above it closed.
/// </summary>
public class RootScreen : MHScreen
{
	public RootScreen(bool metaScreen) : base(metaScreen)
	{
	}
}
