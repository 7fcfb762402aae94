/*
 * Declares two avatar details, Country and PhotoUrl, as enum values 0 and 1.
 */
namespace AlraVex
{
    public enum AvatarInfo
    {
        Country,
        PhotoUrl
    }
}
