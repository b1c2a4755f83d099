// Stand-in for NGUI's EventDelegate: a callback or a target's method called by name (private ones too),
// the element of the widgets' event lists (onClick, onChange, onSubmit, onFinished).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	/// <summary>Argument passed to a method that takes parameters.</summary>
	[Serializable]
	public class Parameter
	{
		public object value;

		public Parameter() { }
		public Parameter(object value) { this.value = value; }
	}

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[NonSerialized] Callback mCallback;

	public Parameter[] parameters;
	public bool oneShot = false;

	public EventDelegate() { }
	public EventDelegate(Callback call) { Set(call); }
	public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

	public MonoBehaviour target { get { return mTarget; } set { Set(value, mMethodName); } }
	public string methodName { get { return mMethodName; } set { Set(mTarget, value); } }

	public bool isValid
	{
		get { return mCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); }
	}

	public void Set(Callback call)
	{
		mCallback = call;
		mTarget = call == null ? null : call.Target as MonoBehaviour;
		mMethodName = call == null ? null : call.Method.Name;
	}

	public void Set(MonoBehaviour target, string methodName)
	{
		mCallback = null;
		mTarget = target;
		mMethodName = methodName;
	}

	/// <summary>Calls the callback or the target's method; false when there is nothing to call.</summary>
	public bool Execute()
	{
		// A destroyed target is not called any more.
		if ((object)mTarget != null && mTarget == null) return false;

		if (mCallback != null)
		{
			mCallback();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;

		int count = parameters == null ? 0 : parameters.Length;
		MethodInfo method = FindMethod(mTarget.GetType(), mMethodName, count);
		if (method == null)
		{
			Debug.LogError("EventDelegate: " + mTarget.GetType().Name + " has no method " + mMethodName);
			return false;
		}

		ParameterInfo[] infos = method.GetParameters();
		object[] args = new object[infos.Length];
		for (int i = 0; i < infos.Length; i++)
		{
			if (i < count) args[i] = parameters[i].value;
			else if (infos[i].HasDefaultValue) args[i] = infos[i].DefaultValue;
			else if (infos[i].ParameterType.IsValueType) args[i] = Activator.CreateInstance(infos[i].ParameterType);
		}
		method.Invoke(mTarget, args);
		return true;
	}

	static MethodInfo FindMethod(Type type, string name, int parameterCount)
	{
		MethodInfo found = null;
		for (Type t = type; t != null && found == null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != name) continue;
				if (m.GetParameters().Length == parameterCount) return m;
				if (found == null) found = m;
			}
		}
		return found;
	}

	bool Matches(Callback call)
	{
		if (mCallback != null) return mCallback == call;
		return call != null && (object)mTarget == call.Target && mMethodName == call.Method.Name;
	}

	public override string ToString()
	{
		return mTarget == null ? (mCallback == null ? "[empty]" : mCallback.Method.Name) : mTarget.GetType().Name + "." + mMethodName;
	}

	#region Lists

	/// <summary>Runs every delegate of the list; a failing one is logged and the rest still run.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				try
				{
					del.Execute();
				}
				catch (Exception ex)
				{
					Debug.LogException(ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex);
				}
				if (i >= list.Count) break;
				if (list[i] != del) continue;
				if (del.oneShot)
				{
					list.RemoveAt(i);
					continue;
				}
			}
			++i;
		}
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		if (list == null) return false;
		foreach (EventDelegate del in list)
		{
			if (del != null && del.isValid) return true;
		}
		return false;
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		list.Clear();
		return Add(list, callback);
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		list.Add(del);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		return Add(list, callback, false);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		foreach (EventDelegate del in list)
		{
			if (del != null && del.Matches(callback)) return del;
		}
		EventDelegate added = new EventDelegate(callback);
		added.oneShot = oneShot;
		list.Add(added);
		return added;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		Add(list, ev, ev != null && ev.oneShot);
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null) return;
		foreach (EventDelegate del in list)
		{
			if (del == ev || (del != null && del.mCallback == null && ev.mCallback == null
				&& (object)del.mTarget == ev.mTarget && del.mMethodName == ev.mMethodName)) return;
		}
		ev.oneShot = oneShot;
		list.Add(ev);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null && list[i].Matches(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public static bool Remove(List<EventDelegate> list, EventDelegate ev)
	{
		return list != null && list.Remove(ev);
	}

	#endregion
}
