/*
 * Enumerates five playback sources, named as they stand, with 本地 last at value 4.
 */
namespace ZenvaLio.pages
{
    public enum PlayToos
    {
        QQ音乐播放器,
        酷狗,
        酷我,
        网易云音乐,
        本地
    }
}
