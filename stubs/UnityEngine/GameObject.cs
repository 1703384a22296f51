// Stand-in for the Unity engine: GameObject, its components, activation and messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Every object made or copied joins the static all_ list with a Transform as its first
	/// component, and its components learn of activation, deactivation and destruction only through
	/// Propagate, RemoveComponent and DestroyNow, which stand in for Unity's engine callbacks;
	/// CloneHierarchy copies a whole tree, gives each object and component a new identity, resets
	/// each copied component's engine state and records old-to-new pairs in the map it is given.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all_ = new List<GameObject>();

		internal List<Component> components_ = new List<Component>();
		Transform transform_;
		bool active_self_ = true;
		internal bool dont_destroy_on_load_;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			tag = "Untagged";
			transform_ = new Transform();
			transform_.game_object_ = this;
			components_.Add(transform_);
			all_.Add(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform { get { return transform_; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; }
		public int layer { get; set; }
		public bool activeSelf { get { return active_self_; } }
		public bool activeInHierarchy { get { return active_self_ && !destroyed_ && (transform_.parent == null || transform_.parent.gameObject.activeInHierarchy); } }

		public bool CompareTag(string tag) { return this.tag == tag; }

		public void SetActive(bool value)
		{
			if (active_self_ == value)
				return;
			bool was_active = activeInHierarchy;
			active_self_ = value;
			if (was_active != activeInHierarchy)
				Propagate(activeInHierarchy);
		}

		// Tells the components of this object and of its active children that they became (in)active.
		internal void Propagate(bool active)
		{
			foreach (Component c in components_.ToArray())
			{
				if (active)
					c.Activated();
				else
					c.Deactivated();
			}
			foreach (Transform child in transform_.children_.ToArray())
				if (child.gameObject.active_self_)
					child.gameObject.Propagate(active);
		}

		internal void Activate()
		{
			if (activeInHierarchy)
				Propagate(true);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach (RequireComponentAttribute r in type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
				foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null && GetComponent(t) == null)
						AddComponent(t);
			// a component added while the game runs keeps its fields as its initializers leave them; the
			// serialized defaults of a scene's or prefab's components are the loader's (the host's) to fill
			var c = (Component)Activator.CreateInstance(type, true);
			c.game_object_ = this;
			components_.Add(c);
			if (activeInHierarchy)
				c.Activated();
			return c;
		}

		// As Unity's serializer does for a new ScriptableObject: a serialized field of a string, array, list or
		// serializable class is never null.
		internal static void FillSerialized(object target, int depth)
		{
			// Filling stops past depth 7 here, while Unity's serializer reaches its depth limit of
			// 10.
			if (depth > 7)
				return;
			for (Type t = target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.GetValue(target) != null || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeFieldAttribute), false)))
						continue;
					Type ft = f.FieldType;
					if (ft == typeof(string))
						f.SetValue(target, "");
					else if (ft.IsArray && ft.GetArrayRank() == 1)
						f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
						f.SetValue(target, Activator.CreateInstance(ft));
					else if (ft.IsClass && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
						&& ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null && ft.Namespace == null)
					{
						object value = Activator.CreateInstance(ft);
						f.SetValue(target, value);
						FillSerialized(value, depth + 1);
					}
				}
			}
		}

		internal void RemoveComponent(Component c)
		{
			if (c.destroyed_)
				return;
			if (activeInHierarchy)
				c.Deactivated();
			c.Destroyed();
			c.destroyed_ = true;
			components_.Remove(c);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components_.FirstOrDefault(c => type.IsInstanceOfType(c)); }
		public T[] GetComponents<T>() { return components_.OfType<T>().ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var found = new List<Component>();
			Collect(type, includeInactive, found);
			return found.ToArray();
		}

		void Collect(Type type, bool include_inactive, List<Component> found)
		{
			if (!include_inactive && !activeInHierarchy)
				return;
			found.AddRange(components_.Where(c => type.IsInstanceOfType(c)));
			foreach (Transform child in transform_.children_)
				child.gameObject.Collect(type, include_inactive, found);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform_; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null)
					return c;
			}
			return default(T);
		}

		// Unity 4's shortcut properties.
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public HingeJoint hingeJoint { get { return GetComponent<HingeJoint>(); } }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!activeInHierarchy)
				return;
			bool received = false;
			foreach (Component c in components_.ToArray())
				if (c is MonoBehaviour mb && MonoBehaviour.Message(mb, methodName, value))
					received = true;
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			string path = name.TrimStart('/');
			string[] parts = path.Split('/');
			foreach (GameObject go in all_)
			{
				if (!go.activeInHierarchy || go.transform_.parent != null || go.name != parts[0])
					continue;
				if (parts.Length == 1)
					return go;
				Transform found = go.transform_.Find(string.Join("/", parts.Skip(1)));
				if (found != null && found.gameObject.activeInHierarchy)
					return found.gameObject;
			}
			if (parts.Length == 1 && !name.StartsWith("/"))
				return all_.FirstOrDefault(go => go.activeInHierarchy && go.name == name);
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		/// <summary>
		/// A tag that is not defined gives an empty array here, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return all_.Where(go => go.activeInHierarchy && go.tag == tag).ToArray(); }

		internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
		{
			var copy = (GameObject)ShallowCopy();
			copy.NewIdentity();
			copy.dont_destroy_on_load_ = false;
			copy.components_ = new List<Component>();
			map[this] = copy;
			all_.Add(copy);
			foreach (Component c in components_)
			{
				var cc = (Component)c.ShallowCopy();
				cc.NewIdentity();
				cc.game_object_ = copy;
				cc.ResetEngineState();
				copy.components_.Add(cc);
				map[c] = cc;
				if (c == transform_)
					copy.transform_ = (Transform)cc;
			}
			copy.transform_.parent_ = null;
			foreach (Transform child in transform_.children_)
			{
				GameObject child_copy = child.gameObject.CloneHierarchy(map);
				child_copy.transform_.parent_ = copy.transform_;
				copy.transform_.children_.Add(child_copy.transform_);
			}
			return copy;
		}

		internal void DestroyNow()
		{
			if (destroyed_)
				return;
			if (activeInHierarchy)
				Propagate(false);
			DestroyTree();
			transform_.parent?.children_.Remove(transform_);
			transform_.parent_ = null;
		}

		void DestroyTree()
		{
			foreach (Transform child in transform_.children_.ToArray())
				child.gameObject.DestroyTree();
			foreach (Component c in components_.ToArray())
			{
				c.Destroyed();
				c.destroyed_ = true;
			}
			destroyed_ = true;
			all_.Remove(this);
		}
	}
}
