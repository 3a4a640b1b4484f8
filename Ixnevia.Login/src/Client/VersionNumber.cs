namespace Ixnevia.Client
{
    internal class VersionNumber
    {
        public const string VERSION_MAJ = @"0";
        public const string VERSION_MIN = @"148";
        public const string VERSION_REL = @"81";
        public const string VERSION_BLD = @"21";

        public const string VERSION_NUMBER = VERSION_MAJ + @"." + VERSION_MIN + @"." + VERSION_REL + @"." + VERSION_BLD;

        public const string COMPANY_NAME = @"Ixnevia LTD";
        public const string COPYRIGHT = @"Copyright Ixnevia © 2020";
        public const string PRODUCT_NAME = @"Ixnevia";

#if DEBUG
        public const string ASSEMBLY_CONFIGURATION = @"Debug (NOT for production!)";
#else
        public const string ASSEMBLY_CONFIGURATION = @"Release";
#endif
    }
}
