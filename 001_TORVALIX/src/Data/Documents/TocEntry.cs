/*
 * Holds one table-of-contents node whose title, first page index, source and nesting level are
 * read from XML attributes, while its child list and its visibility and expansion UI state are
 * left out of XML serialization. Setting Level above zero collapses the entry, so with the default
 * Visible value only top-level entries start shown. The two UI properties raise PropertyChanged on
 * every assignment, even when the value is unchanged.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace TORVALIX.Data.Documents
{
    public class TocEntry : INotifyPropertyChanged
    {
        [XmlAttribute]
        public string Title { get; set; }

        /// <summary>
        /// Stored under the attribute name PageIndex, not FirstPageIndex.
        /// </summary>
        [XmlAttribute("PageIndex")]
        public string FirstPageIndex { get; set; }
        /// <summary>
        /// Has no XmlAttribute, so XmlSerializer writes it as a child element.
        /// </summary>
        public string LastPageIndex { get; set; }

        [XmlAttribute]
        public string Source { get; set; }

        [XmlAttribute]
        public int Level
        {
            get
            {
                return _level;
            }

            // The setter only collapses: a level of zero or less leaves Visibility unchanged, and
            // no change event is raised for Level itself.
            set
            {
                _level = value;

                if (_level > 0)
                {
                    Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// XmlSerializer never fills this list.
        /// </summary>
        [XmlIgnore]
        public IList<TocEntry> Items { get; set; }

        [XmlIgnore]
        public System.Windows.Visibility Visibility
        {
            get
            {
                return _visibility;
            }

            set
            {
                _visibility = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Visibility"));
                }
            }
        }

        [XmlIgnore]
        public bool IsItemsExpanded
        {
            get
            {
                return _isItemsExpanded;
            }

            set
            {
                _isItemsExpanded = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsItemsExpanded"));
                }
            }
        }

        private int _level;
        private System.Windows.Visibility _visibility;
        private bool _isItemsExpanded;
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
