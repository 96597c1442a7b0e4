using System;
using System.Collections.Generic;
using System.IO;

namespace TORVALIX.Data.Documents.Rendering
{
    /// <summary>
    /// Read-along audio of a book: timings per page and the audio streams.
    /// </summary>
    public interface IAudioExtensions
    {
        /// <summary>
        /// True when the book's audio loaded.
        /// </summary>
        bool HasAudio { get; }

        /// <summary>
        /// Audio timings by page index.
        /// </summary>
        IDictionary<int, AudioPageSync> AudioSync { get; }

        /// <summary>
        /// Why the audio did not load, or null.
        /// </summary>
        Exception AudioLoadError { get; }

        /// <summary>
        /// Opens one of the book's audio streams by name.
        /// </summary>
        Stream GetAudioStream(string streamName);
    }
}
