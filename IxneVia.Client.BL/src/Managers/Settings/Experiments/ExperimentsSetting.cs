/*
 * Stores and reads A/B testing parameters as one JSON dictionary under the key
 * experiments.parameters in the logged-in session's generic settings. Single-experiment lookups
 * read the whole dictionary through GetABTestingParamters each time. Apart from a null dictionary
 * given to the setter, every method returns false or null when there is no session or settings
 * manager.
 */
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Collections.Generic;

namespace IxneVia.Client.BL.Managers.Settings.Experiments
{
    public static class ExperimentsSetting
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        private const string kExperimentsSettingNamespace = "experiments";

        //ABTesting Parameters
        private const string kABTestingParametes = kExperimentsSettingNamespace+ ".parameters";

        public static bool SetABTestingParamters(Dictionary<string, string> parameters)
        {
            // A null dictionary counts as success and leaves any stored parameters untouched.
            if (parameters == null) return true;
            if (LoginSession.Instance == null) return false;
            var manager = LoginSession.Instance.SettingsManager;
            if (manager == null) return false;
            string value = string.Empty;
            try
            {
                value = JsonConvert.SerializeObject(parameters, Formatting.Indented);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Fail to serialize ab-testing parameters:"+parameters.ToString(), ex);
                return false;
            }
            // The indented JSON text is stored as is, replacing any earlier dictionary.
            return manager.GenericSettings.Put(kABTestingParametes, value);
        }
        public static bool GetABTestingParamters(out Dictionary<string,string> parameters)
        {
            parameters = null;
            if (LoginSession.Instance == null) return false;
            var manager = LoginSession.Instance.SettingsManager;
            if (manager == null) return false;

            parameters = manager.GenericSettings.
                Get<Dictionary<string, string>>(kABTestingParametes);
            // True only when a dictionary was stored and read back; otherwise parameters stays
            // null.
            return parameters != null;
        }
        public static bool HasExperimentKey(string expName)
        {
            Dictionary<string, string> parameters = null;
            if(!GetABTestingParamters(out parameters))
            {
                return false;
            }
            return parameters.ContainsKey(expName);

        }

        /// <summary>
        /// Null is returned for a missing key as well as for missing parameters.
        /// </summary>
        public static string GetExperimentValue(string expName)
        {
            Dictionary<string, string> parameters = null;
            if (!GetABTestingParamters(out parameters))
            {
                return null;
            }
            if(!parameters.ContainsKey(expName))
            {
                return null;
            }
            return parameters[expName];
        }
    }
}
