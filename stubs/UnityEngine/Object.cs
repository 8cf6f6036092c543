// Stand-in for UnityEngine.Object (engine not available here): names, fake-null after Destroy, Instantiate by cloning
// a GameObject tree with its components' serialized fields (references inside the tree remapped), Find by type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		/// <summary>
		/// Past this nesting depth the original's serializable class instance goes into the clone
		/// as it is, and a struct's inner references are left unmapped; Unity's serializer stops at
		/// a depth of 10 instead.
		/// </summary>
		private const int k_MaxCopyDepth = 8;
		private static int s_NextInstanceID;

		private int m_InstanceID;
		private string m_Name;
		internal bool m_Destroyed;

		public Object()
		{
			m_InstanceID = Interlocked.Increment(ref s_NextInstanceID);
		}

		public string name
		{
			get
			{
				Component component = this as Component;
				if (component != null && (object)component.m_GameObject != null)
				{
					return component.m_GameObject.name;
				}
				return m_Name ?? "";
			}
			set
			{
				Component component = this as Component;
				if (component != null && (object)component.m_GameObject != null)
				{
					component.m_GameObject.name = value;
					return;
				}
				m_Name = value;
			}
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_InstanceID;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return Compare(this, (Object)other);
		}

		public override int GetHashCode()
		{
			return m_InstanceID;
		}

		public static implicit operator bool(Object exists)
		{
			return !Compare(exists, null);
		}

		public static bool operator ==(Object x, Object y)
		{
			return Compare(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !Compare(x, y);
		}

		private static bool Compare(Object x, Object y)
		{
			bool xNull = (object)x == null || x.m_Destroyed;
			bool yNull = (object)y == null || y.m_Destroyed;
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static Object Instantiate(Object original)
		{
			return Clone(original, null, false, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, null, false, true, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Clone(original, parent, true, true, position, rotation);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Clone(original, parent, false, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Clone(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation, parent);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Instantiate((Object)original, parent, worldPositionStays);
		}

		public static void Destroy(Object obj)
		{
			EngineLoop.DestroyLater(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			EngineLoop.DestroyLater(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			EngineLoop.DestroyNow(obj);
		}

		/// <summary>
		/// allowDestroyingAssets is ignored here; Unity refuses to destroy an asset unless it is
		/// true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			EngineLoop.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component)
			{
				go = ((Component)target).m_GameObject;
			}
			if (go != null)
			{
				go.transform.root.gameObject.m_DontDestroyOnLoad = true;
			}
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> result = new List<Object>();
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					result.Add(go);
				}
				foreach (Component component in go.m_Components)
				{
					if (!component.m_Destroyed && type.IsInstanceOfType(component))
					{
						result.Add(component);
					}
				}
			}
			Array array = Array.CreateInstance(type, result.Count);
			for (int i = 0; i < result.Count; i++)
			{
				array.SetValue(result[i], i);
			}
			return array as Object[] ?? result.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}

		// --- cloning -------------------------------------------------------------------------------------------------

		private static Object Clone(Object original, Transform parent, bool worldSpace, bool placed, Vector3 position, Quaternion rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceRoot = original as GameObject;
			if ((object)sourceRoot == null && original is Component)
			{
				sourceRoot = ((Component)original).m_GameObject;
			}
			if ((object)sourceRoot == null)
			{
				// MemberwiseClone copies fields shallowly, so reference-typed fields such as a
				// Material's three dictionaries are shared with the original; Unity's Instantiate
				// gives the copy its own data.
				Object copy = (Object)original.MemberwiseClone();
				copy.m_InstanceID = Interlocked.Increment(ref s_NextInstanceID);
				copy.m_Name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject cloneRoot;
			EngineLoop.s_Suspend++;
			try
			{
				cloneRoot = CloneTree(sourceRoot, map);
				cloneRoot.m_ActiveSelf |= sourceRoot.m_IsPrefabAsset;
				foreach (KeyValuePair<Object, Object> pair in map)
				{
					if (pair.Key is Component)
					{
						CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
					}
				}
				cloneRoot.name = sourceRoot.name + "(Clone)";
				Transform t = cloneRoot.transform;
				if (parent != null)
				{
					t.SetParentRaw(parent);
					if (worldSpace && !placed)
					{
						t.position = sourceRoot.transform.position;
						t.rotation = sourceRoot.transform.rotation;
					}
				}
				else if (!placed)
				{
					t.localPosition = sourceRoot.transform.position;
					t.localRotation = sourceRoot.transform.rotation;
				}
				if (placed)
				{
					t.position = position;
					t.rotation = rotation;
				}
			}
			finally
			{
				EngineLoop.s_Suspend--;
			}
			EngineLoop.RefreshTree(cloneRoot);
			Object result;
			return map.TryGetValue(original, out result) ? result : cloneRoot;
		}

		private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject clone = new GameObject(source.name, source.transform.GetType());
			map[source] = clone;
			clone.m_ActiveSelf = source.m_ActiveSelf;
			clone.m_IsPlaceholder = source.m_IsPlaceholder;
			clone.layer = source.layer;
			clone.tag = source.tag;
			Transform from = source.transform;
			Transform to = clone.transform;
			map[from] = to;
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
			foreach (Component component in source.m_Components.ToArray())
			{
				if (component is Transform || component.m_Destroyed)
				{
					continue;
				}
				Component copy = EngineLoop.Attach(clone, component.GetType());
				map[component] = copy;
				Behaviour behaviour = component as Behaviour;
				if (behaviour != null)
				{
					((Behaviour)copy).m_EnabledSelf = behaviour.m_EnabledSelf;
				}
			}
			foreach (Transform child in from.m_Children.ToArray())
			{
				CloneTree(child.gameObject, map).transform.SetParentRaw(to);
			}
			return clone;
		}

		// Copies the fields Unity would serialize (public or [SerializeField]); the stand-ins' own types (this assembly,
		// which mark nothing) have all their fields copied.
		private static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) &&
				t != typeof(MonoBehaviour) && t != typeof(Transform) && t != typeof(object); t = t.BaseType)
			{
				bool all = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo field in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (!all && !(EngineLoop.IsSerialized(field) && IsSerializableType(field.FieldType)))
					{
						continue;
					}
					field.SetValue(target, CopyValue(field.GetValue(source), map, depth));
				}
			}
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			Type valueType = value == null ? null : value.GetType();
			if (valueType != null && valueType.IsValueType && valueType.IsSerializable && !valueType.IsPrimitive && !valueType.IsEnum &&
				valueType.Assembly != typeof(Object).Assembly && valueType.Assembly != typeof(object).Assembly && depth < k_MaxCopyDepth)
			{
				CopyFields(value, value, valueType, map, depth + 1);	// a [Serializable] struct of the game: its references too
				return value;
			}
			// A null stays null in the clone; Unity's serializer gives a null field of a
			// [Serializable] class a fresh instance.
			if (value == null || value is string || value.GetType().IsValueType || value is Delegate)
			{
				return value;
			}
			Object obj = value as Object;
			if ((object)obj != null)
			{
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			Type type = value.GetType();
			Array array = value as Array;
			if (array != null)
			{
				if (array.Rank != 1)
				{
					return array.Clone();
				}
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					list.Add(CopyValue(item, map, depth));
				}
				return list;
			}
			// The copy keeps the value's runtime type; Unity's serializer, without
			// [SerializeReference], rebuilds a subclass instance as the field's declared type.
			if (depth < k_MaxCopyDepth && IsSerializableClass(type))
			{
				object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
				CopyFields(value, copy, type, map, depth + 1);
				return copy;
			}
			return value;
		}

		internal static bool IsSerializableClass(Type type)
		{
			return type.IsClass && !type.IsAbstract && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) &&
				type.Assembly != typeof(object).Assembly && !(type.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
		}

		private static bool IsSerializableType(Type type)
		{
			// Any struct counts here, marked [Serializable] or not; Unity serializes a custom
			// struct only when it has that attribute, so such a field would keep its default value
			// in a Unity clone.
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			if (type.IsArray)
			{
				return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType());
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializableType(type.GetGenericArguments()[0]);
			}
			return IsSerializableClass(type);
		}
	}
}
