/*
 * Carries a giveaway key and its status as two plain serializable strings.
 */
using System;
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.Enums.Converters;

namespace IxneVia.BL.Interfaces.Service
{
    [Serializable]
    public class GiveawayKeyData
    {
        public string status { get; set; }
        public string key { get; set; }
    }
}
