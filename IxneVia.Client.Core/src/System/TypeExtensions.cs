using System;
namespace System
{
	/// <summary>
	/// Collection of helper methods for the Type class.
	/// </summary>
	public static class TypeExtensions
	{
		/// <summary>
		/// Determines whether the instance of a type implements a specific interface.
		/// </summary>
		/// <param name="type">The instance type.</param>
		/// <param name="interfaceType">Type that the instance may implement.</param>
		public static bool HasInterface(this Type type, Type interfaceType)
		{
			// Matches by simple name only, case-sensitive, so a same-named interface from another
			// namespace also counts.
			return (type.GetInterface(interfaceType.Name, false) != null);
		}
	}
}
