// Stand-in for UnityEngine.MonoBehaviour (engine not available here): script base with coroutines and Invoke, which
// EngineLoop runs each frame.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		/// <summary>
		/// Starts false here; in Unity it starts true.
		/// </summary>
		public bool useGUILayout { get; set; }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineLoop.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo method = EngineLoop.FindMethod(GetType(), methodName, value == null ? -1 : 1);
			if (method == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = method.GetParameters().Length == 0 ? null : new object[] { value };
			IEnumerator routine = method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null) as IEnumerator;
			return routine == null ? null : EngineLoop.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			EngineLoop.StopCoroutines(this, routine, null, null);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				EngineLoop.StopCoroutines(this, null, routine, null);
			}
		}

		public void StopCoroutine(string methodName)
		{
			EngineLoop.StopCoroutines(this, null, null, methodName);
		}

		public void StopAllCoroutines()
		{
			EngineLoop.StopCoroutines(this, null, null, null);
		}

		public void Invoke(string methodName, float time)
		{
			EngineLoop.AddInvoke(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			EngineLoop.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			EngineLoop.CancelInvokes(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			EngineLoop.CancelInvokes(this, methodName);
		}

		public bool IsInvoking()
		{
			return EngineLoop.IsInvoking(this, null);
		}

		public bool IsInvoking(string methodName)
		{
			return EngineLoop.IsInvoking(this, methodName);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
