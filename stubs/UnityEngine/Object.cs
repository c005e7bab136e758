// Stand-in for the UnityEngine object model (the engine is not available here): objects,
// game objects, components and behaviours, as far as the game's scripts use them. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object exists)
		{
			return exists != null && !exists.destroyed;
		}

		/// <summary>
		/// A Transform, or any Object that is neither a game object nor a component, is left alone
		/// here; Unity logs an error for a Transform and destroys the others, such as materials.
		/// </summary>
		public static void Destroy(Object obj)
		{
			var go = obj as GameObject;
			if (go != null)
				Engine.DestroyTree(go);
			else if (obj is Component && !(obj is Transform))
				Engine.DestroyComponent((Component)obj);
		}

		/// <summary>
		/// The cast throws for a component, while Unity clones the component's game object and
		/// returns the clone's component.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.Instantiate((GameObject)original, position, rotation);
		}

		/// <summary>
		/// The first live component of the type in an active object, or null.
		/// </summary>
		public static Object FindObjectOfType(Type type)
		{
			foreach (var c in Engine.components)
			{
				if (type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy)
					return c;
			}
			return null;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? ((Component)target).gameObject;
			go.transform.root.gameObject.kept = true;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf = true;
		internal bool kept;
		internal bool isAsset;

		public GameObject(string name)
		{
			this.name = name;
			Engine.objects.Add(this);
			AddComponent<Transform>();
		}

		public Transform transform
		{
			get { return (Transform)components[0]; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!activeSelf || isAsset || destroyed)
					return false;
				var parent = transform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		/// <summary>
		/// Activation sends Awake (once) and OnEnable to the components below; deactivation sends
		/// OnDisable.
		/// </summary>
		public void SetActive(bool value)
		{
			if (value == activeSelf)
				return;
			activeSelf = value;
			Engine.RefreshTree(this);
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (var c in components)
			{
				if (c is T && !c.destroyed)
					return (T)c;
			}
			return null;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>
		/// Adds first each component that the type requires and the object lacks.
		/// </summary>
		private Component AddComponent(Type type)
		{
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (!components.Exists(c => require.type.IsInstanceOfType(c) && !c.destroyed))
					AddComponent(require.type);
			}
			var added = (Component)Activator.CreateInstance(type, true);
			Attach(added);
			Engine.Refresh(added);
			return added;
		}

		internal void Attach(Component c)
		{
			c.gameObject = this;
			// The component keeps a copy of the name, so renaming the game object later leaves it
			// as it was; in Unity a component's name is its game object's.
			c.name = name;
			components.Add(c);
			Engine.components.Add(c);
		}
	}

	public class Component : Object
	{
		internal bool awoken;
		internal bool started;
		internal bool live;

		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		private bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				_enabled = value;
				Engine.Refresh(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(string methodName)
		{
			var routine = (IEnumerator)Engine.Send(this, methodName);
			var coroutine = StartCoroutine(routine);
			coroutine.method = methodName;
			return coroutine;
		}

		/// <summary>
		/// Runs the routine at once up to its first yield.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine { owner = this, routine = routine };
			Engine.coroutines.Add(coroutine);
			coroutine.MoveNext();
			return coroutine;
		}

		public void StopCoroutine(string methodName)
		{
			foreach (var c in Engine.coroutines.ToArray())
			{
				if (c.owner == this && c.method == methodName)
					c.Stop();
			}
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in Engine.coroutines.ToArray())
			{
				if (c.owner == this && c.routine == routine)
					c.Stop();
			}
		}
	}

	public class YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
	}

	/// <summary>
	/// A null yield or an AsyncOperation resumes in the next frame after Update; a Coroutine
	/// resumes its waiter as soon as it ends. It ends when its behaviour is destroyed or disabled.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal bool done;
		internal int frame;
		internal Coroutine waiter;

		/// <summary>
		/// Disabling the behaviour stops its coroutines here, while in Unity they keep running
		/// until the object is deactivated or the behaviour destroyed.
		/// </summary>
		private bool ownerLive
		{
			get { return owner && owner.enabled && owner.gameObject.activeInHierarchy; }
		}

		internal void MoveNext()
		{
			if (!ownerLive || !routine.MoveNext())
			{
				Stop();
				return;
			}
			frame = Engine.frame;
			var inner = routine.Current as Coroutine;
			if (inner != null)
			{
				if (inner.done)
					MoveNext();
				else
					inner.waiter = this;
			}
		}

		internal void Tick()
		{
			if (!ownerLive)
				Stop();
			else if (!done && !(routine.Current is Coroutine) && frame < Engine.frame)
				MoveNext();
		}

		internal void Stop()
		{
			if (done)
				return;
			done = true;
			Engine.coroutines.Remove(this);
			var w = waiter;
			waiter = null;
			if (w != null && !w.done)
				w.MoveNext();
		}
	}

	public class Transform : Component
	{
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		private Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent
		{
			get { return _parent; }
			// Setting the parent keeps the local position, so the world position moves; Unity's
			// parent setter keeps the world position instead.
			set
			{
				if (_parent != null)
					_parent.children.Remove(this);
				_parent = value;
				if (value != null)
					value.children.Add(this);
				Engine.RefreshTree(gameObject);
			}
		}

		public Transform root
		{
			get { return _parent == null ? this : _parent.root; }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
		}

		public Vector3 lossyScale
		{
			get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
		}

		public Vector3 position
		{
			get
			{
				if (_parent == null)
					return localPosition;
				return _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition);
			}
			set
			{
				if (_parent == null)
				{
					localPosition = value;
					return;
				}
				var p = Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
				var s = _parent.lossyScale;
				localPosition = new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
			}
		}

		public void Rotate(Vector3 axis, float angle)
		{
			localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
		}
	}
}
