// Stand-in for UnityEngine.Input (engine not available here): touches, keys and the mouse that the host or a test
// injects (Finger, LiftFinger, PressKey, SetMouse); each injection is seen during the next frame that EngineLoop runs.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly object s_Lock = new object();
		private static Touch[] s_Touches = new Touch[0];
		private static readonly SortedDictionary<int, HeldFinger> s_Fingers = new SortedDictionary<int, HeldFinger>();
		private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		private static readonly List<KeyCode> s_NextPresses = new List<KeyCode>();
		private static bool[] s_Mouse = new bool[3];
		private static bool[] s_MouseNext = new bool[3];
		private static bool[] s_MouseDown = new bool[3];
		private static bool[] s_MouseUp = new bool[3];
		private static Vector3 s_MousePosition;

		public static bool multiTouchEnabled { get; set; } = true;

		public static int touchCount
		{
			get { return s_Touches.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])s_Touches.Clone(); }
		}

		public static Vector3 mousePosition
		{
			get { return s_MousePosition; }
		}

		public static Touch GetTouch(int index)
		{
			return s_Touches[index];
		}

		public static bool GetKey(KeyCode key)
		{
			return s_Held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_Down.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return s_Up.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return s_Mouse[button];
		}

		public static bool GetMouseButtonDown(int button)
		{
			return s_MouseDown[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return s_MouseUp[button];
		}

		private sealed class HeldFinger
		{
			public Vector2 position, seen;
			public bool began = true, lifted;
		}

		// Stand-in injection: a finger put on the screen at that point, or moved there while it is held; it is a touch of
		// every frame until lifted: Began, then Moved (when it moved since the last frame) or Stationary.
		public static void Finger(int fingerId, Vector2 position)
		{
			lock (s_Lock)
			{
				HeldFinger finger;
				if (!s_Fingers.TryGetValue(fingerId, out finger) || finger.lifted)
				{
					s_Fingers[fingerId] = finger = new HeldFinger { seen = position };
				}
				finger.position = position;
			}
		}

		// Stand-in injection: the finger lifted, a touch Ended in the next frame and gone after it.
		public static void LiftFinger(int fingerId)
		{
			lock (s_Lock)
			{
				HeldFinger finger;
				if (s_Fingers.TryGetValue(fingerId, out finger))
				{
					finger.lifted = true;
				}
			}
		}

		// Stand-in injection: the key is down (GetKeyDown, GetKey) during the next frame and up (GetKeyUp) the frame after.
		public static void PressKey(KeyCode key)
		{
			lock (s_Lock)
			{
				s_NextPresses.Add(key);
			}
		}

		// Stand-in injection: the mouse position, and whether a button is held from the next frame on.
		public static void SetMouse(Vector3 position, int button, bool held)
		{
			lock (s_Lock)
			{
				s_MousePosition = position;
				s_MouseNext[button] = held;
			}
		}

		internal static void BeginFrame()
		{
			lock (s_Lock)
			{
				List<Touch> touches = new List<Touch>();
				foreach (KeyValuePair<int, HeldFinger> f in new List<KeyValuePair<int, HeldFinger>>(s_Fingers))
				{
					HeldFinger finger = f.Value;
					TouchPhase phase = finger.began ? TouchPhase.Began : finger.lifted ? TouchPhase.Ended :
						finger.position != finger.seen ? TouchPhase.Moved : TouchPhase.Stationary;
					touches.Add(new Touch(f.Key, finger.position, phase) { deltaPosition = finger.position - finger.seen });
					(finger.began, finger.seen) = (false, finger.position);
					if (phase == TouchPhase.Ended)
					{
						s_Fingers.Remove(f.Key);
					}
				}
				s_Touches = touches.ToArray();
				s_Up.Clear();
				s_Up.UnionWith(s_Held);
				s_Held.Clear();
				s_Down.Clear();
				foreach (KeyCode key in s_NextPresses)
				{
					s_Down.Add(key);
					s_Held.Add(key);
					s_Up.Remove(key);
				}
				s_NextPresses.Clear();
				for (int i = 0; i < s_Mouse.Length; i++)
				{
					s_MouseDown[i] = s_MouseNext[i] && !s_Mouse[i];
					s_MouseUp[i] = !s_MouseNext[i] && s_Mouse[i];
					s_Mouse[i] = s_MouseNext[i];
				}
			}
		}

		internal static void Clear()
		{
			lock (s_Lock)
			{
				s_Touches = new Touch[0];
				s_Fingers.Clear();
				s_Held.Clear();
				s_Down.Clear();
				s_Up.Clear();
				s_NextPresses.Clear();
				s_Mouse = new bool[3];
				s_MouseNext = new bool[3];
				s_MouseDown = new bool[3];
				s_MouseUp = new bool[3];
				s_MousePosition = Vector3.zero;
			}
		}
	}
}
