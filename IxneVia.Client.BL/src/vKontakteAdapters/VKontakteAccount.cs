/*
 * Account for a VKontakte user whose display name is filled in asynchronously from the user's
 * profile. GetUserDisplayNameAsync asks the service for the profile, and the callback builds the
 * name and notifies listeners.
 */
using System.Collections.Generic;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.vKontakteAdapters;
using IxneVia.BL.Interfaces.BaseAdapters;

namespace IxneVia.Client.BL.vKontakteAdapters
{
    public class VKontakteAccount : CSAccountAdapterBase
    {
        private const string k_FirstNameAPIKey = "first_name";
        private const string k_LastNameAPIKey = "last_name";

        private string m_DisplayName;

        public VKontakteAccount(VKontakteService i_VKontakteService, string i_AccountID)
            : base(i_VKontakteService)
        {
            m_AccountID = i_AccountID.ToString();
        }

        public void GetUserDisplayNameAsync()
        {
            (Service as VKontakteService).GetUserProfileAsync_OMT(m_AccountID, GetUserDisplayCallback);
        }

        /// <summary>
        /// The first and last names are joined with a space, so "Ivan" and "Petrov" give "Ivan
        /// Petrov", and a response with only a last name gives " Petrov". The callback also reports
        /// the logged-in user as changed and raises DisplayName again even when the name is
        /// unchanged.
        /// </summary>
        public void GetUserDisplayCallback(IDictionary<string, object> i_Response)
        {
            string displayName = string.Empty;

            if (i_Response.ContainsKey(k_FirstNameAPIKey))
            {
                displayName = i_Response[k_FirstNameAPIKey].ToString();
            }

            if (i_Response.ContainsKey(k_LastNameAPIKey))
            {
                displayName = displayName + " " + i_Response[k_LastNameAPIKey].ToString();
            }

            DisplayName = displayName;

            ((ASBaseModel)Service.Model).FireLoggedInUserChanged();

            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("DisplayName"));
        }

        /// <summary>
        /// The setter raises PropertyChanged only when the value actually differs.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return m_DisplayName;
            }
            set
            {
                if (m_DisplayName != value)
                {
                    m_DisplayName = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("DisplayName"));
                }
            }
        }
    }
}
