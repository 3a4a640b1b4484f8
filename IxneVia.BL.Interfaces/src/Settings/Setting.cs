using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxneVia.BL.Interfaces.Settings
{
    /// <summary>
    /// Base for every setting: Key names it and Errors collects validation messages, starting
    /// empty.
    /// </summary>
    [Serializable]
    public abstract class Setting
    {
        /// <summary>
        /// Validates the setting and returns if it was successful or not
        /// </summary>
        public abstract bool Validate();

        [JsonIgnore]
        public string Key { get; private set; }
        [JsonIgnore]
        public List<string> Errors { get; protected set; }

        /// <summary>
        /// Key is set only here; Setting gives it no public setter.
        /// </summary>
        public Setting(string key)
        {
            this.Errors = new List<string>();
            this.Key = key;
        }
    }
}
