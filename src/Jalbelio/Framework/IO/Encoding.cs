/*
 * Two encoding choices: Json at 0 and Binary at 1.
 */
namespace Jalbelio.Framework.IO
{
    public enum Encoding
    {
        Json,
        Binary
    }
}
