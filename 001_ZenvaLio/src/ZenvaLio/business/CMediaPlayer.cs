/*
 * Keeps one WPF MediaPlayer per integer slot, so that separate parts of the app can play, stop and
 * set volume independently. GetInstace creates a slot's player on its first request and returns
 * the same one afterwards, and each player raises Next when its current media finishes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace ZenvaLio.business
{
    /// <summary>
    /// 音乐播放器（按编号各一个实例，0:背景音乐 1:每日任务 2:试听）
    /// </summary>
    public class CMediaPlayer
    {
        /// <summary>
        /// Shared by all callers; it is only touched inside the lock in GetInstace.
        /// </summary>
        private static Dictionary<int, CMediaPlayer> instances = new Dictionary<int, CMediaPlayer>();

        private MediaPlayer player = new MediaPlayer();

        /// <summary>
        /// 一首播放完毕
        /// </summary>
        public event Action Next;

        private CMediaPlayer()
        {
            player.Volume = 1;
            player.MediaEnded += (sender, e) =>
            {
                Next?.Invoke();
            };
        }

        /// <summary>
        /// Any int is accepted as a key; an index not seen before silently creates another player.
        /// </summary>
        public static CMediaPlayer GetInstace(int index)
        {
            lock (instances)
            {
                if (!instances.ContainsKey(index))
                {
                    instances.Add(index, new CMediaPlayer());
                }
                return instances[index];
            }
        }

        /// <summary>
        /// 音量 0-1
        /// </summary>
        public void SetVolume(double volume)
        {
            player.Volume = volume;
        }

        public void PlayLocal(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                // A null or empty path leaves the current playback untouched.
                return;
            }
            // Open replaces whatever the player held, so playing in a slot cuts off its current
            // track.
            player.Open(new Uri(path));
            player.Play();
        }

        public void PlayRemote(string url, string name)
        {
            player.Open(new Uri(url));
            player.Play();
        }

        public void Stop()
        {
            player.Stop();
            // Close releases the media, so playing again needs PlayLocal or PlayRemote to open it
            // anew.
            player.Close();
        }
    }
}
