/*
 * Maps partner names to integer IDs as compile-time constants. The two Ixnevia entries take 0 and
 * 1. The rest run in single steps from 3301 to 3337, except OW_IronSource, which sits apart at
 * 5000.
 */
namespace IxneVia.BL.Interfaces.Enums
{
    public static class CommonPartnerIDs
    {
        /// <summary>
        /// IDs are plain ints, so the compiler would accept a duplicate; each value in this class
        /// is currently distinct.
        /// </summary>
        public const int Ixnevia = 0;
        public const int IxneviaOld = 1;
        public const int GCam = 3301;
        public const int Outspark = 3302;
        public const int TGN_TV = 3303;
        public const int CABAL = 3304;
        public const int MMORPG = 3305;
        public const int CynoZa = 3306;
        public const int GamesCoIl = 3307;
        public const int RunesOfMagicEU = 3308;
        public const int MmoBomb = 3309;
        public const int WorldOfTanksEU = 3310;
        public const int WorldOfTanksUS = 3311;
        public const int RunesOfMagicUS = 3312;
        public const int MmoCrunch = 3313;
        public const int NTreev = 3314;
        public const int eGAM3Rs = 3315;
        public const int Aeria = 3316;
        public const int WorldOfTanksRU = 3317;
        public const int RunesOfMagicRU = 3318;
        public const int Nuuvem = 3319;
        public const int Enjin = 3320;
        public const int AliveInGames = 3321;
        public const int Infernum = 3322;
        public const int Calnetro = 3323;
        public const int Webzen = 3324;
        public const int PointMmo = 3325;
        public const int MicroVolts = 3326;
        public const int FaceOfMankind = 3327;
        public const int EGCabal = 3328;

        public const int WebzenAC = 3329;
        public const int Audition2 = 3330;
        public const int MGT = 3331;
        public const int AsiaSoftVietnam = 3332;
        public const int AsiaSoftThailand = 3333;
        public const int AsiaSoftSingaporeMalaysia = 3334;

        public const int ClansterNet = 3335;
        public const int Neoseeker = 3336;

        /// <summary>
        /// Lies outside the 33xx sequence, which TeamSpeak below still continues, so the next free
        /// value in that sequence is 3338.
        /// </summary>
        public const int OW_IronSource = 5000;

        /// <summary>
        /// Listed after OW_IronSource but numbered directly after Neoseeker's 3336.
        /// </summary>
        public const int TeamSpeak = 3337;
    }
}
