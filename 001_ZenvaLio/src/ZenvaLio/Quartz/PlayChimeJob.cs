/*
 * Quartz job that plays an hourly or half-hourly chime. It reads the job's name and the Chime
 * stored under "page", and lets a fire through only at the matching minute and at a listed time.
 * It then plays an mp3 or wav named after the job and the hour, on the WPF dispatcher.
 */
using ZenvaLio.model;
using Quartz;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using elteNia.util;

namespace ZenvaLio.Quartz
{
    internal class PlayChimeJob : IJob
    {
        /// <summary>
        /// 报时播放器，放在字段里以免播放中被回收
        /// </summary>
        private static MediaPlayer mediaPlayer;

        public async Task Execute(IJobExecutionContext context)
        {
            string name = context.JobDetail.Key.Name;
            Chime chime = context.JobDetail.JobDataMap.Get("page") as Chime;
            try
            {
                Console.WriteLine(name);
                int hour = DateTime.Now.Hour;
                int minute = DateTime.Now.Minute;
                // Names ending "_f" pass only at minute 30 and all others only at minute 0, so a
                // 09:30 fire of job "a" returns here.
                if (name.EndsWith("_f"))
                {
                    if (minute != 30)
                        return;
                }
                else if (minute != 0)
                    return;
                string timeStr = DateTime.Now.ToString("HH:mm");
                // A blank chime.time allows every slot; otherwise it is matched as a substring, so
                // "08:00,12:30" lets 12:30 through. A null chime throws here, and the catch only
                // logs it.
                if (!string.IsNullOrWhiteSpace(chime.time) && !chime.time.Contains(timeStr))
                    return;
                // The hour is not zero-padded: job "a_f" at 09:30 looks for chime\a_f_9.mp3, then
                // a_f_9.wav, and stays silent if neither exists.
                string path = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, string.Format("chime\\{0}_{1}.mp3", name, hour));
                if (!File.Exists(path))
                    path = Path.Combine(Aliyun.OSS.Samples.Config.commonApplicationData, string.Format("chime\\{0}_{1}.wav", name, hour));
                if (!File.Exists(path))
                    return;
                // Quartz runs jobs on worker threads, so the player is driven through the WPF dispatcher.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    mediaPlayer = new MediaPlayer();
                    mediaPlayer.Open(new Uri(path));
                    mediaPlayer.Play();
                }));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
