/*
 * Lists the three thumbnail sizes, small to large, for YouTube videos.
 */
namespace JalvoLor.Utils.Youtube
{
    public enum YouTubeThumbnailSize
    {
        Small,
        Medium,
        Large
    }
}
