/*
 * Backs the promo that lets the user show product use in IM services' mood text, for one service
 * at a time. PromoteSingleAccount and PromoteAllAccounts share one change callback, and it derives
 * SelectedState from them. Per-service settings hold a visible-login count and a participation
 * flag, and GetIMServicePromoData creates an entry on demand. SubmitUserChoices writes the flags,
 * raises AllIMServicesSelectedToParticipateInPromo when all were chosen, audits the choice, saves
 * the settings and syncs the services. The promo shows only on the first visible login to a
 * service that is not yet participating.
 */
using System;
using System.Resources;
using System.Windows;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Logging;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.Core.Locales;
using IxneVia.Client.CommonUtils.GAuditing;
using System.Linq;
using System.Windows.Media.Animation;
using BitmapImage = System.Windows.Media.Imaging.BitmapImage;

namespace IxneVia.Client.Core.ViewModels
{
    public class UsingIxneviaPromoViewModel : DependencyObject
    {
        /// <summary>
        /// Each label serves both as the action of the "Total Selections" audit and as the action
        /// of the per-service audit.
        /// </summary>
        internal const string k_AuditPromotinalLayerAllSelected = "All Selected";
        internal const string k_AuditPromotinalLayerNoneSelected = "None Selected";
        internal const string k_AuditPromotinalLayerOneSelected = "One Selected";
        private readonly string m_IMServiceName;
        private readonly string m_IMPrettyServiceName;
        public event EventHandler AllIMServicesSelectedToParticipateInPromo;
        /// <summary>
        /// Lazy cache behind LocalizedPrettyServiceName.
        /// </summary>
        public string m_LocalizedPrettyServiceName;

        public UsingIxneviaPromoViewModel(string i_IMServiceName, string i_IMPrettyServiceName)
        {
            m_IMServiceName = i_IMServiceName;
            m_IMPrettyServiceName = i_IMPrettyServiceName;
            // This runs PromoteAccount_PropertyChanged during construction. With Single false and
            // All true it changes no state synchronously and can only schedule a follow-up.
            PromoteAllAccounts = true;
        }

        /// <summary>
        /// All implies Single. Both false gives None, only Single gives Single, and both true gives
        /// All. Single false with All true is treated as a transition. Coming from None (All was
        /// just ticked), Single is ticked too, ending in All. Coming from All (Single was just
        /// unticked), All is unticked too, ending in None.
        /// </summary>
        private void handlePromoteAccountValuesChanged()
        {
            if (PromoteSingleAccount == false && PromoteAllAccounts == false)
            {
                SelectedState = eUsingIxneviaSelection.None;
            }
            else if (PromoteSingleAccount == true && PromoteAllAccounts == false)
            {
                SelectedState = eUsingIxneviaSelection.Single;
            }
            else if (PromoteSingleAccount == false && PromoteAllAccounts == true)
            {
                if (SelectedState == eUsingIxneviaSelection.None)
                {
                    // Deferred through the dispatcher rather than set inside this change callback.
                    // The second property change then runs its own pass of this method afterwards.
                    Dispatcher.BeginInvoke(new Action(() => { PromoteSingleAccount = true; }), System.Windows.Threading.DispatcherPriority.Render);
                }
                else if (SelectedState == eUsingIxneviaSelection.All)
                {
                    Dispatcher.BeginInvoke(new Action(() => { PromoteAllAccounts = false; }), System.Windows.Threading.DispatcherPriority.Render);
                }
            }
            else if (PromoteSingleAccount == true && PromoteAllAccounts == true)
            {
                SelectedState = eUsingIxneviaSelection.All;
            }
        }

        public static UsingIxneviaData GetIMServicePromoData(string i_IMServiceName)
        {
            // Entries are matched by exact service name.
            var res = SettingsBL.StaticGeneral.UsingIxneviaSettingsData.Value.FirstOrDefault(item => item.ServiceName == i_IMServiceName);
            if (res == null)
            {
                // A missing service gets a new entry with zero logins and no participation, which
                // is stored and saved. Callers then change the returned entry in place.
                res = new UsingIxneviaData { ServiceName = i_IMServiceName, IsParticipatingInPromo = false, NumberOfVisibleLoginsToIMService = 0 };
                SettingsBL.StaticGeneral.UsingIxneviaSettingsData.Value.Add(res);
                SettingsBL.StaticGeneral.SaveAsync();
            }

            return res;
        }

        #region Events

        private void onAllIMServicesSelectedToParticipateInPromo()
        {
            if (AllIMServicesSelectedToParticipateInPromo != null)
            {
                AllIMServicesSelectedToParticipateInPromo(this, new EventArgs());
            }
        }

        #endregion

        /// <summary>
        /// The count feeds ShouldShowUsingIxneviaPromo, which is true only on the first visible
        /// login.
        /// </summary>
        public void IncreaseIMServiceLoginCounter()
        {
            // The promo shows only while the count is exactly 1, so from the second visible login
            // on it no longer appears.
            var serviceSettingsData = GetIMServicePromoData(m_IMServiceName);
            serviceSettingsData.NumberOfVisibleLoginsToIMService++;
            SettingsBL.StaticGeneral.SaveAsync();
        }

        public void SubmitUserChoices()
        {
            // All takes priority over Single. Choosing All marks every supporting service as
            // participating but never clears other entries.
            if (PromoteAllAccounts == true)
            {
                //iterate all accounts that support the promo, and set them as accounts participating it the promo  
                foreach (IAccountService IAccountService in LoginSession.Instance.AccountServiceManager.GetAllIMServicesSupportingMoodTextPromo())
                {
                    // May add settings entries for supporting services that have none yet.
                    var serviceSettingsData = GetIMServicePromoData(IAccountService.ServiceName);
                    serviceSettingsData.IsParticipatingInPromo = true;
                }

                // Raised before the audits and before the settings are saved.
                onAllIMServicesSelectedToParticipateInPromo();

                GAnalyticsAuditerHelper.AuditEvent("Total Selections", k_AuditPromotinalLayerAllSelected, eEventCategories.UsingIxnevia);
                GAnalyticsAuditerHelper.AuditEvent(k_AuditPromotinalLayerAllSelected, m_IMPrettyServiceName, eEventCategories.UsingIxnevia);
            }
            else if (PromoteSingleAccount == true)
            {
                var serviceSettingsData = GetIMServicePromoData(m_IMServiceName);
                serviceSettingsData.IsParticipatingInPromo = true;

                GAnalyticsAuditerHelper.AuditEvent("Total Selections", k_AuditPromotinalLayerOneSelected, eEventCategories.UsingIxnevia);
                GAnalyticsAuditerHelper.AuditEvent(k_AuditPromotinalLayerOneSelected, m_IMPrettyServiceName, eEventCategories.UsingIxnevia);
            }
            else
            {
                // With neither option chosen, only this service is marked as not participating.
                var serviceSettingsData = GetIMServicePromoData(m_IMServiceName);
                serviceSettingsData.IsParticipatingInPromo = false;

                GAnalyticsAuditerHelper.AuditEvent("Total Selections", k_AuditPromotinalLayerNoneSelected, eEventCategories.UsingIxnevia);
                GAnalyticsAuditerHelper.AuditEvent(k_AuditPromotinalLayerNoneSelected, m_IMPrettyServiceName, eEventCategories.UsingIxnevia);
            }

            // Saved once after all flags are written, and only then are the services synced.
            SettingsBL.StaticGeneral.SaveAsync();
            LoginSession.Instance.AccountServiceManager.SyncMoodTextUsingIxneviaInServices();
        }

        #region Dependency Properties

        private static readonly Type s_ThisType = typeof(UsingIxneviaPromoViewModel);

        public static readonly DependencyProperty PromoteSingleAccountProperty =
            DependencyProperty.Register("PromoteSingleAccount", typeof(bool), s_ThisType, new PropertyMetadata(PromoteAccount_PropertyChanged));

        public static readonly DependencyProperty PromoteAllAccountsProperty =
            DependencyProperty.Register("PromoteAllAccounts", typeof(bool), s_ThisType, new PropertyMetadata(PromoteAccount_PropertyChanged));

        public static readonly DependencyProperty SelectedStateProperty =
            DependencyProperty.Register("SelectedState", typeof(eUsingIxneviaSelection), s_ThisType);

        #endregion

        #region Public properties

        /// <summary>
        /// Reading this can create and save a settings entry as a side effect.
        /// </summary>
        public bool ShouldShowUsingIxneviaPromo
        {
            get
            {
                var serviceSettingsData = GetIMServicePromoData(m_IMServiceName);

                return (serviceSettingsData.NumberOfVisibleLoginsToIMService == 1 && serviceSettingsData.IsParticipatingInPromo == false);
            }
        }

        public string LocalizedPrettyServiceName
        {
            get
            {
                // The cache test is for null or empty, so an empty pretty name makes the lookup
                // repeat on every read.
                if (string.IsNullOrEmpty(m_LocalizedPrettyServiceName))
                {
                    m_LocalizedPrettyServiceName = m_IMPrettyServiceName;
                    // With createIfNotExists false, only an already-loaded resource set is
                    // returned; otherwise the result is null and the neutral "en" set is tried.
                    var resourceSet = ResourcesSettings.ResourceManager.GetResourceSet(CultureManager.SystemUICulture, false, true);
                    if (resourceSet == null)
                    {
                        resourceSet = ResourcesSettings.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.GetCultureInfo("en"), false, true);
                    }

                    if (resourceSet != null)
                    {
                        foreach (System.Collections.DictionaryEntry Resource in resourceSet)
                        {
                            var resourceKeyObj = Resource.Key;
                            string resourceKey = resourceKeyObj.ToString();
                            // Looks for the key "Settings_ServiceTitle_" plus the service name. If
                            // no key matches, the unlocalized pretty name stays.
                            if (resourceKey.Equals("Settings_ServiceTitle_" + m_IMServiceName))
                            {
                                m_LocalizedPrettyServiceName = Resource.Value.ToString();
                                break;
                            }
                        }
                    }
                }

                return m_LocalizedPrettyServiceName;
            }
        }

        public bool PromoteSingleAccount
        {
            get { return (bool)base.GetValue(PromoteSingleAccountProperty); }
            set { base.SetValue(PromoteSingleAccountProperty, value); }
        }

        public bool PromoteAllAccounts
        {
            get { return (bool)base.GetValue(PromoteAllAccountsProperty); }
            set { base.SetValue(PromoteAllAccountsProperty, value); }
        }

        /// <summary>
        /// Shared by both checkbox properties, so a change to either one re-derives the whole
        /// selection state.
        /// </summary>
        private static void PromoteAccount_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = d as UsingIxneviaPromoViewModel;
            viewModel.handlePromoteAccountValuesChanged();
        }

        public eUsingIxneviaSelection SelectedState
        {
            get { return (eUsingIxneviaSelection)GetValue(SelectedStateProperty); }
            set { SetValue(SelectedStateProperty, value); }
        }

        #endregion
    }
}
