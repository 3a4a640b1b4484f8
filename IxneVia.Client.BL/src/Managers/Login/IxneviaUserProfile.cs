/*
 * Holds the signed-in user's state as a decoded IxneviaToken plus an optional native UserProfile,
 * and derives display fields from both. UpdateToken persists the encoded token through
 * LoginSettings and clears the profile when given null; UpdateNativeProfile stores the profile.
 * The developer flag combines a local override, the token's Dev claim and the profile's Developer
 * field. Changes to the local part are persisted and raised through DevUserModeChanged.
 */
using Ixnevia.Login.Model;
using System;

namespace IxneVia.Client.BL.Managers.Login
{
    public class IxneviaUserProfile
    {
        private global::Ixnevia.Login.Model.UserProfile _nativeProfile;
        private bool _developer;
        
        public event EventHandler<global::Ixnevia.Login.DeveloperUserModeEventArgs> DevUserModeChanged;

        /// <summary>
        /// Developer |= dev reads the combined getter, so a token Dev claim can also set the local
        /// flag. SetDeveloper is called again because the setter persists only when the value
        /// changes.
        /// </summary>
        internal IxneviaUserProfile(IxneviaToken token = null, bool dev = false)
        {
            UpdateToken(token);
            Developer |= dev;
            LoginSettings.SetDeveloper(Developer);
        }

        internal void UpdateTokenAndProfile(IxneviaToken token, global::Ixnevia.Login.Model.UserProfile profile)
        {
            UpdateToken(token);
            
            // With a null token the profile is not applied, since UpdateToken has already cleared
            // it.
            if (token != null)
            {
                UpdateNativeProfile(profile);
            }
        }

        internal void UpdateToken(IxneviaToken token)
        {
            Token = token;
            LoginSettings.SetToken(token != null ? token.EncodedToken : string.Empty);

            if (token == null)
            {
                UpdateNativeProfile(null);
            }
            else
            {
                // This replaces the local flag with the token's claim, so an earlier override set
                // through Developer is lost when a new token arrives.
                Developer = token.Dev;
            }
        }

        internal void UpdateNativeProfile(global::Ixnevia.Login.Model.UserProfile profile)
        {
            _nativeProfile = profile;
            if (profile != null)
            {
                // The OR means a profile can switch developer mode on but never off.
                Developer |= profile.Developer;
            }
        }

        internal void Logout()
        {
            // Clearing the local flag first raises DevUserModeChanged, if the flag was set, before
            // the token and profile are dropped.
            Developer = false;
            UpdateToken(null);
            UpdateNativeProfile(null);
        }

        public IxneviaToken Token { get; private set; }

        public global::Ixnevia.Login.Model.UserProfile Native => _nativeProfile;

        public string EncodedToken => Token?.EncodedToken;

        /// <summary>
        /// No token counts as not expired.
        /// </summary>
        public bool Expired => Token != null && Token.Expired;

        public string Email => _nativeProfile != null ? _nativeProfile.Email : string.Empty;
        public string Avatar => _nativeProfile != null ? _nativeProfile.Avatar : string.Empty;
        public bool Unverified => (Token == null || Token.Unverified) && _nativeProfile?.Unverified == true;
        public bool Suspended => Token?.Suspended ?? false;
        public string Username => Token == null ? string.Empty : Token.Id;
        public string NickName => _nativeProfile != null ? _nativeProfile.NickName : string.Empty;

        public bool Developer
        {
            get
            {
                if (_developer)
                {
                    return true;
                }

                // Without a token, the profile's Developer field is ignored even if a profile is
                // still held.
                if (Token == null)
                {
                    return false;
                }

                if (Token.Dev)
                {
                    return true;
                }

                return _nativeProfile?.Developer ?? false;
            }
            set
            {
                // The equality check avoids repeated settings writes and events for an unchanged
                // value.
                if (value == _developer)
                {
                    return;
                }
                _developer = value;
                LoginSettings.SetDeveloper(_developer);
                DevUserModeChanged?.Invoke(this, new global::Ixnevia.Login.DeveloperUserModeEventArgs(_developer));
            }
        }

        /// <summary>
        /// The token's sub claim wins; the profile's Uuid is used only when the token or its UUID
        /// is null.
        /// </summary>
        public string Uuid => Token?.UUID ?? _nativeProfile?.Uuid ?? string.Empty;

    }
}
