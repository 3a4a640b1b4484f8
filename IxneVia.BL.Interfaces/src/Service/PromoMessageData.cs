/*
 * Carries a promo URL with its horizontal and vertical margins as integer percentages.
 */
using System;

namespace IxneVia.BL.Interfaces.Service
{
    [Serializable]
    public class PromoMessageData
    {
        public string Url { get; set; }
        public int HorizontalMarginPercentage { get; set; }
        public int VerticalMarginPercentage { get; set; }
    }
}
