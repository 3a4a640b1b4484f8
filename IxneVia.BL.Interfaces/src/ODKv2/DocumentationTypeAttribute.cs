using System;

namespace IxneVia.BL.Interfaces.ODKv2
{
	/// <summary>
	/// Attribute that links to a type inside the documentation. required so the documentation generator can recognize the type related to the documented member (an event or a property)
	/// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public class DocumentationTypeAttribute : System.Attribute
	{
		/// <summary>
		/// CTOR
		/// </summary>
		/// <param name="type">The type this member will refer in the documentation</param>
		public DocumentationTypeAttribute(Type type)
		{
			// Type has a public setter, so code reading the attribute can change it. Only one
			// instance is allowed per property or field.
			Type = type;
		}

		/// <summary>
		/// The type this member will refer in the documentation
		/// </summary>
        public Type Type { get; set; }
	}
}
