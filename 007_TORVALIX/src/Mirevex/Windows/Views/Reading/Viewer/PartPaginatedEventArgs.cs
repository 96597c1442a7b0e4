/*
 * Event data that carries a part index, set once in the constructor and read-only afterwards.
 */
using System;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    public class PartPaginatedEventArgs : EventArgs
    {
        public PartPaginatedEventArgs(int partIndex)
        {
            PartIndex = partIndex;
        }


        public int PartIndex { get; private set; }
    }
}
