using System.Windows;
using System.Windows.Controls;
using TORVALIX.Data.Documents.ReadingList;
using TORVALIX.Windows.Audio;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Reader
{
    /// <summary>
    /// The default value is NotReady, since it is listed first (zero).
    /// </summary>
    public enum ReadAlongState
    {
        NotReady,
        Ready,
        Reading,
        Paused
    }
}
