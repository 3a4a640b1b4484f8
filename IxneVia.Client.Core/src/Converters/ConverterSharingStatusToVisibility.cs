/*
 * Value converter that turns a dictionary of per-network sharing statuses into a Visibility,
 * driven by a parameter of the form "Network-State|State" or "ANY-State|State". The listed states
 * are OR-ed into one flag mask, and a status is accepted when all its bits lie inside that mask.
 * For a named network only that network's entry is tested; with ANY the element shows as soon as
 * one entry passes. Parse errors, too few parameter parts and non-dictionary values all yield
 * Collapsed.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace IxneVia.Client.Core.Converters
{
    public class ConverterSharingStatusToVisibility : IValueConverter
    {
        #region Public Methods
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visibilityValue = Visibility.Collapsed;
            eSocialNetwork currentSocialNetwork = eSocialNetwork.Facebook;
            eSharingStatus socialNetworkSharingStatusCheck;
            bool eitherNetworkOk = false;
            // parameter must be non-null; the part before the first '-' is the network or ANY, the
            // part after it is the accepted states, and any further parts are ignored.
            string[] computedParameters = parameter.ToString().Split('-');
            
            if (computedParameters.Length >= 2)
            {
                // An unknown network or state name makes Enum.Parse throw, which the catch turns
                // into Collapsed.
                try
                {
                    eitherNetworkOk = computedParameters[0].ToString().Equals("ANY");
                    if (!eitherNetworkOk)
                    {
                        currentSocialNetwork = (eSocialNetwork)Enum.Parse(typeof(eSocialNetwork), computedParameters[0].ToString());
                    }
                    string[] stringAcceptedStates = computedParameters[1].ToString().Split('|');
                    // Seeding with the first state and then OR-ing every state gives their union;
                    // "A|B" yields A | B.
                    socialNetworkSharingStatusCheck = (eSharingStatus)Enum.Parse(typeof(eSharingStatus), stringAcceptedStates[0]);
                    foreach (string strAcceptedState in stringAcceptedStates)
                    {
                        eSharingStatus tempStatus = (eSharingStatus)Enum.Parse(typeof(eSharingStatus), strAcceptedState);
                        socialNetworkSharingStatusCheck |= tempStatus;
                    }
                }
                catch
                {
                    // parse error - unbalanced quote, etc - fail silently
                    return visibilityValue;
                }

                Dictionary<eSocialNetwork, eSharingStatus> socialNetworkStats = value as Dictionary<eSocialNetwork, eSharingStatus>;

                if (socialNetworkStats != null)
                {
                    // Logs the chosen network's status even in "ANY" mode, where it stays
                    // Facebook; a network with no entry is logged as "none".
                    s_Logger.LogVerbose("SocialNetworkSharingStatus[{0}] == {1} ({2})", currentSocialNetwork, socialNetworkSharingStatusCheck, socialNetworkStats.ContainsKey(currentSocialNetwork) ? (object)socialNetworkStats[currentSocialNetwork] : "none");
                    if (!eitherNetworkOk)
                    {
                        // Passes when the entry's bits are a subset of the mask, so a zero status
                        // always passes; the network must have an entry, since the indexer throws
                        // otherwise.
                        if ((socialNetworkSharingStatusCheck & socialNetworkStats[currentSocialNetwork]) == socialNetworkStats[currentSocialNetwork])
                        {
                            visibilityValue = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // ANY mode stops at the first entry that passes; an empty dictionary
                        // leaves the result Collapsed.
                        foreach (eSharingStatus socialStateValue in socialNetworkStats.Values)
                        {
                            if ((socialNetworkSharingStatusCheck & socialStateValue) == socialStateValue)
                            {
                                visibilityValue = Visibility.Visible;
                                break;
                            }
                        }

                    }

                }
                else
                {
                    // Logged when the bound value is not the expected dictionary type, including
                    // null.
                    s_Logger.LogInfo("Unable to cast converter value to SocialNetworkSharingStatus, value is of type: " + (value == null ? "null" : value.GetType().Name));
                }
            }

            return visibilityValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
