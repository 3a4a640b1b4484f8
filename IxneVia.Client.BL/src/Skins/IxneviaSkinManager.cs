/*
 * Links the current skin to settings, extension removal and the in-game overlay. Choosing a skin
 * stores its UID in the general settings, and removing the skin extension that is in use resets
 * the choice to none. Loading a skin adds FPS image and cursor folder paths to the skin's extra
 * data. Those paths go to the overlay whenever the skin changes or a game gets injected.
 * IxneviaSkinParameters turns the store's component booleans into a list of enum values.
 */
using IxneVia.Client.BL.Framework.Settings;
using ExtensionRemovedEventArgs = IxneVia.Client.BL.Managers.ExtensionRemovedEventArgs;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.ODKv2.Managers.DataManager;
using IxneVia.Client.BL.Skins.Framework;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.CommonUtils.SharedFramework;
using Ixnevia.Extensions;
using System;
using System.Collections.Generic;
using System.IO;

namespace IxneVia.Client.BL.Skins
{
	public class IxneviaSkinManager : SkinManager<IxneviaSkinParameters>
	{
		/// <summary>
		/// The constructor hooks extension removal, skin changes and game injection, so the overlay
		/// follows every later change.
		/// </summary>
		public IxneviaSkinManager(ISynchronizationContext i_SyncContext, ExtensionDataManager i_ExtensionDataManager)
			: base(i_SyncContext)
		{
			i_ExtensionDataManager.ExtensionRemoved += ExtensionDataManager_ExtensionRemoved;
			CurrentSkinChanged += IxneviaSkinManager_CurrentSkinChanged;

			initEventHandlersForOverlaySkin();
		}

		void IxneviaSkinManager_CurrentSkinChanged(bool i_WasSkinDirectlySetByUser)
		{
			applyOverlaySkinIfNecessary();
		}

		private void ExtensionDataManager_ExtensionRemoved(object i_Sender, ExtensionRemovedEventArgs i_E)
		{
			// Clearing the skin also stores an empty id in the settings through
			// SetCurrentSkinParameters.
			if (i_E.ExtensionData.Type == ExtensionType.Skin && i_E.ExtensionData.UID == GetCurrentSkinId())
			{
				this.SetCurrentSkinParameters(null);
			}
		}

		public string GetCurrentSkinId()
		{
			// Null while no skin is set.
			if (m_CurrentSkinParameters == null)
			{
				return null;
			}

			return m_CurrentSkinParameters.Uid;
		}

		protected override string SkinDescriptionXAMLPath
		{
			get
			{
				return "IxneVia.Client.BL.Skins.IxneviaSkinDescription.xaml";
			}
		}

		public override void SetCurrentSkinParameters(IxneviaSkinParameters i_SkinParameters, bool i_WasDirectlySetByUser = false)
		{
			// The setting is written and saved without waiting before the base call applies the
			// skin; null is stored as an empty string.
			SettingsBL.StaticGeneral.SelectedSkinAppId.Value = i_SkinParameters != null ? i_SkinParameters.Uid : "";
			SettingsBL.StaticGeneral.SaveAsync();

			base.SetCurrentSkinParameters(i_SkinParameters, i_WasDirectlySetByUser);
		}

		protected override void onLoadSkin(IxneviaSkinParameters i_SkinParameters, ref Skin i_Skin, bool i_IsPlaceholder)
		{
			// A real skin gets paths inside its own folder, for example PathOnDisk\Images\FPS.png;
			// a placeholder gets null values under the same keys, so both keys are present either
			// way.
			if (!i_IsPlaceholder)
			{
				i_Skin.ExtraData.Add("FpsPNGFilePath", Path.Combine(i_SkinParameters.PathOnDisk, @"Images\FPS.png"));
				i_Skin.ExtraData.Add("CursorFolderPath", Path.Combine(i_SkinParameters.PathOnDisk, "Cursors"));
			}
			else
			{
				i_Skin.ExtraData.Add("FpsPNGFilePath", null);
				i_Skin.ExtraData.Add("CursorFolderPath", null);
			}
		}

		#region Overlay Skin

		private void initEventHandlersForOverlaySkin()
		{
			LoginSession.Instance.ProcessManager.GameInjected += ProcessManager_GameInjected;
		}

		private void ProcessManager_GameInjected(object sender, Managers.GameInjectEventArgs e)
		{
			applyOverlaySkinIfNecessary();
		}

		private void applyOverlaySkinIfNecessary()
		{
			// Nothing is sent while skins are refreshing or when no process is injected.
			if (this.IsRefreshing || LoginSession.Instance.OverlayService.Model.CurrentInjectedProcess == null)
				return;

			string fpsPath = null;
			string cursorFolder = null;

			// Without a current skin or either key, both paths stay null and go to the overlay
			// that way.
			if (m_CurrentSkinParameters != null && this.CurrentSkin != null && this.CurrentSkin.ExtraData.ContainsKey("FpsPNGFilePath") && this.CurrentSkin.ExtraData.ContainsKey("CursorFolderPath"))
			{
				fpsPath = CurrentSkin.ExtraData["FpsPNGFilePath"] as string;
				cursorFolder = CurrentSkin.ExtraData["CursorFolderPath"] as string;
			}

			// Exceptions from the overlay are swallowed so a failure there does not break skin
			// changes or the injection handler.
			try
			{
				LoginSession.Instance.OverlayService.SetOverlaySkin(fpsPath, 0, cursorFolder);
			}
			catch
			{
			}
		}

		#endregion
	}

	public class IxneviaSkinParameters : SkinParameters
	{
		public string Uid { get; protected set; }

		public IxneviaSkinParameters(string i_Uid, string i_PathOnDisk, IxneVia.BL.Interfaces.Service.Store.SkinComponents i_Components)
			: base(i_PathOnDisk)
		{
			this.Uid = i_Uid;
			this.Components = SkinComponentsBooleansToEnumList(i_Components);
		}

		/// <summary>
		/// Expects non-null components. The order is fixed as Dock, Sounds, Cursor, Fps, Windows,
		/// Colors; for example, HasDock and HasFps give [Dock, Fps], and all false gives an empty
		/// list.
		/// </summary>
		private List<SkinComponentsEnum> SkinComponentsBooleansToEnumList(IxneVia.BL.Interfaces.Service.Store.SkinComponents i_Components)
		{
			List<SkinComponentsEnum> realComponents = new List<SkinComponentsEnum>();
			if (i_Components.HasDock)
			{
				realComponents.Add(SkinComponentsEnum.Dock);
			}
			if (i_Components.HasSounds)
			{
				realComponents.Add(SkinComponentsEnum.Sounds);
			}
			if (i_Components.HasCursors)
			{
				realComponents.Add(SkinComponentsEnum.Cursor);
			}
			if (i_Components.HasFps)
			{
				realComponents.Add(SkinComponentsEnum.Fps);
			}
			if (i_Components.HasWindows)
			{
				realComponents.Add(SkinComponentsEnum.Windows);
			}
			if (i_Components.HasColors)
			{
				realComponents.Add(SkinComponentsEnum.Colors);
			}
			return realComponents;
		}
	}
}
