namespace Ixnevia.Client
{
    internal class VersionNumber
    {
        public const string VERSION_MAJ = "0";
        public const string VERSION_MIN = "190";
        public const string VERSION_REL = "0";
        public const string VERSION_BLD = "13";
        public const string VERSION_NUMBER = VERSION_MAJ + "." + VERSION_MIN + "." + VERSION_REL + "." + VERSION_BLD;
        public const string COMPANY_NAME = "Ixnevia LTD";
        public const string COPYRIGHT = "Copyright Ixnevia © 2021";
        public const string PRODUCT_NAME = "Ixnevia";
        public const string ASSEMBLY_CONFIGURATION = "Release";
    }
}
