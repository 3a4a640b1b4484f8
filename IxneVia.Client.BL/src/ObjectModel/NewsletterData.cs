namespace IxneVia.Client.BL.ObjectModel
{
    /// <summary>
    /// The newsletter page address saved for one partner.
    /// </summary>
    public class NewsletterData
    {
        public int PartnerID { get; set; }
        public string NewsletterURL { get; set; }
    }
}
