/*
 * Describes a built-in app through its version and the minimum host version it needs, its names
 * and text, its icons and an icon path pair, a store visibility flag and a Launch call;
 * eLaunchEventType has a single kind.
 */
using System;
using System.Drawing;
using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL.ODKAdapters
{
    public interface IBuiltInAppData
    {
        Version Version { get; }
        Version MinimumIxneviaVersion { get; }
        string Name { get; }
        string Title { get; }
        string Description { get; }
        string AccessName { get; }
        Bitmap Icon { get; }
        Bitmap StoreIcon { get; }
        Pair<string, string> StoreIconPath { get; }
        Boolean ShowInStore { get; }

        void Launch();
    }

    public enum eLaunchEventType
    {
        GameLaunch
    }
}
