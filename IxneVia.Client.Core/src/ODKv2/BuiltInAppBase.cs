using System;
using System.Drawing;
using System.IO;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// Base of the apps built into the client. Each one names its icons (files in the client's
    /// Resources folder) and opens its window in Launch; an app that needs the launch parameter
    /// overrides DoLaunch instead.
    /// </summary>
    public abstract class BuiltInAppBase : IBuiltInAppData
    {
        public const string kIconsFolderName = "Resources";

        private readonly string m_MouseOverIconFileName;
        private readonly string m_IconFileName;

        protected BuiltInAppBase()
            : this(null, null)
        {
        }

        protected BuiltInAppBase(string i_MouseOverIconFileName, string i_IconFileName)
        {
            m_MouseOverIconFileName = i_MouseOverIconFileName;
            m_IconFileName = i_IconFileName;
        }

        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract Version Version { get; }
        public abstract Version MinimumIxneviaVersion { get; }
        public abstract string AccessName { get; }

        public virtual string Title => Name;

        public virtual bool ShowInStore => false;

        public static string IconsFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, kIconsFolderName);

        public Bitmap Icon => LoadIcon(m_IconFileName);

        public Bitmap StoreIcon => LoadIcon(m_MouseOverIconFileName ?? m_IconFileName);

        public Pair<string, string> StoreIconPath =>
            m_IconFileName == null ? null : new Pair<string, string> { A = IconsFolder, B = m_IconFileName };

        public virtual void Launch()
        {
        }

        /// <summary>
        /// Called by the app's extension with the launch parameter.
        /// </summary>
        public void Launch(object i_Parameter)
        {
            DoLaunch(i_Parameter);
        }

        protected virtual void DoLaunch(object parameter)
        {
            Launch();
        }

        public virtual void Close()
        {
        }

        public virtual void OnBeforeUninstalled()
        {
        }

        private static Bitmap LoadIcon(string i_FileName)
        {
            if (string.IsNullOrEmpty(i_FileName))
                return null;

            string path = Path.Combine(IconsFolder, i_FileName);
            return File.Exists(path) ? new Bitmap(path) : null;
        }
    }
}
