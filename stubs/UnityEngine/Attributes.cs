// Stand-in for the Unity engine's attributes, which can't run here: only those this project uses.
using System;

namespace UnityEngine {
	/// <summary>
	/// GameObject.AddComponent adds the named component first when it is missing.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RequireComponent : Attribute {
		public readonly Type type;
		public RequireComponent(Type type) { this.type = type; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute {
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class SelectionBase : Attribute {
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute {
	}
}

namespace UnityEngine.Serialization {
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAs : Attribute {
		public readonly string oldName;
		public FormerlySerializedAs(string oldName) { this.oldName = oldName; }
	}
}
