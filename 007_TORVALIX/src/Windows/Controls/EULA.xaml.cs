/*
 * Shows the license agreement as a modal dialog built from an RTF file chosen by the user's UI
 * culture. ShowEULA creates the dialog and calls Show. Show picks the file path and loads the
 * document, opens the dialog unless the path is empty, then closes the window. Accepting stores
 * the acceptance in user settings before closing. Closing without acceptance alerts the user and
 * shuts the application down. Print renders a fresh copy of the document to a printer chosen
 * through the print dialog.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using System.Printing;
using System.Windows.Xps;
using TORVALIX.Configuration;
using TORVALIX.Globalization;
using System.Windows.Controls;

using Microsoft.Win32;

namespace TORVALIX.Windows.Controls
{
    public partial class EULA : DialogBase
    {
        private string eulaFilePath;

        public static void ShowEULA()
        {
            EULA eula = new EULA();
            eula.Visibility = Visibility.Visible;
            eula.Show();
        }

        #region public methods

        public EULA()
        {
            InitializeComponent();
            if (Platform.Instance.SupportsDualScreen)
            {
                EULAGrid.MaxWidth = 600;
                EULAGrid.Width = 600;
            }

            this.Print.Click += (sender,e) => { this.PrintEula(); };
            this.Accept.Click += (sender, e) =>
            {
                // The flag is stored before closing because OnClosed reads it to decide whether to
                // shut the application down.
                UserSettings.Instance.EULAAccepted = true;

                CloseWindow();
            };

            // this only occurs when the EULA viewer has the focus
            this.EulaViewer.PreviewKeyDown += new KeyEventHandler(OnEulaViewerKeyDown);               
        }

        public override bool SetInitialFocus()
        {
            return this.EulaViewer.Focus();
        }

        protected override void OnClosed(EventArgs e)
        {
            if (!UserSettings.Instance.EULAAccepted)
            {
                 (Application.Current as IMirevexApplication).Alert("eula_declined".GetLocalizedStringResource());
                 Application.Current.Shutdown();
            }  
        }
        #endregion
        #region event handlers
        private void OnEulaViewerKeyDown(object sender, KeyEventArgs e)
        {
            // Tab inside the viewer moves focus straight to Print. It is marked handled so the
            // viewer does not also act on it.
            if (e.Key == Key.Tab)
            {
                this.Print.Focus();
                e.Handled = true;
            }
        }
        #endregion

        #region private methods

        private void Show()
        {
            try
            {
                SelectCompatibleEULA();

                // An empty path returns at once, so neither ShowDialog nor CloseWindow runs.
                if (String.IsNullOrEmpty(eulaFilePath))
                    return;

                // ShowDialog blocks until the dialog closes. Any exception from selection, loading
                // or display is swallowed, and CloseWindow still runs.
                this.ShowDialog();
            }
            catch (Exception)
            {
            }
            this.CloseWindow();
        }

        public void CloseWindow()
        {
            Close(false);
        }

        private void SelectCompatibleEULA()
        {
            string path = Directories.Startup + @"/EULA/";
            string filename = Platform.Instance.EULAfilename;

            // A * in the configured name stands for the culture. For culture de-AT and a name like
            // EULA_*.rtf, the candidates are tried in order: EULA_de-AT.rtf, then EULA_de.rtf,
            // then EULA_en.rtf.
            if (filename.Contains("*"))
            {
                var cultureName = UserSettings.Instance.UICulture;

                eulaFilePath = path + filename.Replace("*", cultureName);

                if(!File.Exists(eulaFilePath))
                {
                    // The first two characters are taken as the language, so a culture name
                    // shorter than two characters throws.
                    var languageName = cultureName.Substring(0, 2);

                    eulaFilePath = path + filename.Replace("*", languageName);
                }

                if (!File.Exists(eulaFilePath))
                {
                    // The English path is kept even if that file is missing too. The check below
                    // then skips loading, and the viewer stays empty.
                    eulaFilePath = path + filename.Replace("*", "en");
                }
            }
            else
            {
                eulaFilePath = path + filename;
            }

            if (File.Exists(eulaFilePath))
            {
                EulaViewer.Document = CreateEulaFlowDocument();
            }
        }

        private FlowDocument CreateEulaFlowDocument()
        {
            FlowDocument eulaFlowDocument = new FlowDocument();

            System.IO.FileStream fs = new System.IO.FileStream(eulaFilePath, System.IO.FileMode.Open,System.IO.FileAccess.Read);

            TextRange textRange = new TextRange(eulaFlowDocument.ContentStart, eulaFlowDocument.ContentEnd);
            // The file's bytes are read as RTF into the whole range of the new, empty document.
            textRange.Load(fs 
            , DataFormats.Rtf);

            return eulaFlowDocument;
        }

        private void PrintEula()
        {
            PrintDocumentImageableArea rect = null;

            // Passing a null area by reference opens the system print dialog. If the user cancels,
            // the writer comes back null and nothing prints.
            XpsDocumentWriter xpsdw = PrintQueue.CreateXpsDocumentWriter(ref rect);
            if (xpsdw != null && rect != null)
            {
                // A new document is built for printing rather than reusing the viewer's, so page
                // size and padding set here do not touch the on-screen copy.
                FlowDocument flowDocument = CreateEulaFlowDocument();
                DocumentPaginator paginator = ((IDocumentPaginatorSource)flowDocument).DocumentPaginator;
                paginator.PageSize = new Size(rect.MediaSizeWidth, rect.MediaSizeHeight);
                // 72 device-independent units equal three quarters of an inch at 96 per inch. An
                // infinite column width keeps each page to a single column.
                flowDocument.PagePadding = new Thickness(72);
                flowDocument.ColumnWidth = Double.PositiveInfinity;

                xpsdw.Write(paginator);
            }
        }
        #endregion

    }
}
