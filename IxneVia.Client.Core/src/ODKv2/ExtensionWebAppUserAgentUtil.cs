/*
 * Decides for each CEF request whether to override the user agent. Hosts listed in a web app's
 * ExternallyConnectable matches get the client user agent, while a fixed set of ignored domains
 * are claimed with no custom value. The constructor parses the match patterns once into an
 * exact-host set and a substring list, and UseIxneviaClientUA consults both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Features;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.ODKv2
{
    internal class ExtensionWebAppUserAgentUtil
    {
        protected static ILogger _logger = LogHelper.GetLogger();
        private HashSet<string> replaceUADomain; 
		private List<string> replaceUADomainRegex;

        /// <summary>
        /// Fragments matched against request hosts both exactly and as substrings; a hit returns
        /// true with a null user agent.
        /// </summary>
        public static readonly HashSet<string> kIgnoreDomain = new HashSet<string>
        {
            "google-analytics.",
            "ixnevia.",
            "google.",
            "googlesyndication",
        };

        public ExtensionWebAppUserAgentUtil(WebAppSettings webAppSettings)
        {
            replaceUADomain = new HashSet<string>();
            replaceUADomainRegex = new List<string>();
            
            // With no settings, or with DisableOWUserAgent set, both collections stay empty, so
            // only the ignored domains can match.
            if (webAppSettings == null || webAppSettings.ExternallyConnectable == null)
            {
                return;
            }

            if (webAppSettings.DisableOWUserAgent)
            {
                return;
            }

            foreach (var item in webAppSettings.ExternallyConnectable?.Matches)
            {
                try
                {
                    var indexOfScheme = item.IndexOf("://");                    
                    string content = item.Substring(indexOfScheme + "://".Length); //strip scheme

                    if (content.StartsWith("*."))
                    {
                        var host = content.Substring(2);
                        replaceUADomainRegex.Add(host);
                    }
                    else if (!string.IsNullOrEmpty(content))
                    {
                        replaceUADomain.Add(content);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogWarningEx($"set UA from entry '{item}' error", e);
                }
            }
        }

        public bool UseIxneviaClientUA(CefUrlParts requestUrlParts, out string customUserAgent)
        {
            customUserAgent = null;
            try
            {
                if (!CommonFeatures.kUseNaiveCEFUA.Enabled)
                {
                    return false; //don't apply override
                }

                if (requestUrlParts.Scheme == "ixnevia-extension")
                {
                    return false; //don't apply override
                }

                var reuestHost = requestUrlParts.Host;

                if (kIgnoreDomain.Contains(reuestHost))
                {
                    return true;
                }

                if (kIgnoreDomain?.FirstOrDefault(host => reuestHost.Contains(host)) != null)
				{
					return true;
				}

                if (replaceUADomain.Contains(reuestHost))
                {
                    customUserAgent = UserAgents.IxneviaClientUserAgent;
                    return true;
                }

                // Wildcard entries match by substring: host "a.example.com" contains the stored
                // "example.com".
                if (replaceUADomainRegex?.FirstOrDefault(host => reuestHost.Contains(host)) != null)
                {
                    customUserAgent = UserAgents.IxneviaClientUserAgent;
                    return true;
                }
            }
            catch (Exception) { }

            return false;
        }

    }
}
