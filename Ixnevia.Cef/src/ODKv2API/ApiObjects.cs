namespace ODKv2API
{
    /// <summary>A native API object that page script reaches through a browser view.</summary>
    public interface IApiInstance
    {
        /// <summary>This API object as its implementing class; throws when it is not one.</summary>
        T GetApiImpl<T>() where T : class, IApiInstance;
    }

    /// <summary>A native object handed to page script by id, with the contract the page uses on it.</summary>
    public interface IIxneviaObject
    {
        string GetId();

        string GetContract();
    }

    /// <summary>What page script receives for a registered native object.</summary>
    public class OdkObjectIdentifier
    {
        public string OdkObjectContract { get; set; }

        public string Id { get; set; }
    }
}
