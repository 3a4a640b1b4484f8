/*
 * Connects an account to VKontakte and shares videos and screenshots through its HTTP API.
 * Authorization opens a browser window, and the access token is read from the fragment of the
 * redirect URL. Every API call is a GET built from a copy of the base parameters plus
 * access_token. Network work runs in async actions on m_Actions, and results or status changes are
 * posted back as sync actions. Videos are posted to the wall with their YouTube link. A screenshot
 * passes through album lookup or creation, an upload server, the upload itself, photos.save and a
 * wall post. parseResponse turns every reply into a dictionary or null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Logging;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.Properties;
using IxneVia.Client.CommonUtils.Helper;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.vKontakteAdapters
{
  public class VKontakteService : AccountServiceBase
  {
    private const string k_ScreenshotsAlbumName = "Ixnevia";
    private const string k_ErrorKey = "Error";
    private const string k_SecureKey = "YOUR_SECURE_KEY";
    private const string k_ApplicationID = "YOUR_VK_APP_ID";
    private const string k_RedirectURL = "https://api.vkontakte.ru/blank.html";
    private const string k_ClientLogoutUrl = "http://vk.com/#VKontakteLogout";
    private const string k_ClientAuthorizationUrl = "https://api.vk.com/oauth/authorize?client_id={0}&scope={1}&redirect_uri={2}&response_type=token";
    private const string k_ClientAuthorizationLogoutUrl = "http://login.vk.com/?act=logout&from_host=vk.com&from_protocol=http";
    private const int k_ShareDescriptionMaxLength = 1024;
    private const string k_APISecuredRequestUrl = "https://api.vk.com/method/{0}";
    /// <summary>
    /// The dictionary passed in comes from parseResponse and is null when the reply was empty or
    /// could not be parsed.
    /// </summary>
    public delegate void ApiRequestCallback(IDictionary<string, object> i_Response);
    private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
    /// <summary>
    /// Holds the base query parameters. cloneBasicAPIRequest copies them for each request, so the
    /// keys a caller adds never end up in later requests.
    /// </summary>
    private Dictionary<string, string> m_BasicAPIRequestParams;
    private readonly eApplicationRights r_ApplicationRights;
    /// <summary>
    /// Set by doConnect or by the authorization redirect, and sent as access_token on every API
    /// call.
    /// </summary>
    private string m_AccessToken;
    private string m_TokenExpiration;
    private const bool v_UseIxneviaYouTubeAccount = true;

    public VKontakteService(ISynchronizationContext i_SyncContext)
    {
      r_ApplicationRights = eApplicationRights.Notifications | eApplicationRights.Friends | eApplicationRights.Photoes | eApplicationRights.Videos
                                 | eApplicationRights.Proposals | eApplicationRights.UserStatuses | eApplicationRights.UserGroups;

      Flags = eAccountServiceFlags.Publisher | eAccountServiceFlags.AllowAuditing;
      // Every closure in this class goes through m_Actions: web requests in RegisterAsyncAction,
      // callbacks and model or status changes in RegisterSyncAction.
      m_Actions = new ActionQueue(i_SyncContext, typeof (VKontakteService).Name, false);
      Model = new ASBaseModel(this);
      m_BasicAPIRequestParams = new Dictionary<string, string>();
      m_BasicAPIRequestParams.Add("api_id", k_ApplicationID);      
      m_BasicAPIRequestParams.Add("v", "3.0");      
      m_BasicAPIRequestParams.Add("format", "json");                  
    }

    public void ShareMediaElement(IMediaElement i_MediaElement)
    {
      // A video with no PublicUrl has not been uploaded yet, so the Google service uploads it and
      // later calls mediaElementSharedCallback. If there is no Google service, the status is left
      // unchanged.
      if (i_MediaElement is Video)
      {
        GAnalyticsAuditerHelper.AuditMediaUpload(i_MediaElement, eSocialNetwork.VK);
        if (i_MediaElement.PublicUrl == null)
        {
          if (LoginSession.Instance.GoogleService != null)
          {
            LoginSession.Instance.GoogleService.ShareMediaElement(i_MediaElement, mediaElementSharedCallback, true, eSocialNetwork.VK);
          }
        }
        else
        {          
          string message = generateShareMessage(i_MediaElement);
          // This wall post runs synchronously on the calling thread, not through m_Actions.
          string result = PostToWall(message, this.Model.LoggedInUser.AccountID, (i_MediaElement as Video).YouTubeLongUrl);
          // Success is judged by substrings of the raw reply. An empty string, which is what a
          // failed request returns, matches neither and marks the video FailedToShare.
          if (result.Contains("processing") || result.Contains("\"post_id\":"))
          {
            i_MediaElement.SetSocialNetworkStatus(eSocialNetwork.VK, eSharingStatus.Published);
            //auditing
            GAnalyticsAuditerHelper.AuditMediaShare(i_MediaElement, eSocialNetwork.VK);
            GameInfo gameInfo = null;
            if (i_MediaElement.GameId.HasValue)
            {
              gameInfo = LoginSession.Instance.GamesManager.GetGameInfoByID(i_MediaElement.GameId.Value);
            }

            LoginSession.Instance.IxneviaService.SendAnalyticsCounterWithLinkAsync(eIxneviaAnalytics.ShareVideoLink, i_MediaElement.PublicUrl, gameInfo, 1);

            LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.ShareVideoVK, 1, null);

            LoginSession.Instance.IxneviaService.SendUniqueAnalyticsCounterAsync(eIxneviaAnalytics.ShareVideoClickUserVK, eIxneviaAnalytics.ShareVideoClickVK, eIxneviaAnalytics.VK, SettingsBL.StaticStats.UniqueVideoShared, null);
            SettingsBL.StaticStats.SaveAsync();

          }
          else
          {
            i_MediaElement.SetSocialNetworkStatus(eSocialNetwork.VK, eSharingStatus.FailedToShare);
          }
        }
      }
      else if(i_MediaElement is SCapture)
      {
        // Screenshots follow the multi-step upload in UploadPhoto.
        UploadPhoto(i_MediaElement as SCapture);
      }
    }

    public void GetUserProfileAsync_OMT(string i_UIDs, ApiRequestCallback i_Callback)
    {
      Dictionary<string, string> APIRequestParams = new Dictionary<string, string>(cloneBasicAPIRequest());
      APIRequestParams.Add("access_token", m_AccessToken);
      APIRequestParams.Add("uids", i_UIDs);

      m_Actions.RegisterAsyncAction(() =>
      {
        string requestUrl = string.Format(k_APISecuredRequestUrl, "getProfiles");

        string response = sendVKontakteWebRequest(APIRequestParams, requestUrl);


        // A null result is still passed to the callback.
        IDictionary<string, object> returnValue = parseResponse(response);

        if (i_Callback != null)
        {          
          m_Actions.RegisterSyncAction(() => i_Callback(returnValue));
        }

      }, false);
    }

    public void UploadPhoto(SCapture i_SCapture)
    {
      // The caller must be on the sync context, and the status becomes Publish before any network
      // work starts.
      CheckSync();
      i_SCapture.SetSocialNetworkStatus(eSocialNetwork.VK, eSharingStatus.Publish);

      m_Actions.RegisterAsyncAction(() => { 
            
      // An empty album id is still sent as aid. If getUploadServer then returns no upload_url, the
      // screenshot is marked as failed to share.
      string albumId = GetOrCreateIxneviaScreenshotsAlbum(); 
      Dictionary<string, string> requestParams = new Dictionary<string, string>(cloneBasicAPIRequest());            
      requestParams.Add("aid", albumId);                  
      requestParams.Add("save_big", "1");                  
      requestParams.Add("access_token", m_AccessToken);            
            
      string requestUrl = string.Format(k_APISecuredRequestUrl, "photos.getUploadServer");
      string response = sendVKontakteWebRequest(requestParams, requestUrl);
      IDictionary<string, object> returnValue = parseResponse(response);
            
      if(returnValue != null && returnValue.ContainsKey("upload_url"))
      {        
        string uploadUrl = returnValue["upload_url"].ToString();
        // UploadManager performs the upload and later calls uploadCallback, which reads the
        // capture back from its state argument.
        LoginSession.Instance.UploadManager.UploadImageAsync(i_SCapture, uploadUrl, null, uploadCallback, eSocialNetwork.VK, "photo", null,null,null);
        
        }
      else
      {
        LogInfo("Unable to get vKontakte upload server");
        m_Actions.RegisterSyncAction(() => i_SCapture.SetSocialNetworkStatus(eSocialNetwork.VK, eSharingStatus.FailedToShare));
      }
      }, false);
    }

    private void uploadCallback(string i_Response, object i_State, eSocialNetwork i_SocialNetwork)
    {
      SCapture uploadedPicture = i_State as SCapture;
      
      string hash = string.Empty;
      string aid = string.Empty;
      string server = string.Empty;
      try
      {
        IDictionary<string, object> returnValue = parseResponse(i_Response);
        // All four keys must be present. If parseResponse returned null, ContainsKey throws, and
        // the catch block marks the picture failed.
        if(uploadedPicture != null && returnValue.ContainsKey("hash") && returnValue.ContainsKey("photos_list")
          && returnValue.ContainsKey("aid") && returnValue.ContainsKey("server"))
        {
          hash = returnValue["hash"].ToString();
          aid = returnValue["aid"].ToString();
          server = returnValue["server"].ToString();        
          
          string photosList = returnValue["photos_list"].ToString().Replace(@"\", "");
          string comment = generateShareMessage(uploadedPicture);

          Dictionary<string, string> requestParams = new Dictionary<string, string>(cloneBasicAPIRequest());
          requestParams.Add("hash", hash);
          requestParams.Add("aid", aid);
          requestParams.Add("server", server);
          requestParams.Add("photos_list", photosList);
          requestParams.Add("caption", comment);
          requestParams.Add("access_token", m_AccessToken);

          string requestUrl = string.Format(k_APISecuredRequestUrl, "photos.save");
          // photos.save runs on whatever thread invoked uploadCallback; only the result handling
          // is queued as a sync action.
          string response = sendVKontakteWebRequest(requestParams, requestUrl);
          IDictionary<string, object> returnValue1 = parseResponse(response);

          m_Actions.RegisterSyncAction(() =>
            {                          
              // Only the presence of pid counts as success; id and owner_id are then read without
              // a check.
              if (returnValue1 != null && returnValue1.ContainsKey("pid"))
              {
                string pictureID = returnValue1["pid"].ToString();
                string picturedaid = returnValue1["id"].ToString();
                string pictureOwner = returnValue1["owner_id"].ToString();
                uploadedPicture.SetSocialNetworkStatus(eSocialNetwork.VK,eSharingStatus.Published);
                
                GAnalyticsAuditerHelper.AuditMediaShare(uploadedPicture, eSocialNetwork.VK);
                GameInfo gameInfo = null;
                if (uploadedPicture.GameId.HasValue)
                {
                  gameInfo = LoginSession.Instance.GamesManager.GetGameInfoByID(uploadedPicture.GameId.Value);
                }
                LoginSession.Instance.IxneviaService.SendAnalyticsCounterWithLinkAsync(eIxneviaAnalytics.ShareScreenShotLink, uploadedPicture.PublicUrl, gameInfo, 1);

                LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.ScreenShotShareVK, 1, null);

                LoginSession.Instance.IxneviaService.SendUniqueAnalyticsCounterAsync(eIxneviaAnalytics.ScreenShotShareClickUserVK, eIxneviaAnalytics.ScreenShotShareClickVK, eIxneviaAnalytics.ScreenShotVK, SettingsBL.StaticStats.UniqueScreenShotShared, null);
                SettingsBL.StaticStats.SaveAsync();
                
                // The attachment is built as "photo", owner, underscore, photo id, so owner 123
                // and pid 456 give "photo123_456".
                response = PostToWall(comment, pictureOwner, "photo" + pictureOwner + "_" + pictureID);
                returnValue1 = parseResponse(response);
              }
              else
              {
                LogInfo("Last image upload to vkontakte failed");
                uploadedPicture.SetSocialNetworkStatus(eSocialNetwork.VK, eSharingStatus.FailedToShare);
              }
            });
        }
        else
        {
          LogInfo("Unable to upload photo to vKontakte");
          uploadedPicture.SetSocialNetworkStatus(eSocialNetwork.VK, eSharingStatus.FailedToShare);
        }
      }
      catch(Exception ex)
      {
        LogInfo("Unable to save uploaded photo to vKontakte: ", ex);
        if(uploadedPicture != null)
        {
          uploadedPicture.SetSocialNetworkStatus(eSocialNetwork.VK, eSharingStatus.FailedToShare);
        }
      }
    }

 
    private static string generateShareMessage(IMediaElement i_MediaElement)
    {
      // The default text is the Name up to the first '-', with trailing digits and then whitespace
      // removed. "Race12-clip" becomes "Race", but "Race12 -clip" stays "Race12" because the
      // trailing space stops TrimEnd before Trim runs. A non-empty ShareText replaces this text
      // and is cut to 1024 characters.
      string message = (i_MediaElement.Name.Split(new char[] { '-' })[0].TrimEnd(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' })).Trim();
      if(!string.IsNullOrEmpty(i_MediaElement.ShareText))
      {
        message = i_MediaElement.ShareText;
        message = message.Substring(0, Math.Min(message.Length, k_ShareDescriptionMaxLength));        
      }

      return message;
    }

    /// <summary>
    /// Returns the raw reply, or an empty string when building or sending fails. The attachments
    /// key is sent only when an attachment is given.
    /// </summary>
    private string PostToWall(string i_Message, string i_UserID, string i_Attachment = "")
    {
      string responseResult = string.Empty;

      try
      {
        Dictionary<string, string> requestParams = new Dictionary<string, string>(cloneBasicAPIRequest());                
        requestParams.Add("owner_id", i_UserID);
        if(!string.IsNullOrEmpty(i_Attachment))
        {
          requestParams.Add("attachments", i_Attachment);
        }
        requestParams.Add("services", "facebook");
        requestParams.Add("message", i_Message);
        requestParams.Add("access_token", m_AccessToken);

        string requestUrl = string.Format(k_APISecuredRequestUrl, "wall.post");
        responseResult = sendVKontakteWebRequest(requestParams, requestUrl);
      }
      catch (Exception ex)
      {
        LogInfo("Unable to post vKontakte wall post: ", ex);
      }

      return responseResult;
    }

    /// <summary>
    /// parseResponse returns the first element of an album array, so the first listed album's aid
    /// is used whatever its title. An empty string is returned when no aid is found.
    /// </summary>
    public string GetOrCreateIxneviaScreenshotsAlbum()
    {
      string albumID = string.Empty;
      Dictionary<string, string> requestParams = new Dictionary<string, string>(cloneBasicAPIRequest());
      requestParams.Add("uid", Model.LoggedInUser.AccountID);            
      requestParams.Add("access_token", m_AccessToken);

      string requestUrl = string.Format(k_APISecuredRequestUrl, "photos.getAlbums");
      string albumResponse = sendVKontakteWebRequest(requestParams, requestUrl);
      IDictionary<string, object> returnValue = parseResponse(albumResponse);

      // Null here means the reply could not be parsed or held an empty album list. Only then is an
      // album named k_ScreenshotsAlbumName created.
      if(returnValue == null)
      {
        Dictionary<string, string> requestParams1 = new Dictionary<string, string>(cloneBasicAPIRequest());
        requestParams1.Add("title", k_ScreenshotsAlbumName);
        requestParams1.Add("access_token", m_AccessToken);

        requestUrl = string.Format(k_APISecuredRequestUrl, "photos.createAlbum");
        albumResponse = sendVKontakteWebRequest(requestParams1, requestUrl);

        returnValue = parseResponse(albumResponse);
      }
             
      if(returnValue != null)
      {
        if(returnValue.ContainsKey("aid"))
        {
          albumID = returnValue["aid"].ToString();
        }
      }


      return albumID;
    }

    #region Overrides of SocialServiceBase

    protected override void doDisconnect()
    {
      CheckSync();      
      // The window loads the logout URL, and browserLogoutWindowUrlChangedCallback watches each
      // navigation for a sign that logout finished.
      LoginSession.Instance.WindowsManagerBL.OpenAuthWindow(k_ClientLogoutUrl, null, browserLogoutWindowUrlChangedCallback, false, eLegacyWindowID.VKontakteAuthorization.ToString());
    }

    private void browserLogoutWindowUrlChangedCallback(Uri i_Url)
    {      

      // Any of these URL prefixes, or the #VKontakteLogout suffix, counts as logged out. The user
      // is cleared and the status set to Disconnected in a sync action.
      if(i_Url.OriginalString.StartsWith("http://oauth.vk.com/oauth/authorize") || i_Url.OriginalString.StartsWith("http://oauth.vk.com/logout")
        || i_Url.OriginalString.EndsWith("#VKontakteLogout")
        || i_Url.OriginalString.StartsWith("http://vk.com/login?act")
        || i_Url.OriginalString.StartsWith("http://vk.com/login.php?act=slogin"))
      {
        m_Actions.RegisterSyncAction(() =>
        {
          ((ASBaseModel)Model).internalSetLoggedInUser(null);
          Model.ConnectionStatus = eCSConnectionStatus.Disconnected;
        });
      }
    }

    /// <summary>
    /// The stored token is taken as it is; no API call checks it before completeLogin marks the
    /// service connected.
    /// </summary>
    protected override void doConnect(Dictionary<string, string> i_Credentials)
    {
      string accessToken = TokenFromCredentials(i_Credentials);
      string username = UsernameFromCredentials(i_Credentials);

      m_AccessToken = accessToken;

      completeLogin(username);
    }

    protected override SettingsProperty<string> getTokenSettings()
    {
      return SettingsBL.StaticAccounts.Credentials_vKontakteEncryptedAccessToken;
    }

    private void initAfterSuccessfullyLoggedIn(string i_Email, string i_Password, string i_Username)
    {
      CheckSync();
      Model.ConnectionStatus = eCSConnectionStatus.Connected;
      successfullConnection(i_Email, i_Password, null);
    }
    #endregion

    public void AuthorizeVKontakteAccount()
    {
      CheckSync();

      // Fills client_id, scope and redirect_uri; response_type=token makes VKontakte return the
      // token in the URL fragment.
      string authorizeUrlWithRights = string.Format(k_ClientAuthorizationUrl, k_ApplicationID, "friends,photos,wall,offline", k_RedirectURL);
      LoginSession.Instance.WindowsManagerBL.OpenAuthWindow(authorizeUrlWithRights, null,
                                                             browserWindowUrlChangedCallback, false, eLegacyWindowID.VKontakteAuthorization.ToString());
    }

    private void browserWindowUrlChangedCallback(Uri i_Url)
    {
      // Either host's blank page counts, but only when the fragment starts with access_token.
      if(i_Url.OriginalString.StartsWith("https://api.vk.com/blank.html#access_token=")||
        i_Url.OriginalString.StartsWith("https://api.vkontakte.ru/blank.html#access_token=") )
      {
        // Fragment keeps its leading '#', so "#access_token=a&expires_in=0&user_id=5" yields the
        // keys "#access_token", "expires_in" and "user_id"; that is why the token is read under
        // "#access_token".
        NameValueCollection querySegments = HttpUtility.ParseQueryString(i_Url.Fragment);
        string accessToken = querySegments.Get("#access_token");
        string expiresIn = querySegments.Get("expires_in");
        string userID = querySegments.Get("user_id");
        if(!string.IsNullOrEmpty(accessToken) && !string.IsNullOrEmpty(userID))
        {          
          m_AccessToken = accessToken;
          m_TokenExpiration = expiresIn;

          // successfullConnection gets the user id and token before completeLogin builds the
          // account.
          successfullConnection(userID, null, m_AccessToken);
          completeLogin(userID);
        }
        else
        {
          LogInfo("Failes to authorize account at vKontakte");
          LogInfo("Url callback from vKontakte authorization: " + i_Url.GetLeftPart(UriPartial.Path));
          LogInfo("Url callback from vKontakte authorization - PathAndQuery: " + i_Url.PathAndQuery);
        }
      }
    }

    private void completeLogin(string i_UserID)
    {
      // An existing LoggedInUser is kept; a new VKontakteAccount is created only when there is
      // none.
      if (Model.LoggedInUser == null)
      {
        ((ASBaseModel)Model).internalSetLoggedInUser(new VKontakteAccount(this, i_UserID)); 
      }
      (Model.LoggedInUser as VKontakteAccount).GetUserDisplayNameAsync();            
      
      Model.ConnectionStatus = eCSConnectionStatus.Connected;
      ((ASBaseModel)Model).onConnectionStatusChanged(EventArgs.Empty);
    }

    private void mediaElementSharedCallback(IMediaElement i_MediaElement)
    {
      
      // Reached after the Google upload. It needs a live connection and a PublicUrl, and unlike
      // ShareMediaElement it treats only "post_id" in the reply as success.
      if (this.Model.IsConnected && !string.IsNullOrEmpty(i_MediaElement.PublicUrl))
      {
        string message = generateShareMessage(i_MediaElement);

        // Only the video branch of ShareMediaElement registers this callback, so the Video cast
        // holds there.
        string result = PostToWall(message, this.Model.LoggedInUser.AccountID, (i_MediaElement as Video).YouTubeLongUrl);        
        if (result.Contains("post_id"))
        {
          i_MediaElement.SetSocialNetworkStatus(eSocialNetwork.VK, eSharingStatus.Published);
          //auditing
          GAnalyticsAuditerHelper.AuditMediaShare(i_MediaElement, eSocialNetwork.VK);
          GameInfo gameInfo = null;
          if (i_MediaElement.GameId.HasValue)
          {
            gameInfo = LoginSession.Instance.GamesManager.GetGameInfoByID(i_MediaElement.GameId.Value);
          }
          LoginSession.Instance.IxneviaService.SendAnalyticsCounterWithLinkAsync(eIxneviaAnalytics.ShareVideoLink, i_MediaElement.PublicUrl, gameInfo, 1);
          
          LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.ShareVideoVK, 1, null);

          LoginSession.Instance.IxneviaService.SendUniqueAnalyticsCounterAsync(eIxneviaAnalytics.ShareVideoClickUserVK, eIxneviaAnalytics.ShareVideoClickVK, eIxneviaAnalytics.VK, SettingsBL.StaticStats.UniqueVideoShared, null);
          SettingsBL.StaticStats.SaveAsync();

        }
        else
        {
          i_MediaElement.SetSocialNetworkStatus(eSocialNetwork.VK, eSharingStatus.FailedToShare);
        }
      }
      else
      {
        i_MediaElement.SetSocialNetworkStatus(eSocialNetwork.VK, eSharingStatus.FailedToShare);
      }      
    }

    private IDictionary<string, object> parseResponse(string i_Response)
    {
      IDictionary<string, object> result = null;         

      try
      {
        // Empty or non-object JSON fails here or at ContainsKey, and the catch returns null.
        JObject responseAsObj = (JObject)JsonConvert.DeserializeObject(i_Response);
        object responseObj = responseAsObj;
        if(((IDictionary<string, JToken>)responseAsObj).ContainsKey("response"))
        {
          responseObj = responseAsObj["response"];
        }

        // An array reply yields its first element as a dictionary, and an empty array yields null.
        // The array is fetched again by key, which exists because only a "response" value can be
        // an array here.
        if(responseObj is JArray)
        {
          JArray albums = (JArray)responseAsObj["response"];
          if(albums.Count > 0)
          {
            result = albums[0].ToObject<Dictionary<string, object>>();
          }
        }
        else if(responseObj is JObject)
        {
          // An object is converted directly; a primitive response such as a bare number falls
          // through to null.
          result = ((JObject)responseObj).ToObject<Dictionary<string, object>>();
        }
        
      }
      catch(Exception ex)
      {
        s_Logger.HandleCatch(ex, "Failed to parse json response from vKontakte");
      }

      return result;
    }

    private static string sendVKontakteWebRequest(Dictionary<string, string> i_Vars, string i_Url)
    {
      string resultResponse = string.Empty;
      string varsForGetOrPost = string.Empty;
      string passKeyPrefix = "?";
      string passKeyPrefix2 = "&";

      if(i_Vars != null)
      {
        // Parameters are sorted by key, with sig and sid held out and appended last. Base
        // parameters plus access_token give ?access_token=...&api_id=...&format=json&v=3.0.
        foreach(KeyValuePair<string, string> pair in i_Vars.OrderBy(key => key.Key))//need to be in alphabetial order
        {
          if(pair.Key != "sig" && pair.Key != "sid")
          {
            // The Replace calls escape '#', '&' and '?' after UrlPathEncode so a value cannot
            // break the query string; the first pair uses '?', every later pair '&'.
            varsForGetOrPost += passKeyPrefix + pair.Key + "=" + HttpUtility.UrlPathEncode(pair.Value).Replace("#", "%23").Replace("&", "%26").Replace("?", "%3F").Trim();
            passKeyPrefix = passKeyPrefix2;
          }          
        }
      }
      if (i_Vars.ContainsKey("sig"))
        varsForGetOrPost += "&sig=" + i_Vars["sig"];

      if(i_Vars.ContainsKey("sid"))
        varsForGetOrPost += "&sid=" + i_Vars["sid"];

      // Every API method is called as a GET with all parameters in the query string.
      HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(i_Url + varsForGetOrPost);
      addHeader(ref request, "GET");

      try
      {
        // The whole body is read as text. Any failure is logged and leaves the empty string as the
        // result.
        using (StreamReader reader = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream()))
        {
          resultResponse = reader.ReadToEnd();
        }
      }
      catch(Exception ex)
      {
        s_Logger.HandleCatch(ex, "Unable to post request to VKontakte");
      }

      return resultResponse;
    }

    private static void addHeader(ref HttpWebRequest p_request, string p_Method)
    {
      p_request.ContentType = "application/x-www-form-urlencoded";
      p_request.Method = p_Method;
      p_request.UserAgent = "Ixnevia/1.0";
      p_request.Accept = "*/*";
      p_request.Headers.Add("Accept-Language", "en-us\r\n");
      p_request.Headers.Add("Cache-Control", "no-cache\r\n");
      p_request.KeepAlive = true;
    }

    private Dictionary<string,string> cloneBasicAPIRequest()
    {
      Dictionary<string, string> clonedRequest = new Dictionary<string, string>();
      foreach(string key in m_BasicAPIRequestParams.Keys)
      {
        clonedRequest.Add(key, m_BasicAPIRequestParams[key]);        
      }

      return clonedRequest;
    }

    public static void LogInfo(string i_Message, params object[] i_Args)
    {
      s_Logger.LogInfo(i_Message, i_Args);
    }
    public static void LogVerbose(string i_Message, params object[] i_Args)
    {
      s_Logger.LogVerbose(i_Message, i_Args);
    }


    public void CheckSync()
    {
      m_Actions.CheckSync();
    }

    /// <summary>
    /// Performs the same m_Actions.CheckSync call as CheckSync.
    /// </summary>
    public void VerifySyncOrDie()
    {
      m_Actions.CheckSync();
    }

    private void errorOccurred(Exception e)
    {
      LogInfo("Error occured: " + e.ToLongString());
    }
  }
}
