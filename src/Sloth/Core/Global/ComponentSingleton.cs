using UnityEngine;

// A component that exists once: Instance finds it, or creates it on an object of its own that lives
// across scene loads.
public class ComponentSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance_;

	public static T Instance
	{
		get
		{
			if (instance_ == null)
				instance_ = FindObjectOfType(typeof(T)) as T;

			if (instance_ == null)
			{
				GameObject singleton = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(singleton);
				instance_ = singleton.AddComponent<T>();
			}
			return instance_;
		}
	}

	public virtual void Awake()
	{
		if (instance_ == null)
			instance_ = this as T;
	}
}
