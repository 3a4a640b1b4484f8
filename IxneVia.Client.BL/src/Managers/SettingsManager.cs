/*
 * Defines serializable configuration classes for partner and client naming, dock button lists and
 * multi-IM service lists. IxneviaConfiguration nests the other two and exposes PartnerID as its
 * unique key.
 */
using System;
using System.Collections.Specialized;
using System.Xml.Serialization;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.Managers
{
    [Serializable]
    public class IxneviaConfiguration : IUniqueObject
    {
        #region IUniqueObject Members

        /// <summary>
        /// Explicit implementation, so the key is reachable only through an IUniqueObject
        /// reference; two configurations with the same PartnerID share a key.
        /// </summary>
        object IUniqueObject.Key
        {
            get { return PartnerID; }
        }

        #endregion

        /// <summary>
        /// Public parameterless constructors let serializers such as XmlSerializer create these
        /// objects.
        /// </summary>
        public IxneviaConfiguration () {}

        public string PartnerID { get; set; }

        public string GAnalyticsID { get; set; }

        public string PartnerName { get; set; }

        public string ClientName { get; set; }

        public string ClientNameDefinitized { get; set; }

        public string ClientNameShort { get; set; }

        public string ClientNameOneWordName { get; set; }

        public string ClientNameOneWordClient { get; set; }

        public string TrayIconFileName { get; set; }

        public string ElevatedGameID { get; set; }

        public string LocalizedTo { get; set; }

        public DockConfiguration DockConfiguration { get; set; }

        public MultiIMConfiguration MultiIMConfiguration { get; set; }
    }

    [Serializable]
    public class DockConfiguration
    {
        public DockConfiguration () {}

        /// <summary>
        /// Lists of button names as strings; nothing here fills them, so they stay null until set
        /// or deserialized.
        /// </summary>
        public StringCollection ButtonsDockFive { get; set; }

        public StringCollection ButtonsWidgetsBank { get; set; }

        public StringCollection AdditionalButtons { get; set; }
    }

    [Serializable]
    public class MultiIMConfiguration
    {
        public MultiIMConfiguration () {}

        public StringCollection AvailableServices { get; set; }

        public StringCollection DefaultSelectedServices { get; set; }
    }
}
