/// <summary>
/// Which tutorial page an FTUESlide is; set on each slide of the tutorial view and carried by the
/// slide opened/closed events.
/// </summary>
public enum FTUESlideType
{
	Intro,
	Tournament,
	Scoring,
	Magic,
	Play
}
