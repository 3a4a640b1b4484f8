/*
 * Records the latest visit to a place. Only the place signature goes to XML, so the constructor
 * copies it at once, and a loaded entry has Place unset until it is assigned.
 */
using System;
using System.Xml.Serialization;

namespace IxneVia.Client.BL.BrowserPlaces
{
    public class BrowserHistory
    {
        [XmlIgnore]
        public BrowserPlace Place;
        public string PlaceSignature { get; set; }
        public DateTime LatestVisitDate { get; set; }

        public BrowserHistory()
        {
        }
        public BrowserHistory(BrowserPlace i_Place)
        {
            Place = i_Place;
            UpdatePlaceSignatureByPlace();
        }

        public void UpdatePlaceSignatureByPlace()
        {
            PlaceSignature = Place.Signature;
        }
    }
}
