namespace IxneVia.Client.BL.ObjectModel
{
    /// <summary>
    /// Per IM service: whether it takes part in the "using Ixnevia" promotion and how many visible
    /// logins it has had.
    /// </summary>
    public class UsingIxneviaData
    {
        public string ServiceName { get; set; }
        public bool IsParticipatingInPromo { get; set; }
        public int NumberOfVisibleLoginsToIMService { get; set; }
    }
}
