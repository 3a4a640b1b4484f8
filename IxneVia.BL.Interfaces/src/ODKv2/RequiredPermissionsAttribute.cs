using System;

namespace IxneVia.BL.Interfaces.ODKv2
{
	/// <summary>
	/// Attribute that defines what permissions are required to use the attributed member
	/// </summary>
	[AttributeUsage(AttributeTargets.Class |
					AttributeTargets.Enum |
					AttributeTargets.Method |
					AttributeTargets.Property |
					AttributeTargets.Event,
					AllowMultiple = false, Inherited = true)]
	public class RequiredPermissionsAttribute : System.Attribute
	{
		/// <summary>
		/// CTOR
		/// </summary>
		/// <param name="i_Permissions">The required permissions</param>
		public RequiredPermissionsAttribute(Permissions i_Permissions)
		{
			// Only one instance is allowed per member, so every requirement has to be carried by
			// the single Permissions value passed here.
			this.Permissions = i_Permissions;
		}

		/// <summary>
		/// The required permissions
		/// </summary>
		public Permissions Permissions { get; set; }
	}
}
