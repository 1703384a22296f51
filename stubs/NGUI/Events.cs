// Stand-in for NGUI: events (UICamera, EventDelegate, UIEventListener, UIEventTrigger, UIButtonMessage).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public LayerMask eventReceiverMask = new LayerMask { value = -1 };

	// Sends an event ("OnClick" with null, "OnPress" with true/false ...) to the components of an active object.
	// The stand-in's own use: there is no touch input here, so a test or host raises the UI's events through
	// this, e.g. UICamera.Notify(button, "OnClick", null).
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy)
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}
}

// A call to make later: a delegate, or a method of a MonoBehaviour named by a string (its parameters get default values).
public class EventDelegate
{
	public delegate void Callback();

	readonly Callback callback_;
	readonly MonoBehaviour target_;
	readonly string method_name_;

	public EventDelegate(Callback call)
	{
		callback_ = call;
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		target_ = target;
		method_name_ = methodName;
	}

	public bool Execute()
	{
		if (callback_ != null)
		{
			// As in Unity, the method of a destroyed behaviour is not called.
			if (callback_.Target is UnityEngine.Object owner && owner == null)
				return false;
			callback_();
			return true;
		}
		if (target_ == null || string.IsNullOrEmpty(method_name_))
			return false;
		MethodInfo method = FindMethod(target_.GetType(), method_name_);
		if (method == null)
		{
			Debug.LogError("EventDelegate: " + target_.GetType().Name + " has no method " + method_name_);
			return false;
		}
		ParameterInfo[] parameters = method.GetParameters();
		object[] args = new object[parameters.Length];
		for (int i = 0; i < args.Length; ++i)
			args[i] = parameters[i].ParameterType.IsValueType ? Activator.CreateInstance(parameters[i].ParameterType) : null;
		method.Invoke(target_, BindingFlags.DoNotWrapExceptions, null, args, null);
		return true;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
			return;
		// A copy: a call may change the list.
		foreach (EventDelegate del in list.ToArray())
		{
			if (del != null)
				del.Execute();
		}
	}

	internal bool Matches(EventDelegate other)
	{
		if (other == null)
			return false;
		if (callback_ != null)
			return callback_.Equals(other.callback_);
		return target_ == other.target_ && method_name_ == other.method_name_;
	}

	static MethodInfo FindMethod(Type type, string name)
	{
		for (Type t = type; t != null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name == name && !m.IsAbstract)
					return m;
			}
		}
		return null;
	}
}

// Delegates called on the events of its object.
public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	void OnClick()
	{
		if (onClick != null)
			onClick(gameObject);
	}

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null)
			listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}

// Lists of EventDelegates executed on the events of its object; `current` is the trigger being executed.
public class UIEventTrigger : MonoBehaviour
{
	public static UIEventTrigger current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onPress = new List<EventDelegate>();

	// The game's NGUI had these: make the click / press call one method of a receiver.
	public void SetOnClickTrigger(MonoBehaviour target, string methodName)
	{
		onClick.Clear();
		onClick.Add(new EventDelegate(target, methodName));
	}

	public void SetOnPressTrigger(MonoBehaviour target, string methodName)
	{
		onPress.Clear();
		onPress.Add(new EventDelegate(target, methodName));
	}

	void OnClick()
	{
		Run(onClick);
	}

	void OnPress(bool pressed)
	{
		if (pressed)
			Run(onPress);
	}

	void Run(List<EventDelegate> list)
	{
		UIEventTrigger previous = current;
		current = this;
		try
		{
			EventDelegate.Execute(list);
		}
		finally
		{
			current = previous;
		}
	}
}

// On click, sends `functionName` to `target` (its own object when unset), with the clicked object.
public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick()
	{
		if (string.IsNullOrEmpty(functionName))
			return;
		GameObject receiver = target != null ? target : gameObject;
		receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
