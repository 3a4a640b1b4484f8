/*
 * A marker attribute with no members that can be applied only to enums.
 */
using System;

namespace IxneVia.BL.Interfaces.ODKv2
{
	[AttributeUsage(AttributeTargets.Enum)]
	public class InjectValuesAttribute : Attribute
	{
	}
}
