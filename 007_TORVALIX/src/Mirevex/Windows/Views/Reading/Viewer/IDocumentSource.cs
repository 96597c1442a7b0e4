/*
 * Describes a disposable opened document, giving its file name, access object and settings, plus a
 * Disposing event that listeners can subscribe to.
 */
using System;
using TORVALIX.Data.Documents.Access;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    public interface IDocumentSource : IDisposable
    {
        event EventHandler Disposing;
        string Filename { get; }
        IDocumentAccess DocumentAccess { get; }
        DocumentSettings DocumentSettings { get; }
    }
}
