using System;
using TORVALIX.Mirevex.Audio;
using TORVALIX.Data.Documents.ReadingList;
using TORVALIX.Data.Documents.Access;
using TORVALIX.Data.Documents.Layout;
using TORVALIX.Data.Documents.Search;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    /// <summary>
    /// Holders must call Dispose when done; others learn of it through Disposing.
    /// </summary>
    public interface IDocumentSource : IDisposable
    {
        event EventHandler Disposing;
        string Filename { get; }
        IDocumentAccess DocumentAccess { get; }
        DocumentSettings DocumentSettings { get; }
    }
}
