using System;
namespace Ixnevia.Client
{
    class VersionNumber   
    {
        public const String VERSION_MAJ = "0";
        public const String VERSION_MIN = "304";
        public const String VERSION_REL= "0";
        public const String VERSION_BLD = "11";
        public const String VERSION_NUMBER = VERSION_MAJ + "." + VERSION_MIN + "." + VERSION_REL + "." + VERSION_BLD;
		public const String VERSION_NUMBER_SHORT = VERSION_MAJ + "." + VERSION_MIN + "." + VERSION_REL;
		public const String COMPANY_NAME = "Ixnevia LTD";
		public const String COPYRIGHT = "Copyright Ixnevia © 2026";
        public const String PRODUCT_NAME = "Ixnevia";
        public const String ASSEMBLY_CONFIGURATION = "Release";

		/// <summary>
		/// Parsed at type load; every part must stay a non-negative integer or initialization
		/// throws.
		/// </summary>
		public static readonly Version Version = new Version(VERSION_NUMBER);
	}
}
