using System;
using System.IO;
using System.Threading;
using IxneVia.Client.CommonUtils.Logging;
using NAudio.Wave;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// Plays short sounds held in memory (the settings' sound check, a skin's loaded sound) on a
    /// thread of their own, so the caller is not held up while they play.
    /// </summary>
    public class SoundManager
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public enum AudioFormat
        {
            Mp3,
            Wav
        }

        /// <summary>Plays MP3 bytes at full volume on the default playback device.</summary>
        public void PlayMp3SoundBytesFromNewThread(byte[] i_SoundBytes)
        {
            PlaySoundBytesFromNewThread(i_SoundBytes, 1f, null, AudioFormat.Mp3);
        }

        /// <summary>
        /// Plays the bytes at the volume (0.0 to 1.0) on the playback device whose key is given
        /// ("2 - Speakers": the device's number, then its name); a missing key is the default device.
        /// </summary>
        public void PlaySoundBytesFromNewThread(byte[] i_SoundBytes, float i_Volume, string i_DeviceKey, AudioFormat i_Format)
        {
            if (i_SoundBytes == null || i_SoundBytes.Length == 0)
            {
                return;
            }

            Thread thread = new Thread(() => play(i_SoundBytes, i_Volume, GetDeviceNumber(i_DeviceKey), i_Format))
            {
                IsBackground = true,
                Name = "SoundManager"
            };
            thread.Start();
        }

        /// <summary>
        /// The device number at the start of a playback device's key; -1, the default device,
        /// when the key holds none.
        /// </summary>
        public static int GetDeviceNumber(string i_DeviceKey)
        {
            int separator = i_DeviceKey?.IndexOf(" - ", StringComparison.Ordinal) ?? -1;
            int deviceNumber;
            if (separator > 0 && int.TryParse(i_DeviceKey.Substring(0, separator), out deviceNumber) && deviceNumber >= 0)
            {
                return deviceNumber;
            }
            return -1;
        }

        private static void play(byte[] i_SoundBytes, float i_Volume, int i_DeviceNumber, AudioFormat i_Format)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(i_SoundBytes))
                using (WaveStream reader = i_Format == AudioFormat.Mp3 ? (WaveStream)new Mp3FileReader(stream) : new WaveFileReader(stream))
                using (WaveOutEvent output = new WaveOutEvent { DeviceNumber = i_DeviceNumber })
                {
                    output.Init(reader);
                    output.Volume = Math.Max(0f, Math.Min(1f, i_Volume));
                    output.Play();
                    while (output.PlaybackState == PlaybackState.Playing)
                    {
                        Thread.Sleep(50);
                    }
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to play sound", ex);
            }
        }
    }
}
