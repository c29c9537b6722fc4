/*
 * Empty marker attribute for any target; it adds no null check at run time.
 */
using System;

namespace Jalbeno.Framework.Annotations
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class NotNullAttribute : Attribute
	{
	}
}
