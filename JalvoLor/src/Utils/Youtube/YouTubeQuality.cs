/*
 * Lists the three video qualities that can be chosen for YouTube.
 */
namespace JalvoLor.Utils.Youtube
{
    public enum YouTubeQuality
    {
        Quality480P,
        Quality720P,
        Quality1080P
    }
}
