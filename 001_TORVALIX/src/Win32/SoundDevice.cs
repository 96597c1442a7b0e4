using System;
using System.Runtime.InteropServices;

namespace TORVALIX.Win32
{
    /// <summary>
    /// Mutes and sets the level of a sound output device through winmm. Volume runs from 0 to
    /// 65535 and is applied to both channels.
    /// </summary>
    public class SoundDevice
    {
        private readonly DeviceTypes _deviceType;
        private ushort _volumeBeforeMute;
        private bool _isMuted;

        /// <summary>
        /// A device of the given kind; the first device of that kind is used.
        /// </summary>
        public SoundDevice(DeviceTypes deviceType)
        {
            _deviceType = deviceType;
        }

        /// <summary>
        /// The device's level (left channel), 0 to 65535. Setting it sets both channels.
        /// </summary>
        public ushort Volume
        {
            get
            {
                uint volume;
                if (waveOutGetVolume(IntPtr.Zero, out volume) != 0)
                {
                    return 0;
                }
                return (ushort)(volume & 0xFFFF);
            }
            set
            {
                waveOutSetVolume(IntPtr.Zero, ((uint)value << 16) | value);
            }
        }

        /// <summary>
        /// Silences the device, keeping its level for UnMute.
        /// </summary>
        public void Mute()
        {
            if (!_isMuted)
            {
                _volumeBeforeMute = Volume;
                _isMuted = true;
            }
            Volume = 0;
        }

        /// <summary>
        /// Gives back the level the device had before Mute.
        /// </summary>
        public void UnMute()
        {
            if (_isMuted)
            {
                _isMuted = false;
                Volume = _volumeBeforeMute;
            }
        }

        [DllImport("winmm.dll")]
        private static extern int waveOutGetVolume(IntPtr hwo, out uint dwVolume);

        [DllImport("winmm.dll")]
        private static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);
    }
}
