/*
 * Lists read-along phases: not ready, ready, reading, or paused.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Reader
{
    public enum ReadAlongState
    {
        NotReady,
        Ready,
        Reading,
        Paused
    }
}
