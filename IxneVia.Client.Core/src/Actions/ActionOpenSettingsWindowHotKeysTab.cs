/*
 * Opens the settings window on its hotkeys tab and can move keyboard focus to one hotkey's text
 * box. It finds the tab by comparing each tab header string with the localized hotkeys header,
 * selects it, then opens the window. When HotKeyIdToFocusOn is not "None", focusing is posted at
 * Render priority so that it runs after this method returns. The standard hotkeys list is searched
 * first, then the hotkeys of web-app extensions owned by the browser given by OriginBrowserID.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Controls;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.Core.Locales;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core;

namespace IxneVia.Client.Core.Actions
{
	public class ActionOpenSettingsWindowHotKeysTab : TriggerAction<UIElement>
	{
		public static readonly Type s_ThisType = typeof(ActionOpenSettingsWindowHotKeysTab);
		/// <summary>
		/// OriginBrowserID limits the extension search to ExtensionWebApp entries whose
		/// IsOwnedBrowser returns true for it.
		/// </summary>
		public static readonly DependencyProperty OriginBrowserIDProperty = DependencyProperty.Register("OriginBrowserID", typeof(int), s_ThisType);
		public static readonly DependencyProperty HotKeyIdToFocusOnProperty = DependencyProperty.Register("HotKeyIdToFocusOn", typeof (string), s_ThisType);

		protected override void Invoke(object parameter)
		{
			InvokeManual();
		}

		public int OriginBrowserID
		{
			get { return (int) GetValue(OriginBrowserIDProperty); }
			set { SetValue(OriginBrowserIDProperty, value); }
		}

		public string HotKeyIdToFocusOn
		{
			get { return (string) GetValue(HotKeyIdToFocusOnProperty); }
			set { SetValue(HotKeyIdToFocusOnProperty, value); }
		}

		public void InvokeManual()
		{
			WindowSettings windowSettings = null;

			try
			{
				windowSettings = WindowsManager.Instance.GetWindowInstance<WindowSettings>();

				// Tabs without a non-empty string header are skipped; the loop stops at the first
				// header equal to the hotkeys header.
				foreach (TabItem tabItem in windowSettings.SettingsTabControl.Items)
				{
					var settingsPageHeader = tabItem.Header as string;

					if (!string.IsNullOrEmpty(settingsPageHeader))
					{
						if (settingsPageHeader.Equals(ResourcesSettings.Settings_TabHeader_Hotkeys))
						{
							windowSettings.SettingsTabControl.SelectedItem = tabItem;

							if(HotKeyIdToFocusOn != "None")
							{
							    Dispatcher.BeginInvoke(
							    new Action(() =>
											{
							        focusPTRTextBox(tabItem, HotKeyIdToFocusOn);
							    }), System.Windows.Threading.DispatcherPriority.Render);
							}
							break;
						}
					}
				}

				// The window is opened even when no tab matched, in which case the tab selection
				// stays as it was.
				windowSettings = WindowsManager.Instance.OpenWindow<WindowSettings>();
			}
			catch (Exception ex)
			{
				WindowErrorMsg.ShowUnexpectedError(null, ex, "ActionOpenSettingsWindowHotKeysTab");
			}
		}

		public void InvokeManual(string i_SettingsPageHeader)
		{
		}

		private void focusPTRTextBox(TabItem tabItem, string i_HotKeyToFocusOn)
		{
			// Extension hotkeys are searched only when no standard hotkey has the requested name.
			if(tryFocusStandardHotKeyTextBox(tabItem, i_HotKeyToFocusOn))
				return;

			tryFocusExtensionHotKeyTextBox(tabItem, i_HotKeyToFocusOn);
		}

		private bool tryFocusStandardHotKeyTextBox(TabItem tabItem, string i_HotKeyToFocusOn)
		{
			var itemsControl = (tabItem.Content as FrameworkElement).FindName("PART_HotkeysList") as ItemsControl;
			foreach(IxneviaHotKey hotKey in itemsControl.Items)
			{
				// Standard hotkey names match case-sensitively, unlike the extension search, which
				// ignores case.
				if(hotKey.Name == i_HotKeyToFocusOn)
				{
					var container = itemsControl.ItemContainerGenerator.ContainerFromItem(hotKey);
					// A name match returns true even when no container exists for that item yet,
					// so no focus is set and the extension list is not tried.
					if (container != null)
					{
						var contentPresenter = container as ContentPresenter;
						// The text box is found by name inside the item's template instance, then
						// given keyboard focus and logical focus within its scope, and scrolled
						// into view.
						var textBlock = contentPresenter.ContentTemplate.FindName("PART_WindowHotKey", contentPresenter);
						var hotkeyTextBox = textBlock as TextBox;
						hotkeyTextBox.Focus();
						FocusManager.SetFocusedElement(contentPresenter, hotkeyTextBox);
						hotkeyTextBox.BringIntoView(new Rect(0, -100, 1, 100));
					}

					return true;
				}
			}

			return false;
		}

		private bool tryFocusExtensionHotKeyTextBox(TabItem tabItem, string i_HotKeyToFocusOn)
		{
			var itemsControl = (tabItem.Content as FrameworkElement).FindName("PART_ExtensionsHotkeysList") as ItemsControl;
			foreach(Extension extension in itemsControl.Items)
			{
				var extensionWebApp = extension as ExtensionWebApp;
				if (extensionWebApp == null)
					continue;

				if (!extensionWebApp.IsOwnedBrowser(OriginBrowserID))
					continue;

				foreach(IxneviaHotKey hotKey in extensionWebApp.Hotkeys)
				{
					if(!hotKey.Name.Equals(i_HotKeyToFocusOn, StringComparison.OrdinalIgnoreCase))
						continue;

					var contentPresenter = itemsControl.ItemContainerGenerator.ContainerFromItem(extension) as ContentPresenter;
					if(contentPresenter == null)
						continue;

					DataTemplate dataTemplate = contentPresenter.ContentTemplate;
					// When the container has no explicit template, the template selector is asked
					// for one so the nested hotkey list can still be located.
					if(dataTemplate == null && contentPresenter.ContentTemplateSelector != null)
					{
						dataTemplate = contentPresenter.ContentTemplateSelector.SelectTemplate(extensionWebApp, itemsControl);
					}

					// A missing container or template moves on to the next hotkey instead of
					// ending the search.
					if(dataTemplate == null)
						continue;

					var extensionHotKeysList = dataTemplate.FindName("PART_OneExtHotkeysList", contentPresenter) as ItemsControl;
					var hotkeyContainer = extensionHotKeysList.ItemContainerGenerator.ContainerFromItem(hotKey);
					var hotkeyContentPresenter = hotkeyContainer as ContentPresenter;
					if (hotkeyContentPresenter != null)
					{
						var textBlock = hotkeyContentPresenter.ContentTemplate.FindName("PART_WindowHotKey", hotkeyContentPresenter);
						var hotkeyTextBox = textBlock as TextBox;
						hotkeyTextBox.Focus();
						FocusManager.SetFocusedElement(hotkeyContentPresenter, hotkeyTextBox);
						hotkeyTextBox.BringIntoView(new Rect(0, -100, 1, 200));
					}
					// Once the container and template are found, true is returned even if this
					// hotkey's own container is missing.
					return true;
				}
			}

			return false;
		}
	}
}
