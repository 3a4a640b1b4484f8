namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The sound part of the application center: plays the client's own sounds.
    /// </summary>
    public partial class AppCenter
    {
        public SoundManager SoundManager { get; } = new SoundManager();
    }
}
