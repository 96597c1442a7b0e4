/*
 * Event data for a read-along state change, holding both the state before the change and the state
 * after it, both fixed at construction.
 */
using System;
namespace TORVALIX.Mirevex.Windows.Views.Reading.Reader
{
    public class ReadAlongStateChangedEventArgs : EventArgs
    {
        public ReadAlongStateChangedEventArgs(ReadAlongState previousState, ReadAlongState state)
        {
            this.PreviousState = previousState;
            this.State = state;
        }
        public ReadAlongState PreviousState { get; private set; }
        public ReadAlongState State { get; private set; }
    }
}
