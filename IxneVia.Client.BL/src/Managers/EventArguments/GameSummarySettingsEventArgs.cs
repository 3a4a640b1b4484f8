/*
 * Event payload pairing a settings key with its data string, both read-only after construction.
 */
using System;

namespace IxneVia.Client.BL.Managers.EventArguments
{
    public class GameSummarySettingsEventArgs : EventArgs
    {
        public GameSummarySettingsEventArgs(string key, string data)
        {
            Key = key;
            Data = data;
        }

        public string Key { get; private set; }

        public string Data { get; private set; }
    }
}
