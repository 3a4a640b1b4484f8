using System;

namespace IxneVia.BL.Interfaces.ODKv2
{
	/// <summary>
	/// Attribute that links to a type inside the documentation (required for the webkit property type)
	/// </summary>
	[AttributeUsage(AttributeTargets.Enum | AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
	public class RelatedTypeAttribute : System.Attribute
	{
		/// <summary>
		/// CTOR
		/// </summary>
		/// <param name="i_RelatedType">The type</param>
		public RelatedTypeAttribute(Type i_RelatedType)
		{
			// AllowMultiple is true, so a property or enum can name several related types, one
			// attribute instance each.
			RelatedType = i_RelatedType;
		}
        
		/// <summary>
		/// The related type object
		/// </summary>
		public Type RelatedType { get; set; }
	}
}
