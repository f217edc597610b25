// Stand-in for the Unity engine: objects, components and the frame loop of a blank scene.
// Nothing is drawn; the blank-scene rule is described in the README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name = "";

		public static GameObject Instantiate(GameObject original)
		{
			// Unlike Unity, which copies the original with its components and children, this stub
			// returns a new object holding only a transform.
			return new GameObject(original.name + "(Clone)");
		}

		public static void Destroy(Object obj)
		{
			// Removal happens at once here, while Unity defers destruction until the end of the
			// current frame.
			if (obj is GameObject go) go.Destroy();
			else if (obj is Component c) c.gameObject.components.Remove(c);
		}

		public static implicit operator bool(Object obj)
		{
			// A destroyed component stays true here, while Unity makes any destroyed object
			// compare false.
			return obj != null && !(obj is GameObject go && go.destroyed);
		}

		// The blank-scene rule: public instance fields still null get what Unity's serializer leaves in a blank scene.
		// The engine's own components keep theirs (a sprite renderer without a sprite has none).
		internal static void FillBlank(object owner, GameObject parent, int depth = 0)
		{
			if (depth > 12 || owner.GetType().Namespace?.StartsWith("UnityEngine") == true) return;
			foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (field.GetValue(owner) != null || field.IsInitOnly) continue;
				Type type = field.FieldType;
				object value = null;
				if (type == typeof(GameObject)) value = Child(parent, field.Name);
				else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) value = Child(parent, field.Name).AddComponent(type, depth + 1);
				else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract) { value = Activator.CreateInstance(type); ((Object)value).name = field.Name; }
				else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
				else if (type == typeof(AnimationCurve) || (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type != typeof(string) && !type.IsGenericType && type.GetConstructor(Type.EmptyTypes) != null && type.Namespace != "System"))
				{
					value = Activator.CreateInstance(type);
					if (type != typeof(AnimationCurve)) FillBlank(value, parent, depth + 1);
				}
				if (value != null) field.SetValue(owner, value);
			}
		}

		static GameObject Child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			if (parent != null) go.transform.SetParent(parent.transform, false);
			return go;
		}
	}

	public class ScriptableObject : Object
	{
		public ScriptableObject()
		{
			name = GetType().Name;
			FillBlank(this, null);
		}
	}

	public class GameObject : Object
	{
		// Every live object of the scene, in creation order; the host reads it.
		public static readonly List<GameObject> all = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();
		internal bool destroyed;
		public bool activeSelf { get; private set; } = true;
		public string tag = "Untagged";
		public RectTransform transform { get; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = new RectTransform { gameObject = this, name = name };
			components.Add(transform);
			all.Add(this);
		}

		public GameObject gameObject => this;

		public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// Only the flag changes here, while Unity also calls OnEnable or OnDisable on the object's
		/// scripts.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type, int depth = 0)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			c.name = name;
			components.Add(c);
			FillBlank(c, this, depth);
			(c as MonoBehaviour)?.Call("Awake");
			return c;
		}

		// A blank placeholder carries whatever the code asks it for.
		public T GetComponent<T>() where T : Component
		{
			// Unity returns null when no component matches, while this stub adds one instead.
			return components.OfType<T>().FirstOrDefault() ?? AddComponent<T>();
		}

		public IEnumerable<Component> Components => components;

		public string path => transform.parent == null ? name : transform.parent.gameObject.path + "/" + name;

		internal void Destroy()
		{
			destroyed = true;
			all.Remove(this);
			transform.parent?.children.Remove(transform);
			foreach (Transform child in transform.children.ToList()) child.gameObject.Destroy();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public RectTransform transform => gameObject.transform;
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		internal void Call(string method, params object[] args)
		{
			GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, args.Select(a => a.GetType()).ToArray(), null)?.Invoke(this, args);
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		public Transform parent { get; private set; }
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;


		public Vector3 position
		{
			// Rotation is ignored here, unlike Unity, which also turns the local position by the
			// parent's rotation.
			get { return parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition); }
			set { localPosition = parent == null ? value : Divide(value - parent.position, parent.lossyScale); }
		}

		static Vector3 Divide(Vector3 a, Vector3 b) { return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z); }

		public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

		public void SetParent(Transform newParent) { SetParent(newParent, true); }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 world = position;
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays) position = world;
		}

		// Past the last child, blank children are added.
		public Transform GetChild(int index)
		{
			while (children.Count <= index) new GameObject("child" + children.Count).transform.SetParent(this, false);
			return children[index];
		}

		public void SetSiblingIndex(int index)
		{
			if (parent == null) return;
			parent.children.Remove(this);
			parent.children.Insert(Mathf.Clamp(index, 0, parent.children.Count), this);
		}

		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100, 100);

		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
	}

	// The frame loop: the host runs one frame at a time.
	public static class Frame
	{
		public static void Run()
		{
			// The frame time is fixed here, while Unity measures the time since the last frame.
			Time.deltaTime = 1f / 60f;
			foreach (GameObject go in GameObject.all.ToList())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToList())
				{
					if (c is MonoBehaviour mb && mb.enabled)
					{
						if (!mb.started) { mb.started = true; mb.Call("Start"); }
						mb.Call("Update");
					}
					else if (c is AudioSource source) source.Advance(Time.deltaTime);
				}
			}
		}

		// The app goes to the background (true) or comes back (false): OnApplicationPause(bool) on the live components.
		public static void Pause(bool pause)
		{
			foreach (MonoBehaviour mb in GameObject.all.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<MonoBehaviour>().ToList())
			{
				mb.Call("OnApplicationPause", pause);
			}
		}
	}
}
