namespace Ixnevia.ODK.Common.ODKv2API
{
    /// <summary>The modifier keys of a hotkey as page script sends them; a missing flag is not pressed.</summary>
    public class HotkeyModifiers
    {
        public bool? alt { get; set; }

        public bool? ctrl { get; set; }

        public bool? shift { get; set; }
    }

    /// <summary>A hotkey that page script asks to assign: a virtual key and its modifiers.</summary>
    public class AssignHotkeyObject
    {
        public int virtualKey { get; set; }

        public HotkeyModifiers modifiers { get; set; }
    }
}
