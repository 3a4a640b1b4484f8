using System;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// What a manifest hotkey does. Unknown, the zero value, is what a manifest without an
    /// "action-type" gets.
    /// </summary>
    public enum eHotKeyActionType
    {
        Unknown,
        none,
        toggle,
        Hotkey,
    }

    /// <summary>How far the store's categories query has come.</summary>
    public enum eCategoriesQueryDataState
    {
        NotQueried,
        CategoriesDataQueried,
        AppsDataQueried,
        AppsImagesDataQueried,
        Done,
    }

    /// <summary>The state of a store request.</summary>
    public enum eMarketplaceResultState
    {
        Working,
        Done,
        // The store sets Done once a query ended well; its callers wait for it as Ready or Success.
        Ready = Done,
        Success = Done,
        Error,
        NetworkError,
    }

    /// <summary>The state of a store app's image downloads.</summary>
    public enum eDownloadContentState
    {
        Idle,
        Done,
        Error,
    }

    /// <summary>The images of a store app to download.</summary>
    [Flags]
    public enum eImagesToDownload
    {
        IconRegular = 1 << 0,
        IconMouseOver = 1 << 1,
        Icon = IconRegular | IconMouseOver,
        SmallImage = 1 << 2,
        LargeImage = 1 << 3,
        AppImage = 1 << 4,
        WidgetsRegular = 1 << 5,
        WidgetsMouseOver = 1 << 6,
    }

    /// <summary>Why a store operation failed.</summary>
    public enum eODKExceptionKind
    {
        General,
    }
}
