// Stand-in for the Unity engine: the inspector and editor attributes (markers; SerializeField also marks a
// private field as scene data for Instantiate and the placeholders, RequireComponent adds its component).
using System;

namespace UnityEngine
{
	/// <summary>Marks a private field as serialized scene data.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	/// <summary>Hides a field in the inspector.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	/// <summary>Limits a number field to a range in the inspector.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max)
		{
		}
	}

	/// <summary>Adds the component type named whenever this component is added.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type required;

		public RequireComponent(Type requiredComponent)
		{
			required = requiredComponent;
		}
	}

	/// <summary>Places the component in the editor's menu.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}
}
