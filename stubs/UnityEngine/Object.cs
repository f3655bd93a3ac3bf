// Stand-in for the Unity engine's object model, which can't run here: only the members this project
// calls. Components live on a GameObject; AddComponent adds the RequireComponent types first and then
// sends Awake, as the engine does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;

		/// <summary>
		/// True when the object exists.
		/// </summary>
		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null); }
		public static bool operator ==(Object a, Object b) { return ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !ReferenceEquals(a, b); }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>
		/// Sends OnDestroy and takes a component off its GameObject, or a GameObject's components.
		/// </summary>
		public static void DestroyImmediate(Object obj) {
			GameObject g = obj as GameObject;
			if (g != null) {
				foreach (Component c in g.m_components.ToArray()) {
					DestroyImmediate(c);
				}
			} else if (obj is Component c) {
				c.gameObject.m_components.Remove(c);
				c.SendMessage("OnDestroy");
			}
		}
	}

	public class Component : Object {
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public T GetComponent<T>() where T : Component { return m_gameObject.GetComponent<T>(); }

		/// <summary>
		/// Calls the named method, public or not, when this component has one; does nothing otherwise.
		/// </summary>
		internal void SendMessage(string methodName) {
			for (Type t = GetType(); t != null; t = t.BaseType) {
				MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public
					| BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) {
					m.Invoke(this, null);
					return;
				}
			}
		}
	}

	public class Behaviour : Component {
	}

	public class MonoBehaviour : Behaviour {
	}

	public class GameObject : Object {
		internal List<Component> m_components = new List<Component>();

		public GameObject() : this("New Game Object") {
		}

		public GameObject(string name) {
			this.name = name;
			Attach(new Transform());
		}

		public Transform transform { get { return (Transform)m_components[0]; } }

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type) {
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (GetComponent(r.type) == null) {
					AddComponent(r.type);
				}
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			c.SendMessage("Awake");
			return c;
		}

		public T GetComponent<T>() where T : Component {
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type) {
			foreach (Component c in m_components) {
				if (type.IsInstanceOfType(c)) {
					return c;
				}
			}
			return null;
		}

		/// <summary>
		/// Calls the named method on every component that has one, as the engine sends its messages.
		/// </summary>
		public void SendMessage(string methodName) {
			foreach (Component c in m_components.ToArray()) {
				c.SendMessage(methodName);
			}
		}

		void Attach(Component c) {
			c.m_gameObject = this;
			m_components.Add(c);
		}
	}

	public class Material : Object {
	}

	public class MeshFilter : Component {
	}

	public class MeshRenderer : Component {
	}
}
