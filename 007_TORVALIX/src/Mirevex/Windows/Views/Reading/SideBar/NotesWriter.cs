/*
 * Turns a set of reading annotations into a WPF FlowDocument, then either writes it to a file in a
 * caller-chosen format or sends it to a printer. Save and Print first check the current book's
 * rights, which are captured at construction from the service locator. The check compares the word
 * count of the notes' excerpts with the allowed share of the book's words. On refusal, an alert
 * shows the allowed word count and the call stops. Only after a passing check is CreateContent
 * called to build the document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Media;
using TORVALIX.Data.Documents.Settings;
using Microsoft.Practices.ServiceLocation;
using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;
using TORVALIX.Data.Documents.Access;
using TORVALIX.Windows.Controls;
using System.Windows.Controls;

namespace TORVALIX.Mirevex.Windows.Views.Reading.SideBar
{
    public class NotesWriter
    {
        private const double PixelToPointsRatio = 96.0/72.0;
        
        private enum ExtractionType
        {
            Print,
            Extract
        };

        /// <summary>
        /// Rights are read once here, so later changes to the document source are not seen. The
        /// provider must already be registered and must hold a document source with access data.
        /// </summary>
        public NotesWriter(IEnumerable<AnnotationInfo> notes, string format, string bookTitle)
        {
            var provider = ServiceLocator.Current.GetInstance<DocumentSourceProvider>();
            Rights = provider.DocumentSource.DocumentAccess.Rights;

            Notes = notes;
            Format = format;
            Title = bookTitle;
        }

        private IEnumerable<AnnotationInfo> Notes { get; set; }
        private string Format { get; set; }
        private string Title { get; set; }

        private IRights Rights { get; set; }

        /// <summary>
        /// Saves the notes to the file given.  The format should already have been specified in the constructor.
        /// </summary>
        public void Save(string fileName)
        {
            int allowedPercentage;

            if (!IsAllowedToExtract())
            {
                // Converts the percentage into a word count for the alert, e.g. 5% of 40,000 words
                // gives 2,000; Floor drops any fraction.
                allowedPercentage = (int)Math.Floor(Rights.AllowedPercentage / 100.0 * Rights.BookTotalWords);
                
                MessageDialog.Alert(string.Format(LocalStringExtension.Lookup("reading_view_popup_copy_n_words"), allowedPercentage));
                return;
            }

            var document = CreateContent();
            var text = new TextRange(document.ContentStart, document.ContentEnd);

            // FileMode.Create overwrites an existing file. Format is handed to TextRange.Save as a
            // data format name, and a format the range cannot save makes the call throw.
            using (System.IO.Stream stream = new FileStream(fileName, FileMode.Create))
            {
                text.Save(stream, Format);
                stream.Close();
            }
        }

        /// <summary>
        /// Prints the notes.  Displays a dialog.
        /// </summary>
        public void Print()
        {
            int allowedPercentage;

            if (!IsAllowedToPrint())
            {
                // Same word-count conversion as in Save, but based on the print percentage rather
                // than the copy percentage.
                allowedPercentage = (int)Math.Floor(Rights.AllowedPercentagePrint / 100.0 * Rights.BookTotalWords);

                MessageDialog.Alert(string.Format(LocalStringExtension.Lookup("reading_view_popup_copy_n_words"), allowedPercentage));
                return;
            }

            var document = CreateContent();

            PrintDialog printDialog = new PrintDialog()
                {
                    PageRangeSelection = PageRangeSelection.AllPages
                };
            try
            {
                // Reading the printable area queries the dialog's print queue, which can throw
                // PrintQueueException. The page is sized from that queue before the dialog is
                // shown.
                document.PageHeight = printDialog.PrintableAreaHeight;
                document.PageWidth = printDialog.PrintableAreaWidth;
                document.ColumnGap = 0;
                // Making the column as wide as the printable area keeps the FlowDocument in a
                // single column instead of splitting text across several.
                document.ColumnWidth = printDialog.PrintableAreaWidth;
                document.PagePadding = new System.Windows.Thickness(50);
            }
            catch (System.Printing.PrintQueueException)
            {
                MessageDialog.Alert(LocalStringExtension.Lookup("printer_capability_error"));
                return;
            }

            var show = printDialog.ShowDialog();
            // ShowDialog returns false or null when the user cancels, so printing happens only on
            // an explicit confirmation.
            if (show.HasValue && show.Value)
            {
                printDialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, "Notes for " + Title);
            }
        }

        /// <summary>
        /// Checks in order: no rights object allows everything, no copy permission or 0% denies,
        /// and 100% allows. Otherwise the excerpt words must not exceed the allowed share of the
        /// book, e.g. 300 excerpt words of a 10,000-word book is 3%, allowed when AllowedPercentage
        /// is 5.
        /// </summary>
        private bool IsAllowedToExtract()
        {
            if (Rights == null)
                return true;

            // do not allow extraction if user does not have copy and paste rights.
            if ( ! Rights.CopyAndPaste)
                return false;

            // do not allow extraction if the permitted extraction is 0%
            if (Rights.AllowedPercentage == 0)
                return false;
            
            // allow extraction if the books allowed extraction is 100%
            if (Rights.AllowedPercentage == 100)
                return true;

            // either more than zero or but not the entire contents

            // get count of words 
            int extractionCount = GetWordCountOfExcerpts();
            // get total words for this book
            int bookTotalWords = Rights.BookTotalWords;

            // ? are we within our percentage range
            if ((double)extractionCount / bookTotalWords <= Rights.AllowedPercentage / 100.0)
                return true;

            // Reached when the share is over the limit. With BookTotalWords of zero the division
            // yields infinity or NaN, so the comparison fails and extraction is refused.
            return false;
        }

        /// <summary>
        /// Mirrors IsAllowedToExtract but uses the print permission and AllowedPercentagePrint, so
        /// printing and saving the same notes can be decided differently.
        /// </summary>
        private bool IsAllowedToPrint()
        {
            if (Rights == null)
                return true;

            // do not allow extraction if user does not have print rights.
            if (! Rights.PrintPages)
                return false;

            // do not allow extraction if the permitted extraction is 0%
            if (Rights.AllowedPercentagePrint == 0)
                return false;

            // allow extraction if the books allowed extraction is 100%
            if (Rights.AllowedPercentagePrint == 100)
                return true;

            // either more than zero or but not the entire contents

            // get count of words 
            int extractionCount = GetWordCountOfExcerpts();
            // get total words for this book
            int bookTotalWords = Rights.BookTotalWords;

            // ? are we within our percentage range
            if ((double)extractionCount / bookTotalWords <= Rights.AllowedPercentagePrint / 100.0)
                return true;

            return false;
        }

        /// <summary>
        /// Counts words only in notes that carry an excerpt, by splitting Text on single spaces.
        /// Consecutive spaces add empty entries, so "a  b" counts as 3, and an empty text counts as
        /// 1.
        /// </summary>
        private int GetWordCountOfExcerpts()
        {
            var notesWithExcerpt = Notes.Where(note => note.HasExcerpt);
            return notesWithExcerpt.Sum(note => note.Text.Split(new char[] { ' ' }).Length);
        }

        private FlowDocument CreateContent()
        {
            FlowDocument document = new FlowDocument();

            // The title paragraph comes first, with a 36-unit bottom margin separating it from the
            // notes.
            document.Blocks.Add(new Paragraph(new Run(string.Format("Notes for {0}", Title)))
            {
                FontFamily = new FontFamily("Arial"),
                FontSize = 24.0,
                Margin = new System.Windows.Thickness(0, 0, 0, 36.0)
            });

            // Every note gets a section, whether or not it has an excerpt: the header, then the
            // excerpt text in italics, then the note body indented 10 units. The body paragraph
            // inherits the section's 16-unit font size.
            foreach (var note in Notes)
            {
                document.Blocks.Add(new Section()
                {
                    FontSize = 16.0,
                    Blocks =
                            {
                                CreateNoteHeader(note),
                                new Paragraph(new Run(note.Text)) { FontSize = 14.666666666666666, FontStyle = System.Windows.FontStyles.Italic, Margin = new System.Windows.Thickness(0,0,0,18.0) },
                                new Paragraph(new Run(note.Note)) { Margin = new System.Windows.Thickness(10, 0, 0, 24.0) }
                            }
                });
            }

            return document;
        }

        /// <summary>
        /// The cast requires each AnnotationInfo to be a BookLocation, or it throws
        /// InvalidCastException. A missing page index is shown as -1, and the date uses the current
        /// culture's short format.
        /// </summary>
        private Paragraph CreateNoteHeader(AnnotationInfo note)
        {
            return new Paragraph
                {
                    FontFamily = new FontFamily("Arial"),
                    FontSize = 18.666666666666664,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Margin = new System.Windows.Thickness(0, 0, 0, 18.0),
                    Inlines =
                    {
                        new Run(string.Format("Entered {0}, on page {1}", note.Created.ToShortDateString(), ((BookLocation)note).PageIndex.GetValueOrDefault(-1)))
                    }
                };
        }
    }
}
