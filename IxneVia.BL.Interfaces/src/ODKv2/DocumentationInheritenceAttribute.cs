using System;

namespace IxneVia.BL.Interfaces.ODKv2
{
	/// <summary>
	/// Attribute that helps the documentation to find out if a type is inherited from another base type (and should not be shown by itself)
	/// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
	public class DocumentationInheritenceAttribute : System.Attribute
	{
		/// <summary>
		/// CTOR
		/// </summary>
		/// <param name="mode"></param>
		public DocumentationInheritenceAttribute(DocumentationInheritenceMode mode)
		{
			// Inherited is false, so a type derived from a marked type does not carry this mark
			// unless it is attributed itself.
			Mode = mode;
		}

		/// <summary>
		/// The mode that should be considered by the documentation generator
		/// </summary>
        public DocumentationInheritenceMode Mode { get; set; }
	}
}
