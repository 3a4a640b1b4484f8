using IxneVia.BL.Interfaces.DataStructures;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// One named value of the testing platform (WindowTestingPlatform); the name is its key.
    /// </summary>
    public class TestinPlatformParameter : IUniqueObject
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public object Key
        {
            get { return Name; }
        }
    }
}
