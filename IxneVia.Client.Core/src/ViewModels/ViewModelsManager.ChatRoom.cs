namespace IxneVia.Client.Core.ViewModels
{
    public partial class ViewModelsManager
    {
        public ChatRoomViewModel ChatRoomVM => getOrCreate(nameof(ChatRoomVM), () => new ChatRoomViewModel());
    }
}
