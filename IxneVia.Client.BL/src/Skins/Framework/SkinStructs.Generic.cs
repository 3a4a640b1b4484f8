/*
 * Property descriptions whose values come from the JSON definitions file rather than from image or
 * sound files. tryLoadStringFromDefinitions looks a value up by ParamPathInDefinitionsFile. The
 * string description keeps that text as is, the color description parses it as a WPF color, and
 * the enum description accepts it only if it names a member of one of three supported enums.
 */
using System.Windows.Media;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.BL.Skins.Framework
{
    public class StringSkinPropertyDescription : SkinPropertyDescription
    {
        public string ParamPathInDefinitionsFile { get; set; }

        /// <summary>
        /// Returns false with a null result when there are no definitions or the path matches
        /// nothing. A JSON string value yields its bare text, while other tokens yield their JSON
        /// text.
        /// </summary>
        protected bool tryLoadStringFromDefinitions(out string i_ResultString, JToken i_Definitions)
        {
            i_ResultString = null;
            if (i_Definitions != null)
            {
                var paramToken = i_Definitions.SelectToken(ParamPathInDefinitionsFile);
                if (paramToken != null)
                {
                    i_ResultString = paramToken.ToString();
                    return true;
                }
            }
            return false;
        }

        public override SkinProperty GenerateProperty(string i_CurrentSkinDirectoryPath, JToken i_Definitions)
        {
            bool isProvided = tryLoadStringFromDefinitions(out string resultString, i_Definitions);
            return new StringSkinProperty(Name, resultString, isProvided);
        }
    }

    public class ColorSkinPropertyDescription : StringSkinPropertyDescription
    {
        public override SkinProperty GenerateProperty(string i_CurrentSkinDirectoryPath, JToken i_Definitions)
        {
            Color? color = null;
            bool isStringProvided = tryLoadStringFromDefinitions(out string resultString, i_Definitions);
            bool isColorProvided = false;

            if (isStringProvided)
            {
                try
                {
                    // ColorConverter accepts names and hex forms such as "Red" or "#FFFF0000".
                    // Text it rejects throws, and the exception is swallowed, leaving the color
                    // null and not provided.
                    color = System.Windows.Media.ColorConverter.ConvertFromString(resultString) as Color?;
                    if (color != null)
                    {
                        isColorProvided = true;
                    }
                }
                catch
                {
                    //ignore
                }
            }
            return new ColorSkinProperty(Name, color, isColorProvided);
        }
    }
    
    public class EnumSkinPropertyDescription : StringSkinPropertyDescription
    {
        public string EnumName { get; set; }

        public override SkinProperty GenerateProperty(string i_CurrentSkinDirectoryPath, JToken i_Definitions)
        {
            bool isProvided = false;
            string value = null;
            if (tryLoadStringFromDefinitions(out string resultString, i_Definitions))
            {
                // Only the EnumName values HorizontalAlignment, VerticalAlignment and Stretch
                // resolve; any other name means the property is never provided.
                var type = GetEnumTypeByName();
                // Enum.IsDefined with a string matches member names exactly, so "Center" passes
                // for HorizontalAlignment while "center" or "1" is rejected.
                if (type != null && System.Enum.IsDefined(type, resultString))
                {
                    value = resultString;
                    isProvided = true;
                }
            }
            return new StringSkinProperty(Name, value, isProvided);
        }

        private System.Type GetEnumTypeByName()
        {
            switch (EnumName)
            {
                case "HorizontalAlignment":
                    return typeof(System.Windows.HorizontalAlignment);
                case "VerticalAlignment":
                    return typeof(System.Windows.VerticalAlignment);
                case "Stretch":
                    return typeof(System.Windows.Media.Stretch);

            }
            return null;
        }

    }
}
