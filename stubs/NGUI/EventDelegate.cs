// Stand-in for NGUI's EventDelegate: a callback or a target's method called by name (private ones too),
// the element of the widgets' onChange lists.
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
		/// <summary>
		/// A parameter here only holds a fixed value, unlike NGUI's, which can also read a field or
		/// property of a chosen object at the time of the call.
		/// </summary>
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

	#endregion
}
