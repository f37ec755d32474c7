/*
 * Enumerates four playback states, with Play as the zero default.
 */
using System.Windows.Media.Animation;

namespace sing_broadcast.Model
{
    public enum MusicStatusEnum
    {
        Play,
        Pause,
        Stop,
        Prapare
    }
}
