/*
 * Wraps NAudio readers in a WaveChannel32 and feeds it to a WaveOut device. Open creates the
 * device if needed, builds the reader chain for the stream or path and initialises the device, and
 * Play starts it. After Pause, which records the position and disposes everything, the next Play
 * reopens the same stream or path and seeks back before playing. TimePosition, HasOpenStream and
 * HasFinishedPlay read the MP3 reader.
 */
using System;
using System.IO;
using NAudio.Wave;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Reader
{
    /// <summary>
    /// Plays MP3 from a stream, or MP3 or WAV from a path, through WaveOut. Pause releases the
    /// device and readers; Play rebuilds them from the kept stream or path.
    /// </summary>
    public class AudioStreamPlayer
    {
        private IWavePlayer _playbackDevice;
        private Mp3FileReader _mp3WaveStream;
        private WaveChannel32 _inputStream;
        private Stream _currentMediaStream;
        private string _currentMediaPath;
        /// <summary>
        /// Milliseconds recorded by Pause, already moved back 250 ms; Play applies it only while
        /// _resumingFromPause is set.
        /// </summary>
        private long _pausedTimePosition;
        /// <summary>
        /// Set by Pause and cleared by each Open, so Play reopens only once after each pause.
        /// </summary>
        private bool _resumingFromPause;

        public void Open(Stream mediaStream) {
            _resumingFromPause = false;
            // The stream is rewound before reading because the same stream is read again when
            // resuming after a pause.
            mediaStream.Position = 0;
            EnsureDeviceCreated();
            CreateInputStream(mediaStream);
            _playbackDevice.Init(_inputStream);
            _currentMediaStream = mediaStream;
        }

        public void Open(string mediaPath) {
            _resumingFromPause = false;
            // Clearing the stream makes a later resume reopen this path instead.
            _currentMediaStream = null;
            _currentMediaPath = mediaPath;
            EnsureDeviceCreated();
            CreateInputStream(mediaPath);
            _playbackDevice.Init(_inputStream);
        }

        private void CreateInputStream(Stream inStream)
        {
            // Old readers are disposed before new ones replace them, and the MP3 reader goes
            // before the WaveChannel32 that wraps it.
            if ( _mp3WaveStream != null ) {
                _mp3WaveStream.Dispose();
                _mp3WaveStream = null;
            }
            _mp3WaveStream = new Mp3FileReader(inStream);

            if (_inputStream != null) {
                _inputStream.Dispose();
                _inputStream = null;
            }
            _inputStream = new WaveChannel32(_mp3WaveStream);
        }

        private void CreateInputStream(string path) {
            // The extension check ignores case, so song.Mp3 counts as MP3; any other extension
            // throws InvalidOperationException.
            if (path.ToUpper().EndsWith(".WAV"))
            {
                _inputStream = OpenWavStream(path);
            }
            else if (path.ToUpper().EndsWith(".MP3"))
            {
                _inputStream = OpenMp3Stream(path);
            }
            else {
                throw new InvalidOperationException("Unsupported audio file type.");
            }
        }

        private static WaveChannel32 OpenWavStream(string path) {

            WaveStream readerStream = new WaveFileReader(path);
            // Non-PCM WAV data is converted to PCM and then wrapped in BlockAlignReductionStream
            // before WaveChannel32 takes it.
            if (readerStream.WaveFormat.Encoding != WaveFormatEncoding.Pcm) {
                readerStream = WaveFormatConversionStream.CreatePcmStream(readerStream);
                readerStream = new BlockAlignReductionStream(readerStream);
            }
            var inputStream = new WaveChannel32(readerStream);
            return inputStream;
        }

        private WaveChannel32 OpenMp3Stream(string path)
        {
            // Only this path and the stream path set _mp3WaveStream, which TimePosition and
            // HasFinishedPlay use.
            _mp3WaveStream = new Mp3FileReader(path);
            return new WaveChannel32(_mp3WaveStream);
        }

        public void Play() {
            if (_resumingFromPause) {
                if (_currentMediaStream != null)
                    Open(_currentMediaStream);
                else
                    Open(_currentMediaPath);
                // MP3 input restores the position through the reader, and WAV input through the
                // channel stream.
                if (_mp3WaveStream != null)
                    TimePosition = _pausedTimePosition;
                else
                    _inputStream.CurrentTime = TimeSpan.FromMilliseconds(_pausedTimePosition);
            }
            _playbackDevice.Play();
        }

        public void Pause() {
            if (_playbackDevice == null)
                return;
            _playbackDevice.Stop();
            _resumingFromPause = true;
            // Example: paused at 10,000 ms, the value kept is 9,750, so resuming replays the last
            // quarter second. Cleanup then frees the device and the readers.
            _pausedTimePosition = (_mp3WaveStream != null ? TimePosition : (long)_inputStream.CurrentTime.TotalMilliseconds) - 250;
            Cleanup();
        }

        /// <summary>
        /// Keeps the device and readers and leaves the resume flag as it is.
        /// </summary>
        public void Stop() {
            if ( _playbackDevice != null)
                _playbackDevice.Stop();

        }

        public bool HasOpenStream {
            get { return _mp3WaveStream != null; }
        }

        public long TimePosition {
            get {
                return (long)_mp3WaveStream.CurrentTime.TotalMilliseconds;
            }
            set {
                _mp3WaveStream.CurrentTime = TimeSpan.FromMilliseconds(value);
            }
        }

        public bool HasFinishedPlay() {
            // True once the MP3 reader's byte position reaches its length.
            return _mp3WaveStream.Position >= _mp3WaveStream.Length;
        }

        private void EnsureDeviceCreated() {
            if (_playbackDevice == null)
            {
                CreateDevice();
            }
        }

        /// <summary>
        /// After Cleanup, only a Play that follows a Pause rebuilds the chain; otherwise Open must
        /// run first.
        /// </summary>
        public void Cleanup() {
            if (_playbackDevice != null)
            {
                _playbackDevice.Dispose();
                _playbackDevice = null;
            }
            if (_mp3WaveStream != null)
            {
                _mp3WaveStream.Dispose();
                _mp3WaveStream = null;
            }
            if (_inputStream != null)
            {
                _inputStream.Dispose();
                _inputStream = null;
            }
        }

        private void CreateDevice()
        {
            // Disposes any existing device before creating a new WaveOut; EnsureDeviceCreated
            // calls this only when there is none.
            if (_playbackDevice != null) {
                _playbackDevice.Dispose();
                _playbackDevice = null;
            }

            _playbackDevice = new WaveOut();
        }
    }
}
