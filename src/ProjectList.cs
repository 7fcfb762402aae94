/// <summary>
/// The projects built from this code base; ConfigMain names the current one.
/// </summary>
public class ProjectList
{
    public enum ProjectCode
    {
        CHA1,
        TOW1,
        BIS1,
        HTChineseGoogle,
        HTSCN,
        HTSPHIPP
    }
}
