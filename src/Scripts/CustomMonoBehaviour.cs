using UnityEngine;

// Base of the game's behaviours: the cached transform and game object, and helpers to find,
// get or add, and instantiate children.
public class CustomMonoBehaviour : MonoBehaviour
{
	private Transform my_transform_;
	private GameObject my_game_object_;

	public Transform MyTransform
	{
		get
		{
			if (my_transform_ == null)
				my_transform_ = transform;
			return my_transform_;
		}
	}

	public GameObject MyGameObject
	{
		get
		{
			if (my_game_object_ == null)
				my_game_object_ = gameObject;
			return my_game_object_;
		}
	}

	// depth-first search for a child (at any depth) with the given name
	public static GameObject getChildByName(GameObject root, string name)
	{
		foreach (Transform child in root.transform)
		{
			if (child.name == name)
				return child.gameObject;

			GameObject found = getChildByName(child.gameObject, name);
			if (found != null)
				return found;
		}
		return null;
	}

	public static T GetComponent<T>(GameObject obj, bool add_if_missing) where T : Component
	{
		T component = obj.GetComponent<T>();
		if (component == null && add_if_missing)
			component = obj.AddComponent<T>();
		return component;
	}

	public static GameObject InstantiateAsChild(Transform parent, GameObject prefab)
	{
		GameObject child = Instantiate(prefab) as GameObject;
		Utils.SetChild(child, parent);
		return child;
	}
}
