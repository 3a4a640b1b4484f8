/*
 * Holds the assembly version and product details as string constants. Version parses
 * VERSION_NUMBER into a System.Version when the type is initialized.
 */
using System;

namespace Ixnevia.Client
{
    class VersionNumber
	{
		public static readonly Version Version = new Version(VersionNumber.VERSION_NUMBER);
		public const string VERSION_MAJ = "0";
		public const string VERSION_MIN = "300";
		public const string VERSION_REL = "0";
		public const string VERSION_BLD = "11";
		/// <summary>
		/// Keep this equal to the four parts above joined with dots, because nothing derives one
		/// from the other.
		/// </summary>
		public const string VERSION_NUMBER = "0.300.0.11";
		public const string VERSION_NUMBER_SHORT = "0.300.0";
		public const string COMPANY_NAME = "Ixnevia LTD";
		public const string COPYRIGHT = "Copyright Ixnevia © 2026";
		public const string PRODUCT_NAME = "Ixnevia";
		public const string ASSEMBLY_CONFIGURATION = "Release";
	}
}
