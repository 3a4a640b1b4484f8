using System;

namespace IxneVia.BL.Interfaces.ODKv2
{
	/// <summary>
	/// Attribute that defines the alternative name a type will be exposed with in the JS integration layer.
	/// <para>The documentation generator will use that name when exporting the code samples and tooltips</para>
	/// </summary>
	[AttributeUsage(AttributeTargets.Class |
					AttributeTargets.Enum |
					AttributeTargets.Method |
					AttributeTargets.Property |
					AttributeTargets.Event |
                    AttributeTargets.Interface,
                    AllowMultiple = false, Inherited = true)]
	public class InjectedNameAttribute : System.Attribute
	{
		/// <summary>
		/// The name cannot change after construction. Only one is allowed per member, and unlike
		/// RequiredPermissionsAttribute it can also mark interfaces.
		/// </summary>
		public InjectedNameAttribute(string i_Name)
		{
			Name = i_Name;
		}

		public string Name { get; private set; }
	}
}
