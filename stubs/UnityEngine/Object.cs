// Stand-in for the Unity engine: the object model (Object, Component, Behaviour, ScriptableObject).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int next_instance_id_ = 1;
		int instance_id_ = next_instance_id_++;
		string name_ = "";
		internal bool destroyed_;

		public virtual string name { get { return name_; } set { name_ = value; } }
		public HideFlags hideFlags { get; set; }

		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed_; }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool a_null = IsNull(a), b_null = IsNull(b);
			if (a_null || b_null)
				return a_null && b_null;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
		public override int GetHashCode() { return instance_id_; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (!IsNull(obj))
				EngineLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		/// <summary>
		/// This stub ignores allowDestroyingAssets and destroys whatever it is given, unlike Unity,
		/// which refuses to destroy an asset unless that argument is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj))
				return;
			if (obj is GameObject go)
				go.DestroyNow();
			else if (obj is Component c)
				c.gameObject.RemoveComponent(c);
			else
				obj.destroyed_ = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject.dont_destroy_on_load_ = true;
		}

		public static Object Instantiate(Object original)
		{
			if (original is Component || original is GameObject)
				return Clone(original, null, null);
			// For anything but a GameObject or Component, this stub makes a shallow memberwise
			// copy, so the copy shares its lists, arrays and other referenced objects with the
			// original. Unity instead copies the serialized data into the new object, giving the
			// copy its own lists.
			Object copy = (Object)original.MemberwiseClone();
			copy.instance_id_ = next_instance_id_++;
			copy.name_ = original.name_ + "(Clone)";
			return copy;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			if (original is Component || original is GameObject)
				return Clone(original, position, rotation);
			return Instantiate(original);
		}

		// Copies a hierarchy with its components; references into the copied hierarchy point at the copies, as Unity does.
		static Object Clone(Object original_object, Vector3? position, Quaternion? rotation)
		{
			GameObject original = original_object as GameObject ?? ((Component)original_object).gameObject;
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = original.CloneHierarchy(map);
			copy.transform.localPosition = position ?? original.transform.position;
			copy.transform.localRotation = rotation ?? original.transform.rotation;
			copy.name = original.name + "(Clone)";
			var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			foreach (Object o in map.Values.ToArray())
				if (o is Component comp && !(comp is Transform))
					Remap(comp, comp.GetType(), map, copies);
			copy.Activate();
			return map[original_object];
		}

		static readonly MethodInfo memberwise_clone_ = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		// A copy keeps its own lists, arrays and serializable data, as Unity's copy does.
		static void Remap(object target, Type declared_from, Dictionary<Object, Object> map, Dictionary<object, object> copies)
		{
			for (Type t = target.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly)
						f.SetValue(target, CopyValue(f.GetValue(target), map, copies));
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, Dictionary<object, object> copies)
		{
			if (value == null || value is string || value is Delegate || value.GetType().IsValueType)
				return value;
			if (value is Object o)
				return map.TryGetValue(o, out Object mapped) ? mapped : o;
			if (copies.TryGetValue(value, out object done))
				return done;
			Type type = value.GetType();
			object copy;
			if (value is Array array)
			{
				Array a = (Array)array.Clone();
				copies[value] = a;
				for (int i = 0; i < a.Length; ++i)
					a.SetValue(CopyValue(array.GetValue(i), map, copies), i);
				return a;
			}
			if (value is IList list && type.IsGenericType)
			{
				var l = (IList)Activator.CreateInstance(type);
				copies[value] = l;
				foreach (object e in list)
					l.Add(CopyValue(e, map, copies));
				return l;
			}
			if (value is IDictionary dictionary && type.GetConstructor(Type.EmptyTypes) != null)
			{
				var d = (IDictionary)Activator.CreateInstance(type);
				copies[value] = d;
				foreach (DictionaryEntry e in dictionary)
					d[e.Key] = CopyValue(e.Value, map, copies);
				return d;
			}
			if (!type.IsDefined(typeof(SerializableAttribute), false) || type.Namespace != null && type.Namespace.StartsWith("System"))
				return value;
			copy = memberwise_clone_.Invoke(value, null);
			copies[value] = copy;
			Remap(copy, type, map, copies);
			return copy;
		}

		internal object ShallowCopy() { return MemberwiseClone(); }
		internal void NewIdentity() { instance_id_ = next_instance_id_++; destroyed_ = false; }

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in GameObject.all_.ToArray())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.components_)
					if (type.IsInstanceOfType(c))
						found.Add(c);
			}
			var typed = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(typed);
			return typed;
		}
	}

	public class Component : Object
	{
		internal GameObject game_object_;

		public GameObject gameObject { get { return game_object_; } }
		public Transform transform { get { return game_object_.transform; } }
		public override string name { get { return game_object_.name; } set { game_object_.name = value; } }

		public T GetComponent<T>() { return game_object_.GetComponent<T>(); }
		public T[] GetComponents<T>() { return game_object_.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return game_object_.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return game_object_.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return game_object_.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return game_object_.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return game_object_.GetComponentInParent<T>(); }
		public bool CompareTag(string tag) { return game_object_.CompareTag(tag); }

		public void SendMessage(string methodName) { game_object_.SendMessage(methodName); }

		// Unity 4's shortcut properties.
		public Rigidbody rigidbody { get { return game_object_.rigidbody; } }
		public Collider collider { get { return game_object_.collider; } }
		public AudioSource audio { get { return game_object_.audio; } }
		public Camera camera { get { return game_object_.camera; } }
		public Renderer renderer { get { return game_object_.renderer; } }
		public ParticleSystem particleSystem { get { return game_object_.particleSystem; } }
		public HingeJoint hingeJoint { get { return game_object_.hingeJoint; } }

		// Hooks of the object model: a copy's own engine state starts anew; the object became active in
		// the hierarchy, became inactive, or is destroyed.
		internal virtual void ResetEngineState() { }
		internal virtual void Activated() { }
		internal virtual void Deactivated() { }
		internal virtual void Destroyed() { }
	}

	public class Behaviour : Component
	{
		bool enabled_ = true;

		public bool enabled
		{
			get { return enabled_; }
			set
			{
				if (enabled_ == value)
					return;
				enabled_ = value;
				if (!destroyed_ && game_object_ != null && game_object_.activeInHierarchy)
				{
					if (value)
						BecameEnabled();
					else
						BecameDisabled();
				}
			}
		}

		internal virtual void BecameEnabled() { }
		internal virtual void BecameDisabled() { }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			GameObject.FillSerialized(so, 0);
			MonoBehaviour.Message(so, "Awake");
			MonoBehaviour.Message(so, "OnEnable");
			return so;
		}
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
