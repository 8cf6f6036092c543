// Stand-in for UnityEngine.GameObject (engine not available here): components, activation, lookups and messages.
// A blank placeholder (made by a scene build) answers GetComponent<T> for a missing concrete T by adding a T
// (for a game type T, the kind of T that the prefab's name tells, "concoursPrefab": UIConcoursMode; else an abstract T's first kind).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_IsPlaceholder;
		internal bool m_IsPrefabAsset;	// a registered prefab: kept inactive, not in play; its clones are active
		internal bool m_WasActive;	// active in the hierarchy once (a placeholder's later-made component has had Awake)
		internal bool m_DontDestroyOnLoad;
		private string m_Tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			m_Transform = (Transform)EngineLoop.Attach(this, typeof(Transform));
			EngineLoop.s_Roots.Add(m_Transform);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type type in components)
			{
				AddComponent(type);
			}
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		/// <summary>
		/// Any value is kept here, while Unity accepts only layers 0 to 31 and logs an error
		/// otherwise.
		/// </summary>
		public int layer { get; set; }

		public bool isStatic { get; set; }

		public string tag
		{
			get { return m_Tag; }
			// Any string is stored here, while Unity throws when the tag is not defined.
			set { m_Tag = value; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
				{
					GameObject go = t.m_GameObject;
					if (!go.m_ActiveSelf || go.m_Destroyed)
					{
						return false;
					}
				}
				return !m_Destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
			{
				return;
			}
			m_ActiveSelf = value;
			EngineLoop.RefreshTree(this);
		}

		public bool CompareTag(string tag)
		{
			return m_Tag == tag;
		}

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
				{
					m_Transform.ReplaceWith((RectTransform)EngineLoop.Attach(this, typeof(RectTransform)));
				}
				return m_Transform;
			}
			if (componentType.IsAbstract || componentType.IsInterface || !typeof(Component).IsAssignableFrom(componentType))
			{
				Debug.LogError("AddComponent: can't add component of type " + componentType.Name);
				return null;
			}
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new Type[] { require.m_Type0, require.m_Type1, require.m_Type2 })
				{
					if (required != null && FindComponent(required) == null)
					{
						AddComponent(required);
					}
				}
			}
			Component component = EngineLoop.Attach(this, componentType);
			EngineLoop.RefreshComponent(component);
			return component;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		internal Component FindComponent(Type type)
		{
			foreach (Component component in m_Components)
			{
				if (!component.m_Destroyed && type.IsInstanceOfType(component))
				{
					return component;
				}
			}
			return null;
		}

		private Component FindOrMake(Type type)
		{
			Component found = FindComponent(type);
			Type kind = found == null && m_IsPlaceholder && typeof(Component).IsAssignableFrom(type) && type.Assembly != typeof(Object).Assembly
				? EngineLoop.KindOf(type, name) : type;
			if (found == null && m_IsPlaceholder && kind != null && EngineLoop.IsPlaceholderType(kind))
			{
				found = EngineLoop.AddPlaceholderComponent(this, kind);
			}
			return found;
		}

		public Component GetComponent(Type type)
		{
			return FindOrMake(type);
		}

		public T GetComponent<T>()
		{
			return (T)(object)FindOrMake(typeof(T));
		}

		public Component GetComponent(string type)
		{
			foreach (Component component in m_Components)
			{
				if (!component.m_Destroyed && component.GetType().Name == type)
				{
					return component;
				}
			}
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> result = new List<Component>();
			Collect(type, false, true, result);
			return result.ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			GetComponents(result);
			return result.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			List<Component> found = new List<Component>();
			Collect(typeof(T), false, true, found);
			foreach (Component component in found)
			{
				results.Add((T)(object)component);
			}
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			Collect(type, true, includeInactive, found);
			if (found.Count > 0)
			{
				return found[0];
			}
			// Unity returns null when neither this object nor its children have the type; a
			// placeholder here falls back to FindOrMake and may add the component to itself.
			return m_IsPlaceholder ? FindOrMake(type) : null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T), false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			Collect(type, true, includeInactive, found);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			GetComponentsInChildren(includeInactive, result);
			return result.ToArray();
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			GetComponentsInChildren(false, results);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			List<Component> found = new List<Component>();
			Collect(typeof(T), true, includeInactive, found);
			foreach (Component component in found)
			{
				results.Add((T)(object)component);
			}
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
			{
				if (t.m_GameObject.activeInHierarchy)
				{
					Component found = t.m_GameObject.FindComponent(type);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
			{
				if (includeInactive || t.m_GameObject.activeInHierarchy)
				{
					foreach (Component component in t.m_GameObject.m_Components)
					{
						if (!component.m_Destroyed && component is T)
						{
							result.Add((T)(object)component);
						}
					}
				}
			}
			return result.ToArray();
		}

		// Depth first from this object: its components of that type, then its children's (skipping inactive ones unless
		// asked).
		private void Collect(Type type, bool children, bool includeInactive, List<Component> result)
		{
			if (children && !includeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (Component component in m_Components)
			{
				if (!component.m_Destroyed && type.IsInstanceOfType(component))
				{
					result.Add(component);
				}
			}
			if (children)
			{
				foreach (Transform child in m_Transform.m_Children)
				{
					child.m_GameObject.Collect(type, true, includeInactive, result);
				}
			}
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Deliver(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		private bool Deliver(string methodName, object value)
		{
			bool received = false;
			foreach (Component component in m_Components.ToArray())
			{
				if (!component.m_Destroyed && component is MonoBehaviour)
				{
					received |= EngineLoop.CallMessage(component, methodName, value);
				}
			}
			return received;
		}

		public static GameObject Find(string name)
		{
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (go.name != first || !go.activeInHierarchy || (name.StartsWith("/") && (object)go.m_Transform.m_Parent != null))
				{
					continue;
				}
				if (slash < 0)
				{
					return go;
				}
				Transform found = go.m_Transform.Find(path.Substring(slash + 1));
				if (found != null && found.m_GameObject.activeInHierarchy)
				{
					return found.m_GameObject;
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] found = FindGameObjectsWithTag(tag);
			return found.Length > 0 ? found[0] : null;
		}

		/// <summary>
		/// An undefined tag matches nothing here and gives an empty array, unlike Unity, which
		/// throws for a tag that is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> result = new List<GameObject>();
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (go.m_Tag == tag && go.activeInHierarchy)
				{
					result.Add(go);
				}
			}
			return result.ToArray();
		}
	}
}
