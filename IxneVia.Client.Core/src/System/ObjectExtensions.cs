using System;
namespace System
{
	/// <summary>
	/// Helper methods for the Object class.
	/// </summary>
	public static class ObjectExtensions
	{
		/// <summary>
		/// Determines whether an instance of a type implements a specific interface.
		/// </summary>
		/// <param name="o">The instance of the type.</param>
		/// <param name="interfaceType">Type that the instance may implement.</param>
		public static bool HasInterface(this object o, Type interfaceType)
		{
			// A null instance throws here, since GetType is called on it; matching follows
			// Type.HasInterface.
			return (o.GetType().HasInterface(interfaceType));
		}
	}
}
