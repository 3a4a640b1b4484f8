/*
 * Completes a desktop login from a browser URL: when the path is the login-success page, it reads
 * the session JSON from the query string, parses it into properties and passes them to the shared
 * API's desktop session.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Facebook.Session;
using Facebook.Rest;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.BL.FacebookAdapters
{
    public static class DesktopSessionExtensions
    {
        public static FacebookApi FacebookApi;

        private static void browserWindowUrlChangedCallback(Uri i_Url)
        {
            if (i_Url.PathAndQuery.StartsWith(@"/connect/login_success.html"))
            {
                string sessionJson = HttpUtility.ParseQueryString(i_Url.Query).Get("session");
                Dictionary<string, string> sessionProperties = Facebook.Utility.JSONHelper.ConvertFromJSONAssoicativeArray(sessionJson);

                ((DesktopSession)FacebookApi.Api.Session).CompleteLogin(sessionProperties);
            }  
        }
    }
}
