namespace Ixnevia.Extensions
{
    /// <summary>
    /// An app's basic manifest fields, as its data gives them to code that knows the app only by
    /// its interface (a giveaway's notice shows its name).
    /// </summary>
    public interface IExtensionBasicMetadata
    {
        string Name { get; }
    }
}
