/// <summary>
/// The project codes of the game family. ConfigMain.projectCode names the running game; its
/// lower-case name is the game's path on the backend and a suffix of skin slugs.
/// </summary>
public class ProjectList
{
    public enum ProjectCode
    {
        CHA1, CAT1, DLS1, TOW1, BIS1,
        HTChineseGoogle, HTSCN, HTSPHIPP
    }
}
