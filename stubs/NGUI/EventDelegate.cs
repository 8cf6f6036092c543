// Stand-in for NGUI's EventDelegate (NGUI not available here): a callback given as a delegate or as a target and method name, kept in lists.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	private readonly Callback m_callback;
	private readonly MonoBehaviour m_target;
	private readonly string m_methodName;

	public MonoBehaviour target { get { return m_target; } }
	public string methodName { get { return m_methodName; } }

	public EventDelegate(Callback call)
	{
		m_callback = call;
	}

	/// <summary>
	/// Calls the parameterless method of that name on the target, public or not, as an event wired in a scene does.
	/// </summary>
	public EventDelegate(MonoBehaviour target, string methodName)
	{
		m_target = target;
		m_methodName = methodName;
	}

	public void Execute()
	{
		if (m_callback != null)
		{
			m_callback();
			return;
		}
		if (m_target == null || string.IsNullOrEmpty(m_methodName))
		{
			return;
		}
		MethodInfo method = null;
		for (System.Type type = m_target.GetType(); type != null && method == null; type = type.BaseType)
		{
			method = type.GetMethod(m_methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
		}
		if (method == null)
		{
			Debug.LogError("EventDelegate: " + m_target.GetType().Name + " has no method " + m_methodName + "()");
			return;
		}
		method.Invoke(m_target, null);
	}

	/// <summary>
	/// Runs each delegate of the list in order (over a copy, so callbacks may change the list).
	/// </summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		foreach (EventDelegate del in list.ToArray())
		{
			if (del != null)
			{
				del.Execute();
			}
		}
	}

	public static void Set(List<EventDelegate> list, Callback callback)
	{
		list.Clear();
		list.Add(new EventDelegate(callback));
	}

	/// <summary>
	/// Adds the callback unless the list already holds it.
	/// </summary>
	public static void Add(List<EventDelegate> list, Callback callback)
	{
		foreach (EventDelegate existing in list)
		{
			if (existing != null && existing.m_callback != null && existing.m_callback.Equals(callback))
			{
				return;
			}
		}
		list.Add(new EventDelegate(callback));
	}
}
