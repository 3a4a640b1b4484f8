/*
 * Turns a SkinDescription, read from an embedded XAML resource, into a Skin. LoadSkin reads the
 * optional JSON definitions file once, then walks SkinComponentsEnum in ascending value order. For
 * every component that is both described and listed in SkinParameters.Components, it asks each
 * property description to generate its property from the skin directory and the shared
 * definitions. LoadSkinPlaceholder walks the same components without the parameter filter and
 * builds placeholder elements that hold only property names, touching no files. Elements end up
 * grouped by component, each group in description order.
 */
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.BL.Skins.Framework
{
    public static class SkinLoader
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        public static Skin LoadSkin(SkinParameters i_SkinParameters, SkinDescription i_SkinDescription)
        {
            if (i_SkinDescription.SkinElementComponents == null)
            {
                throw new ArgumentException("i_SkinDescription.SkinElementComponents is null");
            }
            if (i_SkinParameters.Components == null)
            {
                throw new ArgumentException("i_SkinParameters.Components is null");
            }

            Skin result = new Skin();

            JToken definitions = null;
            // A null or empty DefinitionsRelativePath skips definitions entirely, so every string,
            // color and enum property comes out not provided.
            if (!string.IsNullOrEmpty(i_SkinDescription.DefinitionsRelativePath))
            {
                try
                {
                    definitions = loadDefinitionsFile(Path.Combine(i_SkinParameters.PathOnDisk, i_SkinDescription.DefinitionsRelativePath));
                }
                catch
                {
                    // Malformed JSON, or an IO error rethrown by loadDefinitionsFile, lands here
                    // and leaves definitions null rather than failing the whole load; a missing
                    // file already yields null without an exception.
                    definitions = null;
                }
            }

            // Enum.GetValues returns values sorted by value, so that order, not the dictionary's,
            // fixes the component order in SkinElements.
            foreach (SkinComponentsEnum skinComponentEnum in Enum.GetValues(typeof(SkinComponentsEnum)))
            {
                if (i_SkinDescription.SkinElementComponents.ContainsKey(skinComponentEnum) && 
                    i_SkinParameters.Components.Contains(skinComponentEnum))
                {
                    foreach (SkinElementDescription skinElementDescription in i_SkinDescription.SkinElementComponents[skinComponentEnum])
                    {
                        SkinElement skinElement = LoadSkinElement(i_SkinParameters, definitions, skinElementDescription);
                        result.SkinElements.Add(skinElement);
                    }
                }
            }

            return result;
        }

        private static SkinElement LoadSkinElement(SkinParameters i_SkinParameters, JToken i_Definitions, SkinElementDescription i_SkinElementDescription)
        {
            SkinElement result = new SkinElement(i_SkinElementDescription.Name);

            foreach (SkinPropertyDescription skinPropertyDescription in i_SkinElementDescription.SkinPropertyDescriptions)
            {
                // Each description resolves its own file paths against PathOnDisk and reads the
                // shared definitions; an exception it throws is not caught here and aborts
                // LoadSkin.
                SkinProperty property = skinPropertyDescription.GenerateProperty(i_SkinParameters.PathOnDisk, i_Definitions);
                result.SkinProperties.Add(property);
            }

            return result;
        }

        /// <summary>
        /// Needs no SkinParameters and includes every described component, giving a Skin with the
        /// same element and property names as a full load but no content.
        /// </summary>
        public static Skin LoadSkinPlaceholder(SkinDescription i_SkinDescription)
        {
            if (i_SkinDescription == null)
            {
                throw new ArgumentException("i_SkinDescription is null");
            }
            if (i_SkinDescription.SkinElementComponents == null)
            {
                throw new ArgumentException("i_SkinDescription.SkinElementComponents is null");
            }

            Skin result = new Skin();

            foreach (SkinComponentsEnum skinComponentEnum in Enum.GetValues(typeof(SkinComponentsEnum)))
            {
                if (i_SkinDescription.SkinElementComponents.ContainsKey(skinComponentEnum))
                {
                    foreach (SkinElementDescription skinElementDescription in i_SkinDescription.SkinElementComponents[skinComponentEnum])
                    {
                        SkinElement skinElement = LoadPlaceholderSkinElement(skinElementDescription);
                        result.SkinElements.Add(skinElement);
                    }
                }
            }

            return result;
        }

        private static SkinElement LoadPlaceholderSkinElement(SkinElementDescription i_SkinElementDescription)
        {
            SkinElement result = new PlaceholderSkinElement(i_SkinElementDescription.Name);

            foreach (SkinPropertyDescription skinPropertyDescription in i_SkinElementDescription.SkinPropertyDescriptions)
            {
                // PlaceholderSkinProperty keeps IsProvided at its default of true.
                SkinProperty property = new PlaceholderSkinProperty(skinPropertyDescription.Name);
                result.SkinProperties.Add(property);
            }

            return result;
        }

        /// <summary>
        /// Returns null when the file does not exist; parse errors and rethrown IO errors reach
        /// LoadSkin's catch.
        /// </summary>
        private static JToken loadDefinitionsFile(string i_DefinitionsFilePath)
        {
            JToken result = null;
            if (File.Exists(i_DefinitionsFilePath))
            {
                try
                {
                    result = JToken.Parse(File.ReadAllText(i_DefinitionsFilePath));
                }
                catch (IOException exception)
                {
                    throw exception;
                }
            }
            return result;
        }

        /// <summary>
        /// i_XamlFilePath is a manifest resource name in this assembly, not a disk path. Returns
        /// null when the resource is missing, the XAML fails to load or the root object is not a
        /// SkinDescription; exceptions are logged.
        /// </summary>
        public static SkinDescription LoadSkinDescriptionFromXAML(string i_XamlFilePath)
        {
            try
            {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(i_XamlFilePath))
                {
                    return XamlReader.Load(stream) as SkinDescription;
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Error reading skim description: " + i_XamlFilePath, ex);
                return null;
            }
        }
    }
}
