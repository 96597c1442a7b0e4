/*
 * Copies a fixed string, given at construction, to the clipboard when executed. Without a document
 * source or copy rights, the text goes through unchanged. Otherwise it is trimmed and rewritten,
 * its words are counted with CountWords, and an alert replaces the copy when the count exceeds the
 * limit the rights allow.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;
using TORVALIX.Data.Documents.Access;
using TORVALIX.Windows.Controls;
using Microsoft.Practices.ServiceLocation;

namespace TORVALIX.Mirevex.Windows.Views.Reading
{
    /// <summary>
    /// Command to copy text to the clipboard, limited by the document's copy rights.
    /// </summary>
    public class CopyCommand : ICommand
    {
        /// <summary>
        /// Word limit when CopyAndPaste is false; with CopyAndPaste and AllowedPercentage below 100
        /// the limit is twice this, 10, and with a full percentage there is no limit.
        /// </summary>
        private const int MAXSEARCHWORDS = 5;
        private readonly IDocumentSource _documentSource;
        private readonly string _text;

        public CopyCommand(IDocumentSource documentSource, string text)
        {
            _documentSource = documentSource;
            _text = text;
        }

        public event EventHandler CanExecuteChanged
        {
            // CanExecute is always true, so a requery only reports that same value again.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // No rights means no limits: the raw text is copied without trimming or counting.
            if (_documentSource == null || _documentSource.DocumentAccess.Rights == null)
            {
                Clipboard.SetText(_text);
            }
            else
            {
                string text = string.Empty;
                // Empty text copies nothing and shows no alert.
                if ((text = _text) != string.Empty)
                {
                    try
                    {
                        // Characters are cut from both ends only; for example "(and so on)."
                        // becomes "and so on", and the hyphen-space removal below turns "exam-
                        // ple" into "example".
                        var toTrim = new[]{' ', '\n', '"', ',', ';', '.', ':', '<', '>', '!', '(', ')'};
                        text = text.TrimStart(toTrim);
                        text = text.TrimEnd(toTrim);
                        text = text.Replace("- ", "");
                        text = text.Replace("&", "%26");
                        // Example: without CopyAndPaste, "one two three four five six" counts 6,
                        // which exceeds 5, so an alert naming the limit is shown and nothing is
                        // copied.
                        if (!_documentSource.DocumentAccess.Rights.CopyAndPaste && CountWords(text) > MAXSEARCHWORDS)
                        {
                            if (CountWords(text) > 0)
                                MessageDialog.Alert(string.Format(LocalStringExtension.Lookup("reading_view_popup_copy_n_words"), MAXSEARCHWORDS));
                            else
                                MessageDialog.Alert(LocalStringExtension.Lookup("reading_view_popup_nocopy_words"));
                            return;
                        }
                        else if (_documentSource.DocumentAccess.Rights.CopyAndPaste && _documentSource.DocumentAccess.Rights.AllowedPercentage < 100
                                 && CountWords(text) > (MAXSEARCHWORDS * 2))
                        {
                            if (CountWords(text) > 0)
                                MessageDialog.Alert(string.Format(LocalStringExtension.Lookup("reading_view_popup_copy_n_words"), MAXSEARCHWORDS * 2));
                            else
                                MessageDialog.Alert(LocalStringExtension.Lookup("reading_view_popup_nocopy_words"));
                            return;
                        }
                        // Any exception from the rewriting or from the clipboard call is swallowed
                        // by the catch below, so a failed copy shows no message.
                        Clipboard.SetText(text);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Counts one word for each whitespace character followed by a letter, digit or punctuation
        /// mark, plus one more when the string is longer than two characters. For example, "one two
        /// three" gives 2 + 1 = 3, "ab" gives 0, and "a b" gives 1 + 1 = 2.
        /// </summary>
        private static int CountWords(string s)
        {
            int count = 0;

            for (int i = 1; i < s.Length; i++)
            {
                if (char.IsWhiteSpace(s[i - 1]) == true)
                {
                    if (char.IsLetterOrDigit(s[i]) == true || char.IsPunctuation(s[i]))
                    {
                        count++;
                    }
                }
            }
            if (s.Length > 2)
            {
                count++;
            }

            return count;
        }
    }
}
