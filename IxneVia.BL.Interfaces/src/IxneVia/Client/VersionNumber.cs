namespace Ixnevia.Client
{
    class VersionNumber
    {
        #region Constants
        public const string VERSION_MAJ = "0";
        public const string VERSION_MIN = "85";
        public const string VERSION_BLD = "199";
        public const string VERSION_REL = "0";
        public const string VERSION_NUMBER = VERSION_MAJ + "." + VERSION_MIN + "." + VERSION_BLD + "." + VERSION_REL;
        public const string COMPANY_NAME = "Ixnevia LTD";
        public const string COPYRIGHT = "Copyright Ixnevia © 2014";
        public const string PRODUCT_NAME = "Ixnevia";
        public const string ASSEMBLY_CONFIGURATION =
#if IXNEVIA_RELEASE
            "Release";
#else
            "Debug";
#endif
        #endregion Constants
    }
}
