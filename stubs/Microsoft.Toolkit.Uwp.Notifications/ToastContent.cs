// Stand-in for the toast content builder library (Microsoft.Toolkit.Uwp.Notifications): the members
// the toast code calls, building the toast XML (toast/visual/binding ToastGeneric, actions, header).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public enum ToastGenericAppLogoCrop
    {
        Default
    }

    /// <summary>
    /// Key/value arguments written "key=value;key2=value2", with '%', ';' and '=' escaped.
    /// </summary>
    public sealed class ToastArguments
    {
        private readonly List<KeyValuePair<string, string>> m_Pairs = new List<KeyValuePair<string, string>>();

        public int Count => m_Pairs.Count;

        public ToastArguments Add(string key, string value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            m_Pairs.RemoveAll(p => p.Key == key);
            m_Pairs.Add(new KeyValuePair<string, string>(key, value));
            return this;
        }

        public string Get(string key)
        {
            if (TryGetValue(key, out var value))
            {
                return value;
            }
            throw new KeyNotFoundException(key);
        }

        public bool TryGetValue(string key, out string value)
        {
            foreach (var pair in m_Pairs)
            {
                if (pair.Key == key)
                {
                    value = pair.Value;
                    return true;
                }
            }
            value = null;
            return false;
        }

        public static ToastArguments Parse(string toastArgumentsStr)
        {
            var result = new ToastArguments();
            if (string.IsNullOrWhiteSpace(toastArgumentsStr))
            {
                return result;
            }
            foreach (var part in toastArgumentsStr.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0)
                {
                    result.Add(Decode(part), null);
                }
                else
                {
                    result.Add(Decode(part.Substring(0, eq)), Decode(part.Substring(eq + 1)));
                }
            }
            return result;
        }

        public override string ToString()
        {
            return string.Join(";", m_Pairs.Select(p => p.Value == null ? Encode(p.Key) : Encode(p.Key) + "=" + Encode(p.Value)));
        }

        private static string Encode(string s)
        {
            return s.Replace("%", "%25").Replace(";", "%3B").Replace("=", "%3D");
        }

        private static string Decode(string s)
        {
            return s.Replace("%3D", "=").Replace("%3B", ";").Replace("%25", "%");
        }
    }

    public sealed class ToastButton
    {
        private readonly ToastArguments m_Arguments = new ToastArguments();
        private Uri m_Protocol;

        internal string Content { get; private set; }

        public ToastButton SetContent(string content)
        {
            Content = content;
            return this;
        }

        public ToastButton AddArgument(string key, string value)
        {
            m_Arguments.Add(key, value);
            return this;
        }

        public ToastButton SetProtocolActivation(Uri protocol)
        {
            m_Protocol = protocol;
            return this;
        }

        internal XElement ToXml()
        {
            return new XElement("action",
                new XAttribute("content", Content ?? string.Empty),
                new XAttribute("arguments", m_Protocol != null ? m_Protocol.OriginalString : m_Arguments.ToString()),
                new XAttribute("activationType", m_Protocol != null ? "protocol" : "foreground"));
        }
    }

    public class ToastContentBuilder
    {
        private readonly XElement m_Binding = new XElement("binding", new XAttribute("template", "ToastGeneric"));
        private readonly List<XElement> m_Buttons = new List<XElement>();
        private XElement m_Header;

        public ToastContentBuilder AddText(string text)
        {
            m_Binding.Add(new XElement("text", text));
            return this;
        }

        public ToastContentBuilder AddHeader(string id, string title, ToastArguments arguments)
        {
            m_Header = new XElement("header", new XAttribute("id", id), new XAttribute("title", title),
                new XAttribute("arguments", arguments?.ToString() ?? string.Empty));
            return this;
        }

        public ToastContentBuilder AddHeroImage(Uri uri)
        {
            m_Binding.Add(new XElement("image", new XAttribute("placement", "hero"), new XAttribute("src", uri.OriginalString)));
            return this;
        }

        public ToastContentBuilder AddInlineImage(Uri uri)
        {
            m_Binding.Add(new XElement("image", new XAttribute("src", uri.OriginalString)));
            return this;
        }

        public ToastContentBuilder AddAppLogoOverride(Uri uri, ToastGenericAppLogoCrop? hintCrop = null)
        {
            var image = new XElement("image", new XAttribute("placement", "appLogoOverride"), new XAttribute("src", uri.OriginalString));
            if (hintCrop.HasValue && hintCrop.Value != ToastGenericAppLogoCrop.Default)
            {
                image.Add(new XAttribute("hint-crop", hintCrop.Value.ToString().ToLowerInvariant()));
            }
            m_Binding.Add(image);
            return this;
        }

        public ToastContentBuilder AddAttributionText(string text)
        {
            m_Binding.Add(new XElement("text", new XAttribute("placement", "attribution"), text));
            return this;
        }

        public ToastContentBuilder AddButton(ToastButton button)
        {
            m_Buttons.Add(button.ToXml());
            return this;
        }

        public Windows.Data.Xml.Dom.XmlDocument GetXml()
        {
            var toast = new XElement("toast", new XElement("visual", new XElement(m_Binding)));
            if (m_Buttons.Count > 0)
            {
                toast.Add(new XElement("actions", m_Buttons));
            }
            if (m_Header != null)
            {
                toast.Add(m_Header);
            }
            var doc = new Windows.Data.Xml.Dom.XmlDocument();
            doc.LoadXml(toast.ToString(SaveOptions.DisableFormatting));
            return doc;
        }
    }
}
