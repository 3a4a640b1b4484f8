/*
 * A bookmark folder node holding child items, a title that doubles as its ActualTitle, an
 * XML-ignored predefined flag, and a last-used time that MarkAsJustUsed refreshes.
 */
using IxneVia.Client.BL.Utils;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IxneVia.Client.BL.BrowserPlaces
{
    public class BrowserBookmarkFolder : BrowserBookmarkItem
    {
        [XmlIgnore]
        private string m_Title;

        [XmlIgnore]
        public bool IsPredefined;

        public string Title
        {
            set
            {
                if (m_Title != value)
                {
                    m_Title = value;
                    // Raises "ActualTitle" rather than "Title" because ActualTitle simply returns
                    // Title.
                    onPropertyChanged("ActualTitle");
                }
            }
            get
            {
                return m_Title;
            }
        }

        [XmlIgnore]
        public override string ActualTitle
        {
            get
            {
                return Title;
            }
            protected set
            {
                Title = value;
            }
        }

        public DateTime LatestUsageDateTime { get; set; }

        public List<BrowserBookmarkItem> Children { get; set; }

        public BrowserBookmarkFolder()
        {
            Children = new List<BrowserBookmarkItem>();
        }
        /// <summary>
        /// Chaining to the parameterless constructor makes Children an empty list before the other
        /// fields are set.
        /// </summary>
        public BrowserBookmarkFolder(string i_Id, string i_Title, bool i_IsPredefined, BrowserBookmarkFolder i_ParentFolder, DateTime i_LatestUsageDateTime) : this()
        {
            Id = i_Id;
            Title = i_Title;
            IsPredefined = i_IsPredefined;
            ParentFolder = i_ParentFolder;
            LatestUsageDateTime = i_LatestUsageDateTime;
        }

        public void MarkAsJustUsed()
        {
            // Stores local time.
            LatestUsageDateTime = DateTime.Now;
        }
    }
}
