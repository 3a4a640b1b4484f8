/*
 * Attached properties that turn a string into a RichTextBox document in which URL-like text
 * becomes clickable hyperlinks. Setting TextSource on a RichTextBox replaces its document with one
 * paragraph, styled by ParagraphStyle when set. The regex matches are walked in order, appending
 * plain runs between matches and a hyperlink for each match. HyperlinkStyle styles the links;
 * without it they are blue, underlined and show a hand cursor. Clicking a link hands its address
 * to ActionBrowseToUri.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using IxneVia.Client.Core.Actions;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxneVia.Client.Core.AttachedProperties
{
	public class HyperlinkParser
	{
		/// <summary>
		/// Two alternatives: an explicit http, https or ts3server scheme with host, optional path
		/// and query; or an optional user[:password]@ prefix, dot-ended labels, a listed or
		/// two-letter top-level domain, optional port, path and query.
		/// </summary>
		private static readonly Regex s_RegexURL = new Regex(@"((?<protocol>http|https|ts3server)://(?<domain>[-\w\.]+)(?<path>/[\w\.]*)?(?<query>\?[\w\.]+=[\w\.]+(&[\w\.]+=[\w\.]+)*)?)|(((?<username>\w+)(:(?<password>\w+))?@)?(?<subdomains>[-\w]+\.)+(?<topleveldomains>(com|org|net|gov|mil|biz|info|mobi|name|aero|jobs|museum|travel|[a-z]{2}))(?<port>:\d{1,5})?(?<path>/[\w\./]+)?(?<query>\?[\w\.]+=[\w\.]+(&[\w\.]+=[\w\.]+)*)?)");
		private static readonly Type s_ThisType = typeof(HyperlinkParser);

		public static readonly DependencyProperty TextSourceProperty =
			DependencyProperty.RegisterAttached("TextSource", typeof(string), s_ThisType, new PropertyMetadata(textSource_Changed));

		public static readonly DependencyProperty HyperlinkStyleProperty =
			DependencyProperty.RegisterAttached("HyperlinkStyle", typeof(Style), s_ThisType);

		public static readonly DependencyProperty ParagraphStyleProperty =
			DependencyProperty.RegisterAttached("ParagraphStyle", typeof(Style), s_ThisType);

		private static void textSource_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var richTextBox = d as RichTextBox;
			var textToParse = (string)e.NewValue;

			// Null or empty text, or a target that is not a RichTextBox, leaves the existing
			// content untouched.
			if (richTextBox != null && !string.IsNullOrEmpty(textToParse))
			{
				FlowDocument fd = new FlowDocument();
				fd.PagePadding = new Thickness(0);
				Paragraph par = new Paragraph();
				Style paragraphStyle = GetParagraphStyle(d);
				if(paragraphStyle != null)
					par.Style = paragraphStyle;

				fd.Blocks.Add(par);
				richTextBox.Document = fd;

				// Holds the index just past the last consumed match; fixUrl advances it, and the
				// text after the final match is appended below.
				int lastURLPosition = 0;
				Style linkStyle = GetHyperlinkStyle(d);
				foreach (Match m in s_RegexURL.Matches(textToParse))
				{
					fixUrl(linkStyle, textToParse, par, ref lastURLPosition, m);
				}

				if (lastURLPosition < textToParse.Length)
				{
					par.Inlines.Add(new Run(textToParse.Substring(lastURLPosition)));
				}
			}
		}

		private static void fixUrl(Style linkStyle, string textToParse, Paragraph paragraph, ref int lastURLPosition, Match match)
		{
			// Example: in "see a.com now", the match at index 4 with length 5 first adds "see " as
			// a run, then the link "a.com", and sets the position to 9, so " now" is appended
			// after the loop.
			if (match.Index != lastURLPosition)
			{
				var substring = textToParse.Substring(lastURLPosition, match.Index - lastURLPosition);
				paragraph.Inlines.Add(new Run(substring));
			}

			var hyperlink = new Hyperlink(new Run(match.Value));
			if (linkStyle != null)
			{
				hyperlink.Style = linkStyle;
			}
			else
			{
				hyperlink.Foreground = new SolidColorBrush(Colors.Blue);
				hyperlink.TextDecorations = TextDecorations.Underline;
				hyperlink.Cursor = Cursors.Hand;
			}

			var url = match.Value;
			if (!url.Contains("://"))
			{
				url = "http://" + url;
			}

			bool wasShortenedOnce = false;
			while(url.Length > 7)
			{
				Uri uri;
				if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
				{
					if(url.LastIndexOf('/') > 8 || wasShortenedOnce == false)
						hyperlink.NavigateUri = uri;
					break;
				}
				
				url = url.Substring(0, url.Length - 1);
				wasShortenedOnce = true;
			}

			hyperlink.RequestNavigate += link_RequestNavigate;
			paragraph.Inlines.Add(hyperlink);
			lastURLPosition = match.Index + match.Length;
		}

		static void link_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// The address is passed as a string, so the browse action receives whatever
			// NavigateUri held.
			ActionBrowseToUri actionBrowseToUri = new ActionBrowseToUri {URL = e.Uri.ToString()};
			actionBrowseToUri.InvokeManual();
		}

		/// <summary>
		/// TextBlock variant: it clears the inlines and adds each match as an inner TextBlock
		/// styled like a link, with no navigation handler attached.
		/// </summary>
		private static void textSource_ChangedTextBlock(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var textBlock = d as TextBlock;
			var textToParse = (string)e.NewValue;

			if (textBlock != null && !string.IsNullOrEmpty(textToParse))
			{
				textBlock.Inlines.Clear();

				int lastPosition = 0;
				foreach (Match m in s_RegexURL.Matches(textToParse))
				{
					if (m.Index != lastPosition)
					{
						var substring = textToParse.Substring(lastPosition, m.Index - lastPosition);
						textBlock.Inlines.Add(new Run(substring));
					}

					TextBlock clickableTextBlock = new TextBlock(new Run(m.Value));
					Style linkStyle = GetHyperlinkStyle(textBlock);
					if (linkStyle != null)
					{
						clickableTextBlock.Style = linkStyle;
					}
					else
					{
						clickableTextBlock.Foreground = new SolidColorBrush(Colors.Blue);
						clickableTextBlock.TextDecorations = TextDecorations.Underline;
						clickableTextBlock.Cursor = Cursors.Hand;
					}

					clickableTextBlock.Text = m.Value;
					textBlock.Inlines.Add(clickableTextBlock);
					lastPosition = m.Index + m.Length;
				}

				if (lastPosition < textToParse.Length)
				{
					textBlock.Inlines.Add(new Run(textToParse.Substring(lastPosition)));
				}
			}
		}
		
		public static string GetTextSource(DependencyObject obj)
		{
			return (string)obj.GetValue(TextSourceProperty);
		}

		public static void SetTextSource(DependencyObject obj, string value)
		{
			obj.SetValue(TextSourceProperty, value);
		}

		public static Style GetHyperlinkStyle(DependencyObject obj)
		{
			return (Style)obj.GetValue(HyperlinkStyleProperty);
		}

		public static void SetHyperlinkStyle(DependencyObject obj, Style value)
		{
			obj.SetValue(HyperlinkStyleProperty, value);
		}

		public static Style GetParagraphStyle(DependencyObject obj)
		{
			return (Style)obj.GetValue(ParagraphStyleProperty);
		}

		public static void SetParagraphStyle(DependencyObject obj, Style value)
		{
			obj.SetValue(ParagraphStyleProperty, value);
		}
	}
}
