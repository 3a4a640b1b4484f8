using System;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    /// <summary>
    /// How XmlSerializer writes and reads.
    /// </summary>
    [Flags]
    public enum XmlSerializerFlags
    {
        None = 0,
        ReadableXml = 1,
        UseAttribute = 2,
        UnknownTypeAsString = 4,
        RaiseExceptionWhenMissingField = 8,
        AllowMultipleAddType = 16,
        RemoveComments = 32,
        EventsDisabled = 64,
        /// <summary>DeserializeList hands back the parsed document; without it, null.</summary>
        KeepXmlDocument = 128
    }

    /// <summary>
    /// Lets XmlSerializer treat extra types as simple values, written as text.
    /// </summary>
    public interface ISimpleTypeSerialization
    {
        bool IsSimpleType(Type i_Type);
        string ConvertForSerialization(object i_Value);
        object ConvertForDeserialization(string i_Value);
    }

    /// <summary>
    /// What SettingsPageBase.SetValue does with a null for a value type and with a value of
    /// another type: throw, or store a copy of the default.
    /// </summary>
    [Flags]
    public enum eSetFlags
    {
        NullValueTypeThrowException = 0,
        TypeMismatchThrowException = 0,
        NullValueTypeResolveDefault = 1,
        TypeMismatchResolveDefault = 2
    }

    /// <summary>
    /// How a DownloadableCache treats its entries.
    /// </summary>
    [Flags]
    public enum CacheFlags
    {
        None = 0,
        SecondsMin = None,
        AllowNullChecksum = 1,
        FireFileReadyWhenAlreadyExisting = 2,
        KeepContentInMemoryAfterWriting = 4
    }

    /// <summary>
    /// The settings of one application: each page is kept as "PageName.xml" in the settings
    /// folder.
    /// </summary>
    public class AppSettingsBase
    {
        public AppSettingsBase(string i_SettingsFolder)
        {
            SettingsFolder = i_SettingsFolder;
        }

        public string SettingsFolder { get; }

        public string GetPageFilename(SettingsPageBase i_Page)
        {
            return System.IO.Path.Combine(SettingsFolder, i_Page.Name + ".xml");
        }

        public void SavePageAsync(SettingsPageBase i_Page)
        {
            System.IO.Directory.CreateDirectory(SettingsFolder);
            i_Page.SaveAsync(GetPageFilename(i_Page));
        }

        public void LoadPageSync(SettingsPageBase i_Page)
        {
            i_Page.LoadSync(GetPageFilename(i_Page));
        }
    }
}
