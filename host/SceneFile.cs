// The start of the game: what Unity does when it loads a scene or asset file. A scene's objects are made
// inactive, their components get their inspector values, and only when the whole scene stands are they woken
// (Awake, OnEnable), each root in the order it was made. Like Unity's deserializer, every serialized field
// that a file leaves out holds an empty value: an empty string, array or list, or a new object of its
// [Serializable] class; only references to objects and assets stay null. (Add does that for a component,
// Asset for an asset; a component that the game's code adds while it runs keeps its initializers' values.)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class SceneFile
{
	readonly List<GameObject> roots_ = new List<GameObject>();
	readonly List<GameObject> asleep_ = new List<GameObject>();

	// A root object of the scene.
	public GameObject Root(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		roots_.Add(go);
		return go;
	}

	// A root object that the scene holds inactive; the game's code activates it.
	public GameObject InactiveRoot(string name)
	{
		GameObject go = Root(name);
		asleep_.Add(go);
		return go;
	}

	public GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.layer = parent.layer;
		return go;
	}

	// A component with those it requires (the editor added them when the scene was made).
	public T Add<T>(GameObject go) where T : Component
	{
		foreach (RequireComponentAttribute required in typeof(T).GetCustomAttributes(typeof(RequireComponentAttribute), true))
			foreach (Type type in new Type[] { required.m_Type0, required.m_Type1, required.m_Type2 })
				if (type != null && go.GetComponent(type) == null)
					fill(go.AddComponent(type), 0);
		T component = go.AddComponent<T>();
		fill(component, 0);
		return component;
	}

	// A child object with one component.
	public T Child<T>(GameObject parent, string name) where T : Component
	{
		return Add<T>(Child(parent, name));
	}

	// Wakes the scene's objects; returns the first root.
	public GameObject Load()
	{
		foreach (GameObject go in roots_)
			if (!asleep_.Contains(go))
				go.SetActive(true);
		return roots_.Count > 0 ? roots_[0] : null;
	}

	// An asset (ScriptableObject) as Unity loads it from its file.
	public static T Asset<T>(T asset) where T : ScriptableObject
	{
		fill(asset, 0);
		return asset;
	}

	const int MAX_DEPTH = 7;    // Unity's limit of nested serialized classes

	static void fill(object target, int depth)
	{
		if (depth > MAX_DEPTH)
			return;

		for (Type t = target.GetType(); t != null && t != typeof(object) && t.Assembly != typeof(UnityEngine.Object).Assembly; t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeFieldAttribute), false)))
					continue;

				object value = f.GetValue(target);
				if (value == null)
				{
					value = empty(f.FieldType, depth);
					if (value != null)
						f.SetValue(target, value);
				}
				else if (isSerializableClass(f.FieldType))
				{
					fill(value, depth + 1);
				}
				else if (value is Array array && isSerializableClass(f.FieldType.GetElementType()))
				{
					for (int i = 0; i < array.Length; ++i)
					{
						if (array.GetValue(i) == null)
							array.SetValue(empty(array.GetType().GetElementType(), depth), i);
						else
							fill(array.GetValue(i), depth + 1);
					}
				}
			}
		}
	}

	static object empty(Type type, int depth)
	{
		if (type == typeof(string))
			return string.Empty;
		if (type.IsArray)
			return type.GetArrayRank() == 1 && isSerializable(type.GetElementType()) ? Array.CreateInstance(type.GetElementType(), 0) : null;
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			return isSerializable(type.GetGenericArguments()[0]) ? Activator.CreateInstance(type) : null;
		if (isSerializableClass(type) && depth < MAX_DEPTH && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
		{
			object value = Activator.CreateInstance(type, true);
			fill(value, depth + 1);
			return value;
		}
		return null;
	}

	// A plain class that Unity serializes by value.
	static bool isSerializableClass(Type type)
	{
		return type.IsClass && !type.IsAbstract && !type.IsGenericType && !typeof(UnityEngine.Object).IsAssignableFrom(type)
			&& !typeof(Delegate).IsAssignableFrom(type) && !typeof(IEnumerable).IsAssignableFrom(type)
			&& type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly;
	}

	static bool isSerializable(Type type)
	{
		return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(type)
			|| (type.IsValueType && type.IsDefined(typeof(SerializableAttribute), false)) || isSerializableClass(type)
			|| (type.IsValueType && type.Assembly == typeof(UnityEngine.Object).Assembly);
	}
}
