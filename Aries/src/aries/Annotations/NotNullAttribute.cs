using System;

namespace aries.Annotations
{
	/// <summary>
	/// Marks a hook parameter the profiler never passes as null.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class NotNullAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a hook parameter that may be null.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class CanBeNullAttribute : Attribute
	{
	}
}
