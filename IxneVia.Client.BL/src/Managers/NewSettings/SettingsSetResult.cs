using System.Collections.Generic;
using ODKv2API;

namespace IxneVia.Client.BL.Managers.NewSettings
{
    /// <summary>
    /// The answer to writing a category of settings, as the apps' callbacks receive it: success,
    /// or the first error (Errors holds every validation error).
    /// </summary>
    public class SettingsSetResult : JSFunctionBaseResult
    {
        public SettingsSetResult(bool success = true, string error = null)
        {
            Success = success;
            Error = error;
        }

        public List<string> Errors { get; set; } = new List<string>();
    }

    /// <summary>
    /// The answer to writing the games' settings or hotkeys; ResultCode is the game's class id the
    /// change was for, 0 for the global settings.
    /// </summary>
    public class GamesSettingsSetResult : SettingsSetResult
    {
        public GamesSettingsSetResult(int resultCode = 0, bool success = true, string error = null)
            : base(success, error)
        {
            ResultCode = resultCode;
        }

        public int ResultCode { get; set; }
    }
}
