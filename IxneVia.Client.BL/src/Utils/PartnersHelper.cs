/*
 * Maps numeric partner IDs to branding data and reads the installed partner's ID and name from the
 * Windows registry. IDs read from the registry are plain ints that can be passed to the lookup
 * methods; an unknown ID gives null data, the fallback name from the name getters, or a null
 * analytics ID. The registry reads turn missing keys and values into 0 or an empty string. A
 * separate pair of methods puts each machine and user into a stable bucket from 0 to 99, computed
 * from an MD5 hash and kept under the current user's key.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace IxneVia.Client.BL.Utils
{
    /// <summary>
    /// Branding for one partner, set once by the constructor and read-only afterwards; as several
    /// table entries show, GoogleAnalyticsID may be null or empty.
    /// </summary>
    public class PartnerData
    {
        /// <summary>
        /// Stores the five strings as given, with no checks, so null values pass straight through
        /// to the properties.
        /// </summary>
        public PartnerData(string name, string shortName, string shortNameDefitinized, string longName, string googleAnalyticsId)
        {
            Name = name;
            ShortName = shortName;
            ShortNameDefitinized  = shortNameDefitinized;
            LongName = longName;
            GoogleAnalyticsID = googleAnalyticsId;
        }

        public string Name { get; private set; }
        public string ShortName { get; private set; }
        public string ShortNameDefitinized { get; private set; }
        public string LongName { get; private set; }
        public string GoogleAnalyticsID { get; private set; }
    }

    public static class PartnersHelper
    {
        /// <summary>
        /// Lookup table keyed by partner ID: 0 is the entry for when no partner is installed, 1 is
        /// a legacy entry, and the rest run from 3301 to 3337 plus 5000; initializer order does not
        /// matter for lookups. Keys must stay distinct, because a repeated key makes Add throw
        /// during static initialization, and every later use of the class then fails. ShortName is
        /// not unique (3310, 3311 and 3317 share one, and so do 3308, 3312 and 3318), while Name
        /// differs for each entry.
        /// </summary>
        private static Dictionary<int, PartnerData> s_PartnerShortName =
            new Dictionary<int, PartnerData>
                 {
                     // default Ixnevia (when no partner is installed)
                     {0, new PartnerData("Ixnevia", "Ixnevia", "Ixnevia", "Ixnevia", "UA-XXXXXXXX-X")},
                     // default IxneviaOld (this is a legacy value, should never get here)
                     {1, new PartnerData("IxneviaOld", "IxneviaOld", "Ixnevia", "IxneviaOld", null)},
                     // GCam
                     {3301, new PartnerData("GCam", "GCam", "GCam", "GCam", "UA-XXXXXXXX-X")},
                     // Outspark
                     {3302, new PartnerData("Outspark", "Outspark", "the Outspark", "The Outspark", null)},
                     // GTV
                     {3303, new PartnerData("TGN_TV", "TGN.TV", "the TGN.TV", "The TGN.TV in-game HUB", "UA-XXXXXXXX-X")},
                     // CABAL
                     {3304, new PartnerData("CABAL", "Nevareth Outpost", "Nevareth Outpost", "Nevareth Outpost", "UA-XXXXXXXX-X")},
                     // MMO.RPG
                     {3305, new PartnerData("MMORPG", "MMORPG", "the MMORPG", "The MMORPG in-game client", "UA-XXXXXXXX-X")},
                     // cynoZa
                     {3306, new PartnerData("CynoZa", "cynoZa", "the cynoZa", "The cynoZa in-game client", "UA-XXXXXXXX-X")},
                     // Games.co.il
                     {3307, new PartnerData("GamesCoIl", "Games.co.il", "the Games.co.il", "The Games.co.il in-game client", "UA-XXXXXXXX-X")},
                     // Magic Hub
                     {3308, new PartnerData("RunesOfMagicEU", "Magic Hub", "the Magic Hub", "The Magic Hub", string.Empty)},
                     // MMO Bomb
                     {3309, new PartnerData("MmoBomb", "MMOBomb", "the MMOBomb", "The MMOBomb client", "UA-XXXXXXXX-X")},
                     // WOT Social Hub EU
                     {3310, new PartnerData("WorldOfTanksEU", "WoT Social Hub", "the WoT Social Hub", "The WoT Social Hub", "UA-XXXXXXXX-X")},
                     // WOT Social Hub US
                     {3311, new PartnerData("WorldOfTanksUS", "WoT Social Hub", "the WoT Social Hub", "The WoT Social Hub", "UA-XXXXXXXX-X")},
                     // Magic Hub US
                     {3312, new PartnerData("RunesOfMagicUS", "Magic Hub", "the Magic Hub", "The Magic Hub", "UA-XXXXXXXX-X")},
                     // MMOCrunch Hub
                     {3313, new PartnerData("MmoCrunch", "MMOCrunch Hub", "the MMOCrunch Hub", "The MMOCrunch Hub", "UA-XXXXXXXX-X")},
                     // GameRage Hub
                     {3314, new PartnerData("NTreev", "GameRage Hub", "the GameRage Hub", "The GameRage Hub", "UA-XXXXXXXX-X")},
                     // eGAM3Rs
                     {3315, new PartnerData("eGAM3Rs", "eGAM3Rs App", "the eGAM3Rs App", "The eGAM3Rs App", "UA-XXXXXXXX-X")},
                     // Portal of Etain
                     {3316, new PartnerData("Aeria", "Portal of Etain", "the Portal of Etain", "The Portal of Etain", "UA-XXXXXXXX-X")},
                     // WOT Social Hub RU
                     {3317, new PartnerData("WorldOfTanksRU", "WoT Social Hub", "the WoT Social Hub", "The WoT Social Hub", "UA-XXXXXXXX-X")},
                     // Magic Hub RU
                     {3318, new PartnerData("RunesOfMagicRU", "Magic Hub", "the Magic Hub", "The Magic Hub", "UA-XXXXXXXX-X")},
                     // Nuuvem
                     {3319, new PartnerData("Nuuvem", "Nuuvem", "Nuuvem", "Nuuvem", "UA-XXXXXXXX-X")},
                     // Enjin Client
                     {3320, new PartnerData("Enjin", "Enjin Client", "Enjin Client", "Enjin Client", "UA-XXXXXXXX-X")},
                     // ALG Hub
                     {3321, new PartnerData("AliveInGames", "ALG Hub", "ALG Hub", "ALG Hub", "UA-XXXXXXXX-X")},
                     // B-Hub
                     {3322, new PartnerData("Infernum", "B-Hub", "B-Hub", "B-Hub", "UA-XXXXXXXX-X")},
                     // ZEN Client
                     {3323, new PartnerData("Calnetro", "ZEN Client", "the ZEN Client", "The ZEN Client", "UA-XXXXXXXX-X")},
                     // C9 Hub
                     {3324, new PartnerData("Webzen", "C9 Hub", "the C9 Hub", "The C9 Hub", "UA-XXXXXXXX-X")},
                     // PointMMO Ixnevia
                     {3325, new PartnerData("PointMmo", "PointMMO Social Hub", "PointMMO Social Hub", "PointMMO Social Hub", "UA-XXXXXXXX-X")},
                     // MicroVolts
                     {3326, new PartnerData("MicroVolts", "MicroVolts Social Hub", "the MicroVolts Social Hub", "The MicroVolts Social Hub", null)},
                     // Face Of Mankind HUB
                     {3327, new PartnerData("FaceOfMankind", "FoM Multicom", "FoM Multicom", "FoM Multicom", "UA-XXXXXXXX-X")},
                     // EGCabal Arena Outpost
                     {3328, new PartnerData("EGCabal", "EGCabal Arena Outpost", "EGCabal Arena Outpost", "EGCabal Arena Outpost", null)},
                     // Arctic Combat HUB
                     {3329, new PartnerData("WebzenAC", "Arctic Combat Hub", "Arctic Combat Hub", "The Arctic Combat Hub", "UA-XXXXXXXX-X")},
                     // Audtion2 Hub
                     {3330, new PartnerData("Audition2", "Au2 Hub", "Au2 Hub", "Au2 Hub", "UA-XXXXXXXX-X")},
                     // MGT
                     {3331, new PartnerData("MGT", "MGT", "Ixnevia", "MGT", null)},
                     // 9Dragons Vietnam Hub
                     {3332, new PartnerData("AsiaSoftVietnam", "9D Hub", "9D Hub", "9D Hub", "UA-XXXXXXXX-X")},
                     // PlayPark Connect Thailand Hub
                     {3333, new PartnerData("AsiaSoftThailand", "PlayPark Connect", "PlayPark Connect", "PlayPark Connect", "UA-XXXXXXXX-X")},
                     // PlayPark Connect Singapore - Malaysia Hub
                     {3334, new PartnerData("AsiaSoftSingaporeMalaysia", "PlayPark Connect", "PlayPark Connect", "PlayPark Connect", "UA-XXXXXXXX-X")},
                     // ClansterNet
                     {3335, new PartnerData("ClansterNet", "Ixnevia", "Ixnevia", "Ixnevia", null)},
                     // Neoseeker
                     {3336, new PartnerData("Neoseeker", "Neoseeker", "Ixnevia", "Neoseeker", null)},
                     // OW_IronSource
                     {5000, new PartnerData("OW_IronSource", "OW_IronSource", "Ixnevia", "OW_IronSource", "UA-XXXXXXXX-X")},
                     // TeamSpeak
                     {3337, new PartnerData("TeamSpeak", "TeamSpeak", "Ixnevia", "TeamSpeak", "UA-XXXXXXXX-X")},
                 };

        /// <summary>
        /// The LocalMachine and CurrentUser paths differ; the CurrentUser one has an extra Ixnevia
        /// level.
        /// </summary>
        public const string k_IxneviaLocalMachineRegistrySubKey = @"Software\Ixnevia\";
        /// <summary>
        /// Used by the CurrentUser partner name and partner ID reads, and by
        /// PersistClientPhasePrecent, which creates the key if it is missing.
        /// </summary>
        public const string k_IxneviaCurrentUserRegistrySubKey = @"Software\Ixnevia\Ixnevia\";
        /// <summary>
        /// Value names read under those keys: the partner ID is parsed as an int, and the partner
        /// name is returned as text.
        /// </summary>
        public const string k_IxneviaPartnerIDRegistryKeyName = "PartnerID";
        public const string k_IxneviaPartnerNameRegistryKeyName = "PartnerName";
        public const string k_IxneviaCultureRegistryKeyName = "Culture";
        
        /// <summary>
        /// Returns the table entry, or null for an unknown ID because TryGetValue leaves the out
        /// value at its default; unlike the name getters there is no fallback, so callers must
        /// check for null.
        /// </summary>
        public static PartnerData GetPartnerData(int i_PartnerID)
        {
            PartnerData partnerData;
            s_PartnerShortName.TryGetValue(i_PartnerID, out partnerData);
            return partnerData;
        }

        /// <summary>
        /// Unknown IDs fall back to "Ixnevia", the same name entry 0 uses.
        /// </summary>
        public static string GetPartnerShortName(int i_PartnerID)
        {
            PartnerData partnerData;
            if (s_PartnerShortName.TryGetValue(i_PartnerID, out partnerData))
            {
                return partnerData.ShortName;
            }

            return "Ixnevia";
        }

        /// <summary>
        /// Same lookup and fallback as GetPartnerShortName, but returns the third constructor
        /// field, which for many entries is ShortName preceded by "the"; for example, ID 9999 gives
        /// the fallback name, and so does ID 3331 because its entry stores that name.
        /// </summary>
        public static string GetPartnerShortNameDefitinized(int i_PartnerID)
        {
            PartnerData partnerData;
            if (s_PartnerShortName.TryGetValue(i_PartnerID, out partnerData))
            {
                return partnerData.ShortNameDefitinized;
            }
            return "Ixnevia";
        }

        /// <summary>
        /// Gives null for an unknown ID, and also null or empty for known IDs whose entry has none
        /// (1, 3302 and 3308 among them), so callers should treat both as having no ID.
        /// </summary>
        public static string GetPartnerGoogleAnalyticsID(int i_PartnerID)
        {
            PartnerData partnerData;
            if (s_PartnerShortName.TryGetValue(i_PartnerID, out partnerData))
            {
                return partnerData.GoogleAnalyticsID;
            }

            return null;
        }

        /// <summary>
        /// Returns an empty string when the LocalMachine key or the value is missing: a missing key
        /// leaves optionsRegKey null, and the exception GetValue then throws is caught. Only the
        /// read sits inside the try, so an exception from OpenSubKey itself reaches the caller.
        /// </summary>
        public static string FetchPartnerNameFromLocalMachineRegistry()
        {
            string localMachinePartnerName = string.Empty;
            using (RegistryKey optionsRegKey = Registry.LocalMachine.OpenSubKey(k_IxneviaLocalMachineRegistrySubKey, false))
            {
                object installationDate = null;
                try
                {
                    installationDate = optionsRegKey.GetValue(k_IxneviaPartnerNameRegistryKeyName);
                }
                catch (Exception ex)
                {
                    //null here is 'valid' to, e.g. file/dir does not exist
                }

                // Any stored kind is turned into text with ToString, so a numeric value comes back
                // as its digits.
                if (installationDate != null)
                {
                    localMachinePartnerName = installationDate.ToString();
                }
            }

            return localMachinePartnerName;
        }

        /// <summary>
        /// Same as the LocalMachine read but under the CurrentUser key, whose path has one more
        /// level; a missing key or value gives an empty string.
        /// </summary>
        public static string FetchPartnerNameFromRegistry()
        {
            string currentPartnerName = string.Empty;
            using (RegistryKey optionsRegKey = Registry.CurrentUser.OpenSubKey(k_IxneviaCurrentUserRegistrySubKey, false))
            {
                object installationDate = null;
                try
                {
                    installationDate = optionsRegKey.GetValue(k_IxneviaPartnerNameRegistryKeyName);
                }
                catch (Exception ex)
                {
                    //null here is 'valid' to, e.g. file/dir does not exist
                }

                if (installationDate != null)
                {
                    currentPartnerName = installationDate.ToString();
                }
            }

            return currentPartnerName;
        }

        /// <summary>
        /// Both the open and the read sit inside the try, so a missing key or any registry error
        /// yields 0. A stored "3305" gives 3305, while "abc" fails TryParse, which sets partnerId
        /// back to 0, the same ID as the no-partner table entry.
        /// </summary>
        public static int FetchPartnerIdFromRegistry()
        {
            object partnerIdObj = null;
            try
            {
                using (RegistryKey optionsRegKey = Registry.CurrentUser.OpenSubKey(k_IxneviaCurrentUserRegistrySubKey, false))
                {
                    partnerIdObj = optionsRegKey.GetValue(k_IxneviaPartnerIDRegistryKeyName);
                }
            }
            catch (Exception ex)
            {
                //null here is 'valid' to, e.g. file/dir does not exist
            }
            int partnerId = 0;
            if (partnerIdObj != null)
            {
                int.TryParse(partnerIdObj.ToString(), out partnerId);
            }

            return partnerId;
        }

        /// <summary>
        /// Reads the ID under LocalMachine and, when no value is found there, under the Wow6432Node
        /// path. Any failure gives 0, including a missing fallback key whose null makes GetValue
        /// throw inside the try; non-numeric text also gives 0.
        /// </summary>
        public static int FetchPartnerIdFromLocalMachineRegistry()
        {

            object partnerIdObj = null;

            try
            {
                using (RegistryKey optionsRegKey = Registry.LocalMachine.OpenSubKey(k_IxneviaLocalMachineRegistrySubKey, false))
                {
                    // Guarding against null here lets a missing primary key fall through to the
                    // fallback path instead of jumping straight to the catch.
                    if (optionsRegKey != null)
                    {
                        partnerIdObj = optionsRegKey.GetValue(k_IxneviaPartnerIDRegistryKeyName);
                    }
                }
                
                if (partnerIdObj == null)
                {
                    // such in 64 bit machine in this case need to look under Wow6432Node 
                    using (RegistryKey optionsRegKey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Ixnevia\", false))
                    {
                        partnerIdObj = optionsRegKey.GetValue(k_IxneviaPartnerIDRegistryKeyName);
                    }
                }

            }
            catch (Exception ex)
            {
                //null here is 'valid' to, e.g. file/dir does not exist
            }
            int partnerId = 0;
            if (partnerIdObj != null)
            {
                int.TryParse(partnerIdObj.ToString(), out partnerId);
            }

            return partnerId;
        }

        /// <summary>
        /// Value name for the stored bucket, which PersistClientPhasePrecent writes as a DWORD.
        /// </summary>
        public const string k_IxneviaClientPhasePercentRegistryKeyName = "ClientPhasePercent";

        /// <summary>
        /// This machine's and user's bucket (0 to 99), computed once and kept in the current user's
        /// registry key, so that every later call gives the same bucket. When the registry cannot
        /// be used, the bucket is computed anew.
        /// </summary>
        public static int PersistClientPhasePrecent()
        {
            try
            {
                // CreateSubKey opens the key, or creates it on the first run, and returns it
                // writable, which SetValue needs.
                using (RegistryKey optionsRegKey = Registry.CurrentUser.CreateSubKey(k_IxneviaCurrentUserRegistrySubKey))
                {
                    int percent;
                    object stored = optionsRegKey.GetValue(k_IxneviaClientPhasePercentRegistryKeyName);
                    // A stored value counts only if it parses and lies between 0 and 99; a
                    // missing, non-numeric or out-of-range value such as 150 is recomputed and
                    // overwritten.
                    if (stored != null && int.TryParse(stored.ToString(), out percent) && percent >= 0 && percent < 100)
                    {
                        return percent;
                    }

                    // An empty version makes the bucket depend only on the network address,
                    // machine name and user name, so recomputing on the same machine for the same
                    // user gives the same number while those stay the same.
                    percent = CalculatePhasedPercent(string.Empty);
                    optionsRegKey.SetValue(k_IxneviaClientPhasePercentRegistryKeyName, percent, RegistryValueKind.DWord);
                    return percent;
                }
            }
            catch (Exception)
            {
                // On a registry failure a fresh bucket is returned without being stored; it
                // matches any stored one only while the inputs to CalculatePhasedPercent stay the
                // same.
                return CalculatePhasedPercent(string.Empty);
            }
        }

        /// <summary>
        /// Hashes the machine identity plus i_Version into a number from 0 to 99; the same inputs
        /// always give the same bucket, and different versions can place one machine in different
        /// buckets.
        /// </summary>
        public static int CalculatePhasedPercent(string i_Version)
        {
            string machinePortion = string.Empty;

            try
            {
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface netInterface in networkInterfaces)
                {
                    if (netInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        // The loop keeps overwriting, so the last interface that is Up, in
                        // enumeration order, wins; if none is Up, machinePortion stays empty and
                        // only i_Version is hashed.
                        machinePortion = netInterface.GetPhysicalAddress().ToString() + System.Environment.MachineName + System.Environment.UserName;
                    }
                }
            }
            catch (Exception)
            {
                // If enumerating the interfaces throws, the machine name and user name alone are
                // used.
                machinePortion = System.Environment.MachineName + System.Environment.UserName;
            }

            string concactanatedStr = machinePortion + i_Version;
            MD5 md5 = MD5.Create();
            // ASCII encoding turns each non-ASCII character into '?', so names that differ only in
            // such characters hash alike.
            byte[] inputBytes = ASCIIEncoding.ASCII.GetBytes(concactanatedStr);
            byte[] hash = md5.ComputeHash(inputBytes);
            // The 16 MD5 bytes sum to between 0 and 4080, well inside int range.
            int hashSum = 0;
            foreach (byte hashByte in hash)
            {
                hashSum += hashByte;
            }

            // For example, a byte sum of 1234 gives bucket 34.
            return hashSum % 100;
        }
    }
}
