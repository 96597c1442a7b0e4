/*
 * Opens one document for the reading viewer. It loads the file's settings, builds the access
 * object from them, and refuses an encrypted XPS document whose ISBN has no stored license. It
 * then subscribes to XpsExtensions events so that old notes are merged into the settings. Dispose
 * reverses this in order: it notifies listeners, unsubscribes, saves the settings, disposes the
 * access object and clears the references.
 */
using System;
using ObvoRa;
using TORVALIX.Data.Documents.Access;
using TORVALIX.Data.Documents.Rendering.Xps;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Error;
using TORVALIX.Messaging;
using Microsoft.Practices.ServiceLocation;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    public sealed class DocumentSource : IDocumentSource, IDisposable, IEventSink<XpsExtensions>
    {

        /// <summary>
        /// Raised when the document is being disposed.
        /// </summary>
        public event EventHandler Disposing;

        private IEventAggregator _eventAggregator;

        public string Filename { get; private set; }

        public IDocumentAccess DocumentAccess { get; private set; }

        public DocumentSettings DocumentSettings { get; private set; }

        public DocumentSource(string filename, string isbn)
        {
            Filename = filename;

            DocumentSettings = DocumentSettings.Load(filename);
            DocumentAccess = DocumentAccessFactory.CreateDocumentAccess(filename, isbn, DocumentSettings);

            // Only XPS access can report encryption, so other access types skip the license check.
            XpsDocumentAccess documentAccess = DocumentAccess as XpsDocumentAccess;
            if (documentAccess != null && documentAccess.IsEncrypted)
            {
                License storedLicense = LicenseStore.Instance.GetStoredLicense(isbn);
                if (storedLicense == null)
                {
                    throw new LicenseMissingException("Need License");
                }
            }

            // Subscribing comes after the license check, so a constructor that throws on a missing
            // license leaves no subscription behind.
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            _eventAggregator.Subscribe<XpsExtensions>(this);
        }

        public void HandleEvent(XpsExtensions xpsExtensions)
        {
            // Settings become null after Dispose, so an event that arrives after that is ignored.
            if (DocumentSettings != null)
            {
                DocumentSettings.MergeOldNotes(xpsExtensions);
            }
        }

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        public override string ToString()
        {
            return Filename;
        }

        private void Dispose(bool disposing)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list. Listeners run before anything is released, so they still see the open
            // document.
            EventHandler disposingHandler = Disposing;
            if (disposingHandler != null)
            {
                disposingHandler(this, EventArgs.Empty);
            }

            _eventAggregator.Unsubscribe<XpsExtensions>(this);

            if (DocumentSettings != null)
            {
                DocumentSettings.Save();
            }

            if (DocumentAccess != null)
            {
                ((IDisposable)DocumentAccess).Dispose();
            }

            DocumentSettings = null;
            DocumentAccess = null;
            Filename = null;
        }

        #endregion
    }
}
