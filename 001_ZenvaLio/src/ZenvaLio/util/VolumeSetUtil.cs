/*
 * Adjusts per-application volume on the default playback device through NAudio audio sessions. The
 * constructor fixes the default multimedia render endpoint. SetVolume(appVolume, otherVolume)
 * takes the system-sounds session volume as a reference, keeps the broadcast app at that level and
 * scales every other live session down. ReSetVolume returns all live sessions to the reference,
 * and SetVolume(volume) changes only the broadcast app. Sessions are matched by window title or
 * process name and skipped when ProcessExists finds no process.
 */
using NAudio.CoreAudioApi;
using System;
using System.Diagnostics;
using System.Linq;

namespace ZenvaLio.util
{
    public class VolumeSetUtil
    {
        MMDevice device;
        public MMDevice Device => device;


        public VolumeSetUtil()
        {
            var deviceEnumerator = new MMDeviceEnumerator();
            // The device is captured once here, so a later change of the default output is not
            // followed.
            device = deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, NAudio.CoreAudioApi.Role.Multimedia);

        }


        //设置指定进程的音量
        public void SetVolume(int appVolume, int otherVolume)
        {
            SessionCollection sessions = device.AudioSessionManager.Sessions;
            if (sessions == null)
                return;
            // 1 is used when no system-sounds session exists; the loop stops at the first one
            // found.
            float systemVol = 1;
            for (int i = 0; i < sessions.Count; i++)
            {
                var session = sessions[i];
                if (session.IsSystemSoundsSession)
                { systemVol = session.SimpleAudioVolume.Volume; break; }
            }

            for (int i = 0; i < sessions.Count; i++)
            {
                var session = sessions[i]; if (session.IsSystemSoundsSession)
                    continue;
                if (ProcessExists(session.GetProcessID))
                {
                    Process p = Process.GetProcessById((int)session.GetProcessID);
                    // Windowless processes have an empty MainWindowTitle, so their process name is
                    // matched instead.
                    string title = p.MainWindowTitle != "" ? p.MainWindowTitle : p.ProcessName;
                    Console.WriteLine(title);
                    // Sessions whose title or name contains either string stay at the reference
                    // level, so only other applications are lowered.
                    if (title.Contains("语音播报系统") || title.Contains("ZenvaLio"))
                    {
                        session.SimpleAudioVolume.Volume = systemVol;
                    }
                    else
                    {
                        // A float times an int stays a float, so dividing by 100 does not
                        // truncate; systemVol 0.8 and otherVolume 25 give 0.8 * 25 / 100 = 0.2.
                        session.SimpleAudioVolume.Volume = systemVol * otherVolume / 100;
                    }

                }
            }
        }
        public void ReSetVolume(int appVolume,int otherVolume)
        { 

            SessionCollection sessions = device.AudioSessionManager.Sessions;
            if (sessions == null)
                return;
            float systemVol = 1;
            for (int i = 0; i < sessions.Count; i++)
            {
                var session = sessions[i];
                if (session.IsSystemSoundsSession)
                { systemVol = session.SimpleAudioVolume.Volume; break; }
            }

            for (int i = 0; i < sessions.Count; i++)
            {
                var session = sessions[i]; if (session.IsSystemSoundsSession)
                    continue;
                if (ProcessExists(session.GetProcessID))
                {
                     // Puts each live non-system session back to the system-sounds level, undoing
                     // the scaling applied by SetVolume.
                     session.SimpleAudioVolume.Volume = systemVol;
                   
                }
            }
        }

        /// <summary>
        /// 判断进程是否存在
        /// 进程不存在时抛出ArgumentException异常
        /// </summary>
        /// <param name="processId"></param>
        bool ProcessExists(uint processId)
        {
            try
            {
                // GetProcessById throws ArgumentException when no process has that id; other
                // exception types are not caught here and propagate.
                Process.GetProcessById((int)processId);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }


        //设置指定进程的音量
        internal void SetVolume(int volume)
        {
            SessionCollection sessions = device.AudioSessionManager.Sessions;
            if (sessions == null)
                return;
            for (int i = 0; i < sessions.Count; i++)
            {
                var session = sessions[i]; if (session.IsSystemSoundsSession)
                    continue;
                if (ProcessExists(session.GetProcessID))
                {
                    Process p = Process.GetProcessById((int)session.GetProcessID);
                    string title = p.MainWindowTitle != "" ? p.MainWindowTitle : p.ProcessName;
                    // Matches the narrower title "语音播报系统V", not the two strings used by the
                    // two-argument SetVolume.
                    if (title.Contains("语音播报系统V"))
                    {
                        // volume is a percentage, so 60 becomes 0.6; the float cast keeps the
                        // fraction.
                        session.SimpleAudioVolume.Volume = ((float)volume) / 100;
                    }
                }
            }
        }

    }
}
