/*
 * Stores campaign records and campaign token lists as JSON strings in the generic settings of
 * LoginSession's SettingsManager. For a campaign name such as "spring", the CampaignsInfo record
 * lives under "campaigns.spring" and the token lists under "campaigns.spring.privateTokens" and
 * "campaigns.spring.publicTokens". Every change reads the whole stored string, edits the
 * deserialized object and writes the whole string back, so a later write replaces an earlier one.
 * Public methods report success as a bool, hand results out through out parameters, and return
 * false before touching storage when LoginSession or its SettingsManager is missing.
 */
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Web;
using Newtonsoft.Json;
using System.Linq;
using IxneVia.BL.Interfaces.ODKv2.Campaigns;
using System.Collections.Generic;
using System;

namespace IxneVia.Client.BL.Managers.Campaigns
{
  internal static class CampaignsRepository
  {
    private const string kCampaignSettingsNamespace = "campaigns";
    /// <summary>
    /// "{0}" takes the campaign name; the token keys append their suffix to this same format, so a
    /// single string.Format fills each key.
    /// </summary>
    private const string kCampaignSettings = kCampaignSettingsNamespace + ".{0}";
    private const string kCampaignPrivateTokens = kCampaignSettings + ".privateTokens";
    private const string kCampaignPublicTokens = kCampaignSettings + ".publicTokens";

    private static readonly ILogger _logger = LogHelper.GetLogger();
    
    /// <summary>
    /// Returns true with info null when nothing is stored under the key, so callers must handle a
    /// null record. False means the settings service is missing or reading or parsing failed.
    /// </summary>
    public static bool GetAllCampaignsInfo(string campaignName, out CampaignsInfo info)
    {
      var campaignKey = string.Format(kCampaignSettings, campaignName);
      if (GetCampaignsInfo(campaignKey, out info))
      {
        return true;
      }

      return false;
    }
    
    /// <summary>
    /// Searches only the general Campaigns list, matching on ExtensionID rather than ID, and
    /// returns the first match.
    /// </summary>
    public static bool GetExtensionCampaign(string campaignName, string extensionId, out Campaign campaign)
    {
      campaign = null;

      if(IsRequiredServiceUnavailable())
      {
        return false;
      }

      if (string.IsNullOrEmpty(campaignName) || string.IsNullOrEmpty(extensionId))
      {
        _logger.LogError("GetExtensionCampaign: Missing campaign name or extension ID");
        return false;
      }

      CampaignsInfo info;
      var campaignKey = string.Format(kCampaignSettings, campaignName);
      
      // A failed read is only logged; info stays null, campaign becomes null and the method
      // returns false.
      if (!GetCampaignsInfo(campaignKey, out info))
      {
        _logger.LogError("GetExtensionCampaign: Failed to get info for campaign " + campaignName);
      }
      campaign = info?.Campaigns?.FirstOrDefault(cmpn => cmpn.ExtensionID == extensionId);

      return campaign != null;
    }
    
    public static bool RemoveCampaigns(string campaignName, List<Campaign> campaigns)
    {
      if (IsRequiredServiceUnavailable())
      {
        return false;
      }

      if (campaigns == null || string.IsNullOrEmpty(campaignName))
      {
        _logger.LogError("Cannot remove null campaigns or empty campaignName");
        return false;
      }

      var success = true;
      // Uses & rather than &&, so every campaign is still attempted after a failure. The result is
      // true only when all removals succeed, and true for an empty list. Each removal reloads and
      // rewrites the whole stored record.
      campaigns.ForEach(cmpn => success &= RemoveExtensionCampaign(campaignName, cmpn.ExtensionID));

      return success;
    }

    /// <summary>
    /// Looks the campaign up first, so a missing one fails with a log before
    /// DeleteExtensionCampaign loads the record again and removes it.
    /// </summary>
    public static bool RemoveExtensionCampaign(string campaignName, string extensionId)
    {
      if (IsRequiredServiceUnavailable())
      {
        return false;
      }

      if (string.IsNullOrEmpty(extensionId) || string.IsNullOrEmpty(campaignName))
      {
        _logger.LogError("RemoveCampaign - missing info for deletion");
        return false;
      }

      Campaign regCampaign;
      if (!GetExtensionCampaign(campaignName, extensionId, out regCampaign))
      {
        _logger.LogError("Failed to get campaign that's targered for deletion");
        return false;
      }
      var err = "Did not find " + campaignName + " campaign for extension " + extensionId + " on deletion request";
      if (regCampaign == null)
      {
        _logger.LogError(err);
        return false;
      }

      return DeleteExtensionCampaign(campaignName, extensionId);
    }

    /// <summary>
    /// Replaces the whole stored record with the serialized info; a serialization or storage
    /// exception is logged and returns false.
    /// </summary>
    public static bool UpdateCampaignsInfo(string campaignName, CampaignsInfo info)
    {
      if (IsRequiredServiceUnavailable())
      {
        return false;
      }

      if(info == null || string.IsNullOrEmpty(campaignName))
      {
        _logger.LogError("UpdateCampaignsInfo: missing parameter");
        return false;
      }
      
      var settingsManager = LoginSession.Instance.SettingsManager;
      var campaignKey = string.Format(kCampaignSettings, campaignName);

      try
      {
        var serializedObj = JsonConvert.SerializeObject(info);
        settingsManager.GenericSettings.Put(campaignKey, serializedObj);
      }
      catch (Exception ex)
      {
        _logger.LogErrorEx("UpdateCampaignsInfo: Failed to serialize and set campaigns info", ex);
        return false;
      }

      return true;
    }
    
    public static bool GetPublicTokens(string campaignName, out List<string> publicTokens)
    {
      return GetTokens(campaignName, eTokenType.Public, out publicTokens);
    }

    public static bool GetPrivateTokens(string campaignName, out List<string> privateTokens)
    {
      return GetTokens(campaignName, eTokenType.Private, out privateTokens);
    }

    /// <summary>
    /// tokens starts as an empty list, so callers get a non-null list on the early returns and when
    /// no list has been stored, which counts as success. A read or parse exception returns false
    /// and leaves the empty list.
    /// </summary>
    private static bool GetTokens(string campaignName, eTokenType type, out List<string> tokens)
    {
      tokens = new List<string>();

      if (IsRequiredServiceUnavailable())
      {
        return false;
      }

      if (string.IsNullOrEmpty(campaignName))
      {
        _logger.LogError("GetPrivateTokens: missing parameter");
        return false;
      }
      
      var settingsManager = LoginSession.Instance.SettingsManager;
      var campaignKey = GetTokenKey(campaignName, type);
      // GetTokenKey yields an empty string for a type other than Private or Public.
      if (string.IsNullOrEmpty(campaignKey))
      {
        _logger.LogError("GetTokens: Could not get campaign key");
        return false;
      }

      try
      {
        var serializedTokens = settingsManager.GenericSettings.Get(campaignKey);
        if (serializedTokens != null)
        {
          tokens = JsonConvert.DeserializeObject<List<string>>(serializedTokens);
        }
      }
      catch (Exception ex)
      {
        _logger.LogErrorEx("GetTokens: Failed to get and parse tokens", ex);
        return false;
      }

      return true;
    }

    public static bool AddPrivateCampaignToken(string campaignName, string token)
    {
      return AddCampaignToken(campaignName, eTokenType.Private, token);
    }

    public static bool AddPublicCampaignToken(string campaignName, string token)
    {
      return AddCampaignToken(campaignName, eTokenType.Public, token);
    }

    /// <summary>
    /// A token already in the list returns true without writing, so this method stores each token
    /// at most once. A missing list starts empty.
    /// </summary>
    private static bool AddCampaignToken(string campaignName, eTokenType type, string token)
    {
      if (IsRequiredServiceUnavailable())
      {
        return false;
      }

      var settingsManager = LoginSession.Instance.SettingsManager;
      var campaignKey = GetTokenKey(campaignName, type);
      try
      {
        List<string> tokens;
        var serializedTokens = settingsManager.GenericSettings.Get(campaignKey);
        if (serializedTokens != null)
        {
          tokens = JsonConvert.DeserializeObject<List<string>>(serializedTokens);
          if (tokens.Exists(tkn => tkn == token))
          {
            return true;
          }
        }
        else
        {
          tokens = new List<string>();
        }

        tokens.Add(token);
        serializedTokens = JsonConvert.SerializeObject(tokens);
        settingsManager.GenericSettings.Put(campaignKey, serializedTokens);
      }
      catch (Exception ex)
      {
        _logger.LogErrorEx("AddCampaignToken: Failed to add", ex);
        return false;
      }

      return true;
    }

    public static bool DeletePrivateCampaignToken(string campaignName, string token)
    {
      return DeleteCampaignToken(campaignName, eTokenType.Private, token);
    }

    public static bool DeletePublicCampaignToken(string campaignName, string token)
    {
      return DeleteCampaignToken(campaignName, eTokenType.Public, token);
    }

    /// <summary>
    /// Reads through GetTokens, so its service and name checks apply. RemoveAll drops every copy of
    /// the token; when none is found, nothing is written and false is returned.
    /// </summary>
    private static bool DeleteCampaignToken(string campaignName, eTokenType type, string token)
    {
      List<string> tokens;
      if (!GetTokens(campaignName, type, out tokens))
      {
        return false;
      }

      var settingsManager = LoginSession.Instance.SettingsManager;
      var campaignKey = GetTokenKey(campaignName, type);
      if (tokens.RemoveAll(tkn => tkn == token) == 0)
      {
        _logger.LogError("Couldn't find token " + token + " to delete");
        return false;
      }

      try
      {
        var serializedTokens = JsonConvert.SerializeObject(tokens);
        settingsManager.GenericSettings.Put(campaignKey, serializedTokens);
      }
      catch (Exception ex)
      {
        _logger.LogErrorEx("DeleteCampaignToken: Failed to delete", ex);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Matches participating campaigns by ID, removes the first match and rewrites the whole
    /// record. When nothing is stored, the null-conditional chain yields null and the method
    /// returns false.
    /// </summary>
    public static bool DeleteParticipatingCampaign(string campaignName, string campaignID)
    {
      CampaignsInfo info;
      if (!GetAllCampaignsInfo(campaignName, out info))
      {
        return false;
      }
      
      var campaign = info?.Participating?.FirstOrDefault(cmpn => cmpn.ID == campaignID);
      if (campaign == null)
      {
        _logger.LogError("DeleteParticipatingCampaign: Failed to find campaign " + campaignID);
        return false;
      }
      
      if (!info.Participating.Remove(campaign))
      {
        _logger.LogError("DeleteParticipatingCampaign: Failed to remove campaign " + campaignID);
        return false;
      }

      _logger.LogInfo("DeleteParticipatingCampaignDeleted campaign " + campaignID);
      return UpdateCampaignsInfo(campaignName, info);
    }

    /// <summary>
    /// Maps a token type to its settings key; any other type yields an empty string, which
    /// GetTokens treats as failure.
    /// </summary>
    private static string GetTokenKey(string campaignName, eTokenType type)
    {
      var res = string.Empty;

      switch (type)
      {
        case eTokenType.Private:
          res = string.Format(kCampaignPrivateTokens, campaignName);
          break;
        case eTokenType.Public:
          res = string.Format(kCampaignPublicTokens, campaignName);
          break;
      }

      return res;
    }

    /// <summary>
    /// Returns true with info null when the key is absent, and false when the service is missing or
    /// the read or deserialization throws.
    /// </summary>
    private static bool GetCampaignsInfo(string campaignKey, out CampaignsInfo info)
    {
      info = null;

      if (IsRequiredServiceUnavailable())
      {
        return false;
      }

      var settingsManager = LoginSession.Instance.SettingsManager;
      try
      {
        var serializedCampaigns = settingsManager.GenericSettings.Get(campaignKey);
        if(serializedCampaigns != null)
        {
          info = JsonConvert.DeserializeObject<CampaignsInfo>(serializedCampaigns);
        }
      }
      catch (Exception ex)
      {
        _logger.LogErrorEx("Failed to get and deserialize campaigns", ex);
        return false;
      }

      return true;
    }
    
    /// <summary>
    /// Has no service check of its own. It is reached through RemoveExtensionCampaign, which checks
    /// first and has already found a matching campaign. Only the first campaign with the given
    /// ExtensionID is removed.
    /// </summary>
    private static bool DeleteExtensionCampaign(string campaignName, string extensionId)
    {
      var settingsManager = LoginSession.Instance.SettingsManager;
      var campaignKey = string.Format(kCampaignSettings, campaignName);
      
      CampaignsInfo info;
      if (!GetCampaignsInfo(campaignKey, out info))
      {
        _logger.LogError("DeleteExtensionCampaign: Failed to get campaigns info");
        return false;
      }

      var campaign = info.Campaigns.FirstOrDefault(cmpn => cmpn.ExtensionID == extensionId);
      if (campaign == null)
      {
        _logger.LogError("DeleteExtensionCampaign: Failed to find campaign");
        return false;
      }

      info.Campaigns.Remove(campaign);

      try
      {
        var serializedCampaigns = JsonConvert.SerializeObject(info);
        settingsManager.GenericSettings.Put(campaignKey, serializedCampaigns);
      }
      catch (Exception ex)
      {
        _logger.LogErrorEx("DeleteExtensionCampaign: Failed to update database", ex);
        return false;
      }

      return true;
    }

    /// <summary>
    /// The service counts as unavailable when there is no LoginSession instance or that instance
    /// has no SettingsManager.
    /// </summary>
    private static bool IsRequiredServiceUnavailable()
    {
      if(LoginSession.Instance == null)
      {
        return true;
      }

      if(LoginSession.Instance.SettingsManager == null)
      {
        return true;
      }

      return false;
    }
  }
}
