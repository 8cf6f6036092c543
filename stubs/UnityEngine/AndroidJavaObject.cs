// Stand-in for UnityEngine.AndroidJavaObject (engine not available here): no Java here; every call answers default(T).
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		/// <summary>
		/// Unity creates the Java object here; this stub keeps neither the class name nor the
		/// arguments.
		/// </summary>
		public AndroidJavaObject(string className, params object[] args)
		{
		}

		public void Call(string methodName, params object[] args)
		{
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return default(T);
		}

		public void CallStatic(string methodName, params object[] args)
		{
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return default(T);
		}

		public T Get<T>(string fieldName)
		{
			return default(T);
		}

		public void Set<T>(string fieldName, T val)
		{
		}

		public T GetStatic<T>(string fieldName)
		{
			return default(T);
		}

		public void SetStatic<T>(string fieldName, T val)
		{
		}

		public void Dispose()
		{
		}
	}
}
