// The engine stand-in's driver (not Unity API; the host and the tests use it): the scene table and scene builds with
// blank placeholders, the frame loop in Unity's order (messages found by name, coroutines, Invoke, deferred Destroy),
// and the main-thread queue that other threads post to.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		private sealed class InvokeEntry
		{
			public MonoBehaviour owner;
			public string methodName;
			public float time;
			public float repeatRate;
		}

		private sealed class SceneLoad
		{
			public string name;
			public LoadSceneMode mode;
			public AsyncOperation operation;
		}

		private const BindingFlags k_Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		private const int k_MaxFillDepth = 8;

		internal static int s_Suspend;
		internal static readonly List<Transform> s_Roots = new List<Transform>();
		private static readonly List<Component> s_Components = new List<Component>();
		private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		private static readonly List<Object> s_PendingDestroy = new List<Object>();
		private static readonly List<KeyValuePair<Object, float>> s_DelayedDestroy = new List<KeyValuePair<Object, float>>();
		private static readonly ConcurrentQueue<Action> s_MainThreadQueue = new ConcurrentQueue<Action>();
		private static readonly List<SceneLoad> s_SceneLoads = new List<SceneLoad>();
		private static readonly Dictionary<string, Type[]> s_Scenes = new Dictionary<string, Type[]>();
		private static readonly List<string> s_SceneOrder = new List<string>();
		private static readonly Dictionary<Type, Component> s_SceneMade = new Dictionary<Type, Component>();
		private static readonly Dictionary<string, Prefab> s_Prefabs = new Dictionary<string, Prefab>();
		private static readonly Dictionary<Type, Type> s_Kinds = new Dictionary<Type, Type>();
		private static readonly Dictionary<string, int> s_Reported = new Dictionary<string, int>();
		private static readonly Dictionary<(Type, string, int), MethodInfo> s_MethodCache = new Dictionary<(Type, string, int), MethodInfo>();

		public static string activeScene { get; private set; }

		// The last exception that a message, coroutine, Invoke or posted action threw (each is also logged).
		public static Exception lastException { get; set; }

		// A prefab's part that the code can't find in a blank placeholder: the field "Owner.field" of a GameObject (or a Transform) holds a
		// prefab carrying these components (found by a base class), an array field one component of each type, a component
		// field a part of its own (not shared with the other fields of its type), a field of settings (or a list of them)
		// naming a prefab in their field "prefab" these parts there, a list of other settings an entry a type given (its own
		// type); setup gives them the values the prefab would (keys,
		// kinds, hidden). A GameObject field named a prefab holds an asset: inactive, out of play, while its clones are active.
		// A type's name alone: each component field of that type is a part of its own with this setup (every message box).
		public static void RegisterPrefab(string field, Type[] componentTypes, Action<Component[]> setup = null)
		{
			s_Prefabs[field] = new Prefab { types = componentTypes, setup = setup };
		}

		private sealed class Prefab
		{
			public Type[] types;
			public Action<Component[]> setup;
		}

		public static void RegisterScene(string sceneName, params Type[] rootComponentTypes)
		{
			if (!s_Scenes.ContainsKey(sceneName))
			{
				s_SceneOrder.Add(sceneName);
			}
			s_Scenes[sceneName] = rootComponentTypes;
		}

		public static void Post(Action action)
		{
			s_MainThreadQueue.Enqueue(action);
		}

		public static void Run(float seconds, bool realTime = false, float dt = 1f / 60)
		{
			int frames = Math.Max(1, (int)Math.Ceiling(seconds / dt - 1e-4));
			DateTime start = DateTime.UtcNow;
			for (int i = 1; i <= frames && !Application.quitRequested; i++)	// the app has quit: no more frames
			{
				Step(dt);
				if (realTime)
				{
					TimeSpan wait = start.AddSeconds(i * dt) - DateTime.UtcNow;
					if (wait > TimeSpan.Zero)
					{
						Thread.Sleep(wait);
					}
				}
			}
		}

		// One frame in Unity's order.
		public static void Step(float dt = 1f / 60)
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = dt;
			Time.deltaTime = dt * Time.timeScale;
			Time.unscaledTime += dt;
			Time.time += Time.deltaTime;
			Input.BeginFrame();

			for (int n = s_MainThreadQueue.Count; n > 0; n--)
			{
				Action action;
				if (s_MainThreadQueue.TryDequeue(out action))
				{
					Guard(action);
				}
			}
			LoadPendingScenes();

			Component[] components = s_Components.ToArray();
			foreach (Component c in components)
			{
				if (c.m_EnableSent && !c.m_Started && !c.m_Destroyed)
				{
					c.m_Started = true;
					IEnumerator routine = CallLifecycle(c, "Start") as IEnumerator;
					if (routine != null && c is MonoBehaviour)
					{
						StartCoroutine((MonoBehaviour)c, routine, null);
					}
				}
			}
			RunMessage(components, "FixedUpdate");
			RunMessage(components, "Update");
			RunCoroutines(false);
			RunInvokes();
			RunMessage(components, "LateUpdate");
			RunCoroutines(true);

			for (int i = s_DelayedDestroy.Count - 1; i >= 0; i--)
			{
				if (Time.time >= s_DelayedDestroy[i].Value)
				{
					s_PendingDestroy.Add(s_DelayedDestroy[i].Key);
					s_DelayedDestroy.RemoveAt(i);
				}
			}
			while (s_PendingDestroy.Count > 0)
			{
				Object[] pending = s_PendingDestroy.ToArray();
				s_PendingDestroy.Clear();
				foreach (Object obj in pending)
				{
					DestroyNow(obj);
				}
			}
			s_Components.RemoveAll(c => c.m_Destroyed);
		}

		// Destroys every object (OnDisable/OnDestroy run) and clears the clock, queues and input; the scene table stays.
		// Raised when Reset begins (the stand-ins drop what an app's end drops: connections).
		public static event Action onReset;

		public static void Reset()
		{
			if (onReset != null)
			{
				onReset();
			}
			foreach (Transform root in s_Roots.ToArray())
			{
				DestroyNow(root.m_GameObject);
			}
			s_Roots.Clear();
			s_Components.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_PendingDestroy.Clear();
			s_DelayedDestroy.Clear();
			s_SceneLoads.Clear();
			s_SceneMade.Clear();
			s_Reported.Clear();
			Action ignored;
			while (s_MainThreadQueue.TryDequeue(out ignored))
			{
			}
			s_Suspend = 0;
			activeScene = null;
			lastException = null;
			Application.quitRequested = false;
			Time.frameCount = 0;
			Time.time = 0f;
			Time.unscaledTime = 0f;
			Time.deltaTime = 0f;
			Time.unscaledDeltaTime = 0f;
			Time.timeScale = 1f;
			Time.s_LevelLoadTime = 0f;
			Input.Clear();
		}

		public static void SendApplicationPause(bool paused)
		{
			Broadcast("OnApplicationPause", paused);
		}

		public static void SendApplicationQuit()
		{
			Broadcast("OnApplicationQuit", null);
		}

		private static void Broadcast(string message, object value)
		{
			foreach (Component c in s_Components.ToArray())
			{
				if (!c.m_Destroyed && c.m_Awoken && c.m_GameObject.activeInHierarchy)
				{
					CallMessage(c, message, value);
				}
			}
		}

		// --- objects -------------------------------------------------------------------------------------------------

		internal static IEnumerable<GameObject> AllGameObjects()
		{
			List<GameObject> result = new List<GameObject>();
			foreach (Transform root in s_Roots.ToArray())
			{
				AddTree(root, result);
			}
			return result;
		}

		private static void AddTree(Transform t, List<GameObject> result)
		{
			if (t.m_GameObject.m_Destroyed)
			{
				return;
			}
			result.Add(t.m_GameObject);
			foreach (Transform child in t.m_Children)
			{
				AddTree(child, result);
			}
		}

		// Makes a component on go without running any message.
		internal static Component Attach(GameObject go, Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			if (!(c is Transform))
			{
				s_Components.Add(c);
			}
			return c;
		}

		// Sends Awake, OnEnable and OnDisable as the component's activeInHierarchy and enabled now ask.
		internal static void RefreshComponent(Component c)
		{
			if (s_Suspend > 0 || c.m_Destroyed || (object)c.m_GameObject == null || c is Transform)
			{
				return;
			}
			bool active = c.m_GameObject.activeInHierarchy;
			if (active && !c.m_Awoken)
			{
				c.m_Awoken = true;
				CallLifecycle(c, "Awake");
				if (c.m_Destroyed)
				{
					return;
				}
				active = c.m_GameObject.activeInHierarchy;
			}
			Behaviour b = c as Behaviour;
			bool want = active && (b == null || b.m_EnabledSelf);
			if (want && !c.m_EnableSent)
			{
				c.m_EnableSent = true;
				CallLifecycle(c, "OnEnable");
			}
			else if (!want && c.m_EnableSent)
			{
				c.m_EnableSent = false;
				if (!active && c is MonoBehaviour)
				{
					StopCoroutines((MonoBehaviour)c, null, null, null);
				}
				CallLifecycle(c, "OnDisable");
			}
		}

		// List lookups by reference: Object.Equals treats all destroyed objects as equal, as Unity's does.
		internal static int IndexOfRef<T>(List<T> list, T item) where T : class
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (ReferenceEquals(list[i], item))
				{
					return i;
				}
			}
			return -1;
		}

		internal static void RemoveRef<T>(List<T> list, T item) where T : class
		{
			int i = IndexOfRef(list, item);
			if (i >= 0)
			{
				list.RemoveAt(i);
			}
		}

		internal static void RefreshTree(GameObject go)
		{
			if (s_Suspend > 0 || go.m_Destroyed)
			{
				return;
			}
			go.m_WasActive |= go.activeInHierarchy;
			foreach (Component c in go.m_Components.ToArray())
			{
				RefreshComponent(c);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				RefreshTree(child.m_GameObject);
			}
		}

		internal static void DestroyLater(Object obj, float delay)
		{
			if (obj == null)
			{
				return;
			}
			if (delay > 0f)
			{
				s_DelayedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
			}
			else
			{
				s_PendingDestroy.Add(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if ((object)go != null)
			{
				List<GameObject> tree = new List<GameObject>();
				AddTree(go.m_Transform, tree);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.m_Components.ToArray())
					{
						Disable(c);
					}
				}
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.m_Components.ToArray())
					{
						Finish(c);
					}
					g.m_Destroyed = true;
				}
				go.m_Transform.SetParentRaw(null);
				RemoveRef(s_Roots, go.m_Transform);
			}
			else if ((object)component != null)
			{
				if (component is Transform)
				{
					Debug.LogError("Destroying the transform component is not allowed.");
					return;
				}
				Disable(component);
				Finish(component);
				RemoveRef(component.m_GameObject.m_Components, component);
			}
			else
			{
				obj.m_Destroyed = true;
			}
		}

		private static void Disable(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null)
			{
				StopCoroutines(mb, null, null, null);
				CancelInvokes(mb, null);
			}
			if (c.m_EnableSent)
			{
				c.m_EnableSent = false;
				CallLifecycle(c, "OnDisable");
			}
		}

		private static void Finish(Component c)
		{
			if (c.m_Destroyed)
			{
				return;
			}
			if (c.m_Awoken)
			{
				CallLifecycle(c, "OnDestroy");
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null)
			{
				StopCoroutines(mb, null, null, null);
				CancelInvokes(mb, null);
			}
			c.m_Destroyed = true;
		}

		// --- messages ------------------------------------------------------------------------------------------------

		// The method of that name on the type or its bases (the most derived wins), any access; argCount -1: any.
		internal static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			(Type, string, int) key = (type, name, argCount);
			MethodInfo found;
			lock (s_MethodCache)
			{
				if (s_MethodCache.TryGetValue(key, out found))
				{
					return found;
				}
			}
			for (Type t = type; found == null && t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(k_Declared))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
					{
						continue;
					}
					int count = m.GetParameters().Length;
					if (argCount == count || (argCount < 0 && count <= 1))
					{
						if (found == null || count == 0)
						{
							found = m;
						}
					}
				}
			}
			lock (s_MethodCache)
			{
				s_MethodCache[key] = found;
			}
			return found;
		}

		private static object CallLifecycle(Component c, string name)
		{
			MethodInfo m = FindMethod(c.GetType(), name, 0);
			return m == null ? null : Call(c, m, null);
		}

		// SendMessage's delivery: true when c has a method of that name.
		internal static bool CallMessage(Component c, string name, object value)
		{
			MethodInfo m = FindMethod(c.GetType(), name, value == null ? -1 : 1);
			if (m == null && value != null)
			{
				m = FindMethod(c.GetType(), name, 0);
			}
			if (m == null)
			{
				return false;
			}
			ParameterInfo[] parameters = m.GetParameters();
			object[] args = null;
			if (parameters.Length == 1)
			{
				Type p = parameters[0].ParameterType;
				args = new object[] { value == null && p.IsValueType ? Activator.CreateInstance(p) : value };
			}
			Call(c, m, args);
			return true;
		}

		private static object Call(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Report(e);
				return null;
			}
		}

		private static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Report(e);
			}
		}

		// Logs an exception the first time it comes from a place (a broken Update would repeat it each frame).
		private static void Report(Exception e)
		{
			lastException = e;
			string trace = e.StackTrace ?? "";
			int line = trace.IndexOf('\n');
			string key = e.GetType().FullName + ": " + e.Message + (line < 0 ? trace : trace.Substring(0, line));
			int count;
			s_Reported.TryGetValue(key, out count);
			s_Reported[key] = count + 1;
			if (count == 0)
			{
				Debug.LogException(e);
			}
			else if (count == 1)
			{
				Debug.LogWarning("(that exception repeats; the repeats are not shown)");
			}
		}

		private static void RunMessage(Component[] components, string name)
		{
			foreach (Component c in components)
			{
				if (c.m_EnableSent && c.m_Started && !c.m_Destroyed)
				{
					CallLifecycle(c, name);
				}
			}
		}

		// --- coroutines ----------------------------------------------------------------------------------------------

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				return null;
			}
			if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Routine = routine;
			co.m_MethodName = methodName;
			s_Coroutines.Add(co);
			Advance(co);
			return co;
		}

		private static void Advance(Coroutine co)
		{
			co.m_Frame = Time.frameCount;
			bool more;
			try
			{
				more = co.m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				Report(e);
				more = false;
			}
			if (co.m_Done)
			{
				return;
			}
			if (!more)
			{
				// Whoever waits on this coroutine goes on at once, as in Unity.
				co.m_Done = true;
				foreach (Coroutine waiter in s_Coroutines.ToArray())
				{
					if (waiter.m_Wait == co && !waiter.m_Done && !waiter.m_Owner.m_Destroyed && waiter.m_Owner.m_GameObject.activeInHierarchy)
					{
						Advance(waiter);
					}
				}
				return;
			}
			object wait = co.m_Routine.Current;
			co.m_Wait = wait;
			WaitForSeconds seconds = wait as WaitForSeconds;
			if (seconds != null)
			{
				co.m_WaitUntil = Time.time + seconds.m_Seconds;
			}
			IEnumerator nested = wait as IEnumerator;
			if (nested != null)
			{
				Coroutine child = StartCoroutine(co.m_Owner, nested, null);
				if (child != null)
				{
					child.m_Parent = co;
				}
				co.m_Wait = child;
			}
		}

		private static bool IsReady(Coroutine co, bool endOfFrame)
		{
			object wait = co.m_Wait;
			if (wait is WaitForEndOfFrame)
			{
				return endOfFrame;
			}
			if (endOfFrame)
			{
				return false;
			}
			if (wait is WaitForSeconds)
			{
				return Time.time >= co.m_WaitUntil;
			}
			if (wait is Coroutine)
			{
				return ((Coroutine)wait).m_Done;
			}
			if (wait is AsyncOperation)
			{
				return ((AsyncOperation)wait).isDone;
			}
			return Time.frameCount > co.m_Frame;
		}

		private static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done)
				{
					continue;
				}
				if (co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.activeInHierarchy)
				{
					Stop(co);
					continue;
				}
				if (IsReady(co, endOfFrame))
				{
					Advance(co);
				}
			}
			s_Coroutines.RemoveAll(co => co.m_Done);
		}

		private static void Stop(Coroutine co)
		{
			co.m_Done = true;
			foreach (Coroutine child in s_Coroutines)
			{
				if (child.m_Parent == co && !child.m_Done)
				{
					Stop(child);
				}
			}
		}

		// Stops owner's coroutines: the one running routine, or that Coroutine, or those started by that method name,
		// or all of them when none is given.
		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, Coroutine coroutine, string methodName)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (!ReferenceEquals(co.m_Owner, owner) || co.m_Done)
				{
					continue;
				}
				if ((routine == null && coroutine == null && methodName == null) || co.m_Routine == routine || co == coroutine ||
					(methodName != null && co.m_MethodName == methodName))
				{
					Stop(co);
				}
			}
		}

		// --- Invoke --------------------------------------------------------------------------------------------------

		internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
		{
			InvokeEntry entry = new InvokeEntry();
			entry.owner = owner;
			entry.methodName = methodName;
			entry.time = Time.time + time;
			entry.repeatRate = repeatRate;
			s_Invokes.Add(entry);
		}

		internal static void CancelInvokes(MonoBehaviour owner, string methodName)
		{
			s_Invokes.RemoveAll(e => ReferenceEquals(e.owner, owner) && (methodName == null || e.methodName == methodName));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string methodName)
		{
			return s_Invokes.Exists(e => ReferenceEquals(e.owner, owner) && (methodName == null || e.methodName == methodName));
		}

		private static void RunInvokes()
		{
			foreach (InvokeEntry entry in s_Invokes.ToArray())
			{
				if (!s_Invokes.Contains(entry) || Time.time < entry.time)
				{
					continue;
				}
				if (entry.repeatRate > 0f)
				{
					entry.time += entry.repeatRate;
				}
				else
				{
					s_Invokes.Remove(entry);
				}
				if (entry.owner.m_Destroyed)
				{
					s_Invokes.Remove(entry);
					continue;
				}
				MethodInfo m = FindMethod(entry.owner.GetType(), entry.methodName, 0);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + entry.owner.GetType().Name + "." + entry.methodName + " couldn't be called.");
					continue;
				}
				Call(entry.owner, m, null);
			}
		}

		// --- scenes --------------------------------------------------------------------------------------------------

		internal static int SceneIndex(string sceneName)
		{
			return s_SceneOrder.IndexOf(sceneName);
		}

		internal static string SceneName(int index)
		{
			return index >= 0 && index < s_SceneOrder.Count ? s_SceneOrder[index] : null;
		}

		internal static AsyncOperation QueueSceneLoad(string sceneName, LoadSceneMode mode)
		{
			SceneLoad load = new SceneLoad();
			load.name = sceneName;
			load.mode = mode;
			load.operation = new AsyncOperation();
			s_SceneLoads.Add(load);
			return load.operation;
		}

		private static void LoadPendingScenes()
		{
			while (s_SceneLoads.Count > 0)
			{
				SceneLoad load = s_SceneLoads[0];
				if (!load.operation.allowSceneActivation)
				{
					load.operation.m_Progress = 0.9f;
					return;
				}
				s_SceneLoads.RemoveAt(0);
				BuildScene(load.name, load.mode);
				load.operation.Complete();
			}
		}

		private static void BuildScene(string sceneName, LoadSceneMode mode)
		{
			Type[] types;
			if (sceneName == null || !s_Scenes.TryGetValue(sceneName, out types))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
				return;
			}
			if (mode == LoadSceneMode.Single)
			{
				foreach (Transform root in s_Roots.ToArray())
				{
					if (!root.m_GameObject.m_DontDestroyOnLoad)
					{
						DestroyNow(root.m_GameObject);
					}
				}
				activeScene = sceneName;
				Time.s_LevelLoadTime = Time.time;
			}
			s_SceneMade.Clear();
			List<GameObject> built = new List<GameObject>();
			s_Suspend++;
			try
			{
				foreach (Type type in types)
				{
					GameObject go = new GameObject(type.Name);
					go.m_IsPlaceholder = true;
					built.Add(go);
					s_SceneMade[type] = go.AddComponent(type);
				}
				foreach (GameObject go in built)
				{
					foreach (Component c in go.m_Components.ToArray())
					{
						FillFields(c, c.GetType(), c, 0);
					}
				}
			}
			finally
			{
				s_Suspend--;
			}
			foreach (GameObject go in built)
			{
				RefreshTree(go);
			}
		}

		// --- blank placeholders --------------------------------------------------------------------------------------

		// Public or [SerializeField], not static, readonly or [NonSerialized].
		internal static bool IsSerialized(FieldInfo field)
		{
			return !field.IsStatic && !field.IsInitOnly && !field.IsLiteral && !field.IsNotSerialized &&
				(field.IsPublic || field.IsDefined(typeof(SerializeField), false));
		}

		// A concrete component type that a blank placeholder makes on demand.
		internal static bool IsPlaceholderType(Type type)
		{
			return typeof(Component).IsAssignableFrom(type) && !typeof(Transform).IsAssignableFrom(type) && !type.IsAbstract &&
				!type.ContainsGenericParameters && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour);
		}

		internal static Component AddPlaceholderComponent(GameObject go, Type type)
		{
			Component c;
			s_Suspend++;
			try
			{
				c = go.AddComponent(type);
				if (c != null)
				{
					if (type.Assembly != typeof(Object).Assembly)
					{
						s_SceneMade[type] = c;	// the prefab's own parts refer back to it
					}
					FillFields(c, c.GetType(), c, 0);
					BlankSprite(c);
				}
			}
			finally
			{
				s_Suspend--;
			}
			RefreshTree(go);
			// made now, it stands for one there from the start: an object once shown has had its Awake
			if (c != null && !c.m_Awoken && go.m_WasActive && !go.m_Destroyed)
			{
				c.m_Awoken = true;
				CallLifecycle(c, "Awake");
			}
			return c;
		}

		// Fills the empty serialized fields that the game's own types declare (the stand-ins' types are left as made):
		// components get a placeholder child (one per game type per scene root), GameObject and Transform fields a blank
		// child (a GameObject field named after a scene root's type is that root; an abstract game type: one of its concrete kinds),
		// arrays and lists are empty (but for engine parts, settings and colours, see below; the empty slots of an array of
		// parts that the code sized get a part each), strings "", [Serializable] classes a new filled instance, [Serializable] structs filled.
		private static void FillFields(object target, Type type, Component owner, int depth)
		{
			for (Type t = type; t != null && (t.Assembly != typeof(Object).Assembly || (t.Namespace == null && depth < 2)); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(k_Declared))
				{
					if (!IsSerialized(field))
					{
						continue;
					}
					object value = field.GetValue(target);
					Type ft = field.FieldType;
					if (ft.IsValueType && ft.IsSerializable && !ft.IsPrimitive && !ft.IsEnum && depth < k_MaxFillDepth &&
						ft.Assembly != typeof(Object).Assembly && ft.Assembly != typeof(object).Assembly)
					{
						FillFields(value, ft, owner, depth + 1);	// a [Serializable] struct: Unity fills it as a class
						field.SetValue(target, value);
						continue;
					}
					if (value is Array slots && IsPlaceholderType(ft.GetElementType()))
					{
						for (int i = 0; i < slots.Length; i++)	// an array of parts the code sized: the prefab filled each slot
						{
							if (slots.GetValue(i) as Object == null)
							{
								Component part = NewChild(owner, field.Name + i).AddComponent(ft.GetElementType());
								FillFields(part, part.GetType(), part, depth + 1);
								slots.SetValue(part, i);
							}
						}
						continue;
					}
					Array array = value as Array;
					if (array != null && array.Rank == 1 && Object.IsSerializableClass(ft.GetElementType()) && !typeof(Object).IsAssignableFrom(ft.GetElementType()))
					{
						for (int i = 0; i < array.Length; i++)	// Unity leaves no element of a [Serializable] class null
						{
							if (array.GetValue(i) == null)
							{
								array.SetValue(MakeFieldValue(ft.GetElementType(), field.Name, owner, depth), i);
							}
						}
						continue;
					}
					if (value != null && !(value is Object && (Object)value == null))
					{
						FillEmptySlots(value as Array, field.Name, owner, depth);
						continue;
					}
					Prefab named;
					Type entryType = ft.IsArray ? ft.GetElementType() : ft;
					if (Object.IsSerializableClass(entryType) && !typeof(Object).IsAssignableFrom(entryType) && s_Prefabs.TryGetValue(owner.GetType().Name + "." + field.Name, out named))
					{
						// settings that name a prefab in their field "prefab" (a list of them: one entry a part), set up once in place;
						// a list of other settings: one entry a type given (its own type), each with parts of its own
						Array entries = Array.CreateInstance(entryType, ft.IsArray ? named.types.Length : 1);
						List<Component> parts = new List<Component>();
						FieldInfo prefabField = entryType.GetField("prefab");
						for (int i = 0; i < entries.Length; i++)
						{
							entries.SetValue(MakeFieldValue(entryType, field.Name, owner, depth), i);
							if (prefabField == null)
							{
								continue;
							}
							GameObject go = (GameObject)prefabField.GetValue(entries.GetValue(i));
							parts.AddRange((ft.IsArray ? new[] { named.types[i] } : named.types).Select(t => AddPrefabPart(go, t)));
						}
						field.SetValue(target, ft.IsArray ? entries : entries.GetValue(0));
						named.setup?.Invoke(parts.ToArray());
						continue;
					}
					// a field of settings, or one of several fields of its type, is a part of its own (a screen's numbers, its boxes)
					bool apart = !(target is Component) || t.GetFields(k_Declared).Count(f => f.FieldType == ft && IsSerialized(f)) > 1;
					object made = MakeFieldValue(field.FieldType, field.Name, owner, depth, apart);
					if (made != null)
					{
						field.SetValue(target, made);
					}
				}
			}
		}

		private static object MakeFieldValue(Type type, string fieldName, Component owner, int depth, bool apart = false)
		{
			if (type == typeof(GameObject))
			{
				// the scene's root named after the field ("mainMode": UIMainMode) is the object the scene wires there
				foreach (Component c in s_SceneMade.Values)
				{
					if (c.m_GameObject.m_Transform.parent == null && string.Equals(c.GetType().Name, "UI" + fieldName, StringComparison.OrdinalIgnoreCase))
					{
						return c.m_GameObject;
					}
				}
				GameObject go = NewChild(owner, fieldName);
				Prefab prefab;
				if (s_Prefabs.TryGetValue(owner.GetType().Name + "." + fieldName, out prefab))
				{
					go.m_IsPrefabAsset = fieldName.EndsWith("prefab", StringComparison.OrdinalIgnoreCase);	// else a part of the scene
					go.m_ActiveSelf = !go.m_IsPrefabAsset;
					Component[] parts = prefab.types.Select(t => AddPrefabPart(go, t)).ToArray();
					prefab.setup?.Invoke(parts);
				}
				return go;
			}
			if (type == typeof(Transform))
			{
				if (s_Prefabs.ContainsKey(owner.GetType().Name + "." + fieldName))
				{
					return ((GameObject)MakeFieldValue(typeof(GameObject), fieldName, owner, depth)).m_Transform;	// a prefab named by its transform
				}
				return NewChild(owner, fieldName).m_Transform;
			}
			if (type.IsAbstract && typeof(Component).IsAssignableFrom(type))
			{
				// an abstract part (a tween, a sprite) is one of its kinds in the prefab: the first by name
				Type kind;
				if (!s_Kinds.TryGetValue(type, out kind))
				{
					Type abstractType = type;
					s_Kinds[type] = kind = type.Assembly.GetTypes().Where(t => abstractType.IsAssignableFrom(t) && IsPlaceholderType(t)).OrderBy(t => t.Name).FirstOrDefault();
				}
				type = kind ?? type;
			}
			if (IsPlaceholderType(type))
			{
				bool ownType = type.Assembly != typeof(Object).Assembly;
				Prefab registered;	// a registered "Owner.field" of a component, or its type: a part of its own (several boxes of a screen)
				if (!s_Prefabs.TryGetValue(owner.GetType().Name + "." + fieldName, out registered)) s_Prefabs.TryGetValue(type.Name, out registered);
				apart |= registered != null;
				Component made;
				// one of the scene's roots is the one the scene wires in another root's field (the tool option's track)
				if (ownType && !apart && s_SceneMade.TryGetValue(type, out made) && !made.m_Destroyed && (SameRoot(made, owner) || made.m_GameObject.m_Transform.parent == null))
				{
					return made;
				}
				if (ownType && !apart)
				{
					foreach (Component c in s_SceneMade.Values)
					{
						if (type.IsInstanceOfType(c) && !c.m_Destroyed && SameRoot(c, owner))
						{
							return c;
						}
					}
				}
				GameObject child = NewChild(owner, fieldName);
				made = child.AddComponent(type);
				if (ownType)
				{
					if (!apart)
					{
						s_SceneMade[type] = made;
					}
					FillFields(made, type, made, 0);
				}
				else
				{
					FillFields(made, type, made, depth + 1);	// NGUI widgets' own parts (scroll bars, labels)
					BlankSprite(made);
				}
				registered?.setup?.Invoke(new[] { made });
				return made;
			}
			if (type == typeof(string))
			{
				return "";
			}
			if (type == typeof(AnimationCurve))
			{
				return new AnimationCurve();
			}
			if (type == typeof(Sprite))
			{
				return Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));	// missing art: blank
			}
			if (type == typeof(AudioClip))
			{
				return new AudioClip { name = fieldName };	// a silent clip of no length
			}
			if (type == typeof(Color[]))
			{
				return new[] { Color.white, Color.white };	// a blank palette: a first and a next colour
			}
			Prefab list;
			if (type.IsArray && typeof(Component).IsAssignableFrom(type.GetElementType()) && s_Prefabs.TryGetValue(owner.GetType().Name + "." + fieldName, out list))
			{
				Array array = Array.CreateInstance(type.GetElementType(), list.types.Length);
				for (int i = 0; i < array.Length; i++)
				{
					array.SetValue(AddPrefabPart(NewChild(owner, fieldName + i), list.types[i]), i);
				}
				list.setup?.Invoke((Component[])array);
				return array;
			}
			if (type.IsArray && type.GetArrayRank() == 1)
			{
				// a blank prefab's list of engine parts (renderers, effects, colliders: one a key) holds eight blank
				// entries (so does a list of settings that hold a transform and its renderer: a number's digits), a list
				// of other settings one
				Type element = type.GetElementType();
				bool part = IsPlaceholderType(element) && element.Assembly == typeof(Object).Assembly ||
					!element.IsValueType && element.GetFields(k_Declared).Where(IsSerialized).Select(f => f.FieldType).DefaultIfEmpty(typeof(string))
						.All(f => f == typeof(Transform) || typeof(Renderer).IsAssignableFrom(f));
				bool setting = !typeof(Object).IsAssignableFrom(element) && !element.IsValueType && element != typeof(string);
				object entry = part || setting ? MakeFieldValue(element, fieldName, owner, depth + 1) : null;
				Array array = Array.CreateInstance(element, entry == null ? 0 : part ? 8 : 1);
				for (int i = 0; i < array.Length; i++)
				{
					array.SetValue(i == 0 ? entry : MakeFieldValue(element, fieldName, owner, depth + 1), i);
				}
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Activator.CreateInstance(type);
			}
			if (depth < k_MaxFillDepth && Object.IsSerializableClass(type) && !typeof(Object).IsAssignableFrom(type) &&
				type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object instance = Activator.CreateInstance(type, true);
				FillFields(instance, type, owner, depth + 1);
				return instance;
			}
			return null;
		}

		// An array that the code sized (new UILabel[7]) stands for the prefab's list: its empty slots get placeholders.
		private static void FillEmptySlots(Array array, string fieldName, Component owner, int depth)
		{
			if (array == null || array.Rank != 1 || !IsPlaceholderType(array.GetType().GetElementType()))
			{
				return;
			}
			for (int i = 0; i < array.Length; i++)
			{
				if (array.GetValue(i) == null || (Object)array.GetValue(i) == null)
				{
					array.SetValue(MakeFieldValue(array.GetType().GetElementType(), fieldName, owner, depth), i);
				}
			}
		}

		// A registered prefab part; its own parts' references to its type are to it (a note's press effect to its note).
		private static Component AddPrefabPart(GameObject go, Type type)
		{
			Component c;
			s_Suspend++;
			try
			{
				c = go.AddComponent(type);
				if (!s_SceneMade.ContainsKey(type))
				{
					s_SceneMade[type] = c;
				}
				FillFields(c, type, c, 0);
			}
			finally
			{
				s_Suspend--;
			}
			RefreshTree(go);
			return c;
		}

		// A blank prefab's sprite renderer shows a blank sprite.
		private static void BlankSprite(Component c)
		{
			SpriteRenderer renderer = c as SpriteRenderer;
			if (renderer != null && renderer.sprite == null)
			{
				renderer.sprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
			}
		}

		internal static Type KindOf(Type type, string name)
		{
			string stem = name.Replace("(Clone)", "").Replace("Prefab", "").Replace("prefab", "");
			Type found = null;
			foreach (Type t in stem.Length < 3 ? Type.EmptyTypes : type.Assembly.GetTypes())
			{
				if (t != type && type.IsAssignableFrom(t) && IsPlaceholderType(t) && t.Name.IndexOf(stem, StringComparison.OrdinalIgnoreCase) >= 0 &&
					(found == null || string.CompareOrdinal(t.FullName, found.FullName) < 0))
				{
					found = t;
				}
			}
			return found ?? (type.IsAbstract ? ConcreteType(type) : type);
		}

		internal static Type ConcreteType(Type type)
		{
			Type found = null;
			foreach (Type t in type.Assembly.GetTypes())
			{
				if (type.IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters &&
					(found == null || string.CompareOrdinal(t.FullName, found.FullName) < 0))
				{
					found = t;
				}
			}
			return found;
		}

		// A scene root's parts are its own: another root (a screen of its own) gets parts of its own.
		private static bool SameRoot(Component a, Component b)
		{
			return Root(a) == Root(b);
		}

		// The scene root above it, or the registered prefab that holds it (a prefab's parts are its own).
		private static Transform Root(Component c)
		{
			Transform t = c.m_GameObject.m_Transform;
			while (t.parent != null && !t.m_GameObject.m_IsPrefabAsset)
			{
				t = t.parent;
			}
			return t;
		}

		private static GameObject NewChild(Component owner, string name)
		{
			GameObject child = new GameObject(name);
			child.m_IsPlaceholder = true;
			child.m_Transform.SetParentRaw(owner.m_GameObject.m_Transform);
			return child;
		}
	}
}
