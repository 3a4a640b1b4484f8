/*
 * Build-time constants for version and product metadata. VERSION_NUMBER joins the four parts with
 * dots, and VERSION_NUMBER_SHORT drops the build part. Version parses the full string once at type
 * initialization, so each part must stay a valid non-negative integer or the type initializer will
 * throw.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Ixnevia.Client
{
	[SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores")]
	[SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
	internal class VersionNumber
	{
		public const string VERSION_MAJ = "0";
		public const string VERSION_MIN = "300";
		public const string VERSION_REL = "0";
		public const string VERSION_BLD = "11";

		public const string VERSION_NUMBER =
			VERSION_MAJ + "." + VERSION_MIN + "." + VERSION_REL + "." + VERSION_BLD;

		public const string VERSION_NUMBER_SHORT = VERSION_MAJ + "." + VERSION_MIN + "." + VERSION_REL;
		public static readonly Version Version = new Version(VERSION_NUMBER);

		public const string COMPANY_NAME = "Ixnevia LTD";
		public const string COPYRIGHT = "Copyright Ixnevia © 2026";
		public const string PRODUCT_NAME = "Ixnevia";
		public const string ASSEMBLY_CONFIGURATION = "Release";
	}
}
