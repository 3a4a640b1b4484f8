/*
 * Holds the outcome of redeeming an app: a status read and written through
 * DeclaredNameEnumConverter, plus the app's ID, name and authorization key as public fields.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Marketplace;
using IxneVia.BL.Interfaces.Enums.Converters;

namespace IxneVia.BL.Interfaces.Service
{
    [Serializable]
    public class RedeemAppResult
    {
        [JsonConverter(typeof(DeclaredNameEnumConverter))]
        public eRedeemResultStatus Status;

        public string AppID;
        public string AppName;
        public string AuthorizationKey;

    }
}
