using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.Managers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using IxneVia.Client.BL.ObjectModel;

namespace IxneVia.Client.Core.ViewModels
{
   public  class WindowNewsletterViewModel : WindowWebAppBaseViewModel
   {
      #region Properties
      //These news letter url are valid only for 3.7 newsletter partners.
      private static readonly Dictionary<int, string> s_LatestNewsletterLocationFileURLs = new Dictionary<int, string>()
                {
                    { 3308, @"http://www.newsletter-host.example/Newsletter/RoMEU/LatestNewsletterURL.txt"},
                    { 3310, @"http://www.newsletter-host.example/Newsletter/WoTEU/LatestNewsletterURL.txt"},
                    { 3317, @"http://www.newsletter-host.example/Newsletter/WoTRU/LatestNewsletterURL.txt"},
                    { 3311, @"http://www.newsletter-host.example/Newsletter/WoTUS/LatestNewsletterURL.txt"},
                    { 3318, @"http://www.partner-news.example/media/news/LatestNewsletterURL.txt"}
                };

      private static readonly ILogger s_Logger = LogHelper.GetLogger();

      private BubbliconsManager bubbliconsManager
      {
         get { return ApplicationDataManager.Instance.ApplicationModel.BubbliconsManager; }
      }

      private eBubbliconServiceID currentPartnerBubbliconID
      {
         get { return BubbliconsManager.ConvertPartnerIDToNewsletterBubbliconService(SettingsBL.StaticGeneral.Partner_ID); }
      }

      public string CurrentPartnerNewsletterURL
      {
         get
         {
            string result = SettingsBL.StaticGeneral.NewsletterSettingsData.Value.FirstOrDefault(item => item.PartnerID == SettingsBL.StaticGeneral.Partner_ID).NewsletterURL;
            if (string.IsNullOrEmpty(result))
            {
               // Used to display a blank page in window web container, and avoid displaying the error default page  
               result = "about:blank";
            }
            return result;
         }
      }

      public BubbliconData CurrentPartnerNewsletterBubbliconData
      {
         get { return bubbliconsManager.BubbliconsData[currentPartnerBubbliconID.ToString()]; }
      }

      #region ButtonNewsletterClickedCommand Property
      private static readonly Type s_ThisType = typeof(WindowNewsletterViewModel);

      public static readonly DependencyProperty ButtonNewsletterClickedCommandProperty =
         DependencyProperty.Register("ButtonNewsletterClickedCommand", typeof(ICommand), s_ThisType);

      public ICommand ButtonNewsletterClickedCommand
      {
         get { return (ICommand)GetValue(ButtonNewsletterClickedCommandProperty); }
         set { SetValue(ButtonNewsletterClickedCommandProperty, value); }
      }
      #endregion ButtonNewsletterClickedCommand Property
      #endregion

      #region Constructors
      public WindowNewsletterViewModel() : base("WindowNewsletter", true)
      {
         initializeNewsletterURL();
         CloseWindowSequence = eCloseWindowSequence.Close;
      }
      #endregion

      #region Private Methods
      private void initializeNewsletterURL()
      {
         // Get the last known newsletter URL unless it's the first time we run this code..
         NewsletterData currentPartnerNewsletterData = SettingsBL.StaticGeneral.NewsletterSettingsData.Value.FirstOrDefault(item => item.PartnerID == SettingsBL.StaticGeneral.Partner_ID);

         if (currentPartnerNewsletterData == null)
         {
            // If it's the first time we have the newsletter for this partner, we need to create an entry for this parnter with empty URL, and add it to the settings data
            currentPartnerNewsletterData = new NewsletterData() { PartnerID = SettingsBL.StaticGeneral.Partner_ID, NewsletterURL = string.Empty };
            SettingsBL.StaticGeneral.NewsletterSettingsData.Value.Add(currentPartnerNewsletterData);
         }

         #region Initializing bubblicons
         bubbliconsManager.RegisterService(currentPartnerBubbliconID.ToString(), eBubbliconGroups.Newsletter);
         #endregion Initializing bubblicons

         // At first, display the locally stored URL..
         string currentURL = currentPartnerNewsletterData.NewsletterURL;

         //... Then check for the results in an async thread
         Action getLatestURLTask = () =>
            {
               string latestURL = getLatestNewsletterURL(s_LatestNewsletterLocationFileURLs[SettingsBL.StaticGeneral.Partner_ID]);

               // On the UI thread, If we get a real answer, and it's different than the current URL, update and save it
               this.Dispatcher.BeginInvoke(new Action(() =>
                  {
                     if (!string.IsNullOrEmpty(latestURL) && !currentURL.Equals(latestURL))
                     {
                        currentPartnerNewsletterData.NewsletterURL = latestURL;
                        initializeBubblicons();
                        SettingsBL.StaticGeneral.SaveAsync();
                     }
                  }));
            };
         getLatestURLTask.BeginInvoke(null, null);
      }

      private string getLatestNewsletterURL(string i_LocationFileURL)
      {
         string result = null;
         try
         {
            //Isolate the checks and fetching of location of the latest Newsletter URL to a remote ping
            WebRequest webRequest = WebRequest.Create(i_LocationFileURL);
            WebResponse webResponse = webRequest.GetResponse();

            using (Stream stream = webResponse.GetResponseStream())
            {
               StreamReader streamReader = new StreamReader(stream);
               result = streamReader.ReadToEnd();
               streamReader.Close();
               webResponse.Close();
            }
         }
         catch (Exception ex)
         {
            s_Logger.HandleCatch(ex, "Error accessing remote newsletter location file at: " + i_LocationFileURL);
         }
         return result;
      }

      private void initializeBubblicons()
      {
         bubbliconsManager.SetValue(currentPartnerBubbliconID.ToString(), 1);

         ButtonNewsletterClickedCommand = new RelayCommand(param => buttonNewsletterCommandExecuted());
      }

      private void buttonNewsletterCommandExecuted()
      {
         bubbliconsManager.SetValue(currentPartnerBubbliconID.ToString(), 0);
      }
      #endregion
   }
}
