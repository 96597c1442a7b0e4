/*
 * Exposes a PageCanvas to UI Automation as a Document control with the Text pattern, answering
 * text-range queries through TextRangeProvider objects built over the canvas's DocumentStructure.
 * The constructor subscribes to the canvas's SelectionChanged and forwards each change as a
 * TextPatternOnTextSelectionChanged automation event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Automation.Peers;
using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;
using TORVALIX.Data.Documents.Structure;
using System.Windows;
using System.Windows.Automation.Provider;
using System.Windows.Automation;


namespace TORVALIX.Mirevex.Windows.Views.Reading.Accessibility
{
    public class PageCanvasAutomationPeer : FrameworkElementAutomationPeer, ITextProvider
    {

        public PageCanvasAutomationPeer(PageCanvas pageCanvas)
            : base(pageCanvas)
        {
            pageCanvas.SelectionChanged += PageCanvas_SelectionChanged;
        }

        public PageCanvas PageCanvas { get { return (PageCanvas)Owner; } }

        /// <summary>
        /// Wraps this peer as a UI Automation provider for other code in the assembly.
        /// </summary>
        internal IRawElementProviderSimple RawElementProviderSimple
        {
            get { return ProviderFromPeer(this); }
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Document;
        }

        /// <summary>
        /// Returns the peer itself for the Text pattern, since it implements ITextProvider; other
        /// patterns fall back to the base peer.
        /// </summary>
        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Text)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        /// <summary>
        /// Reports no child peers, and RangeFromChild returns null to match.
        /// </summary>
        protected override System.Collections.Generic.List<AutomationPeer> GetChildrenCore()
        {
            return null;
        }

        #region ITextProvider implementation

        /// <summary>
        /// Each access builds a new provider over the whole document's range.
        /// </summary>
        public ITextRangeProvider DocumentRange
        {
            get {
                TextRange textRange = PageCanvas.GetDocumentTextRange();
                return new TextRangeProvider(this, PageCanvas.DocumentStructure, textRange);
            }
        }

        /// <summary>
        /// Single matches GetSelection, which returns a one-element array.
        /// </summary>
        public SupportedTextSelection SupportedTextSelection
        {
            get { return SupportedTextSelection.Single; }
        }

        public ITextRangeProvider[] GetSelection()
        {
            TextRange textRange = PageCanvas.GetSelectionTextRange();
            ITextRangeProvider[] providers = {new TextRangeProvider(this, PageCanvas.DocumentStructure, textRange)};
            return providers;
        }

        /// <summary>
        /// Visible text is the page containing CurrentPosition: the position maps to a
        /// PageReference, and that page maps to a TextRange.
        /// </summary>
        public ITextRangeProvider[] GetVisibleRanges()
        {
            PageReference pageReference = DocumentStructureHelper.GetPageReference(PageCanvas.DocumentStructure, PageCanvas.CurrentPosition);
            TextRange textRange = DocumentStructureHelper.GetTextRangeForPage(PageCanvas.DocumentStructure, pageReference);
            ITextRangeProvider[] providers = { new TextRangeProvider(this, PageCanvas.DocumentStructure, textRange) };
            return providers;
        }

        public ITextRangeProvider RangeFromChild(IRawElementProviderSimple childElement)
        {
            // The canvas has no children
            return null;
        }

        /// <summary>
        /// No hit-testing is done; callers get null for any point.
        /// </summary>
        public ITextRangeProvider RangeFromPoint(Point screenLocation)
        {
            return null;
        }

        private void PageCanvas_SelectionChanged(object sender, EventArgs e)
        {
            RaiseAutomationEvent(AutomationEvents.TextPatternOnTextSelectionChanged);
        }

        #endregion
    }
}
