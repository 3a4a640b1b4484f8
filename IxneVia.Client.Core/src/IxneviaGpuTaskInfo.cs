/*
 * Decides whether shared textures may be used for a GPU task by checking its command line for an
 * AMD switchable-device switch.
 */
using System;
using IxneVia.Client.Core;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core
{
    public class IxneviaGpuTaskInfo : IxneviaTaskInfo
    {
        protected override void OnCommandLineReady()
        {
            // A plain substring test, so the switch counts as present anywhere in the command
            // line.
            if (CommandLine.Contains(kCEFAmdSwitchableDeviceSwitch))
            {
                _is_amd_switchable_device = true;
                s_Logger.LogWarning("CEF AMD switchable device detected");
            }
            else
            {
                _is_amd_switchable_device = false;
            }
        }

        public bool IsSharedTextureEnabled
        {
            get
            {
                // The flag stays null until OnCommandLineReady runs, and until then shared
                // textures count as enabled; afterwards they are enabled only when the switch is
                // absent.
                if (_is_amd_switchable_device == null)
                    return true;
                return !_is_amd_switchable_device.Value;
            }
        }

        public IxneviaGpuTaskInfo() : base(null)
        {

        }

        private const string kCEFAmdSwitchableDeviceSwitch = "--amd-switchable";
        private bool? _is_amd_switchable_device = null;
    }
}
