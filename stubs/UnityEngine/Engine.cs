// Stand-in for the engine's own loop (the host side of UnityEngine): frames, messages found by
// name, instantiation of prefabs and level loading. The example, tests and tries drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static int frame;
		private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		/// <summary>
		/// Set by Application.Quit.
		/// </summary>
		public static bool quitRequested;

		/// <summary>
		/// One frame in the engine's order: Start for new behaviours, Update, coroutines waiting on
		/// a frame, LateUpdate.
		/// </summary>
		public static void Step(float deltaTime)
		{
			frame++;
			Time.deltaTime = deltaTime;
			Input.NextFrame();
			var list = components.ToArray();
			foreach (var c in list)
			{
				if (c.live && !c.started)
				{
					c.started = true;
					var routine = Send(c, "Start") as IEnumerator;
					if (routine != null)
						((MonoBehaviour)c).StartCoroutine(routine);
				}
			}
			foreach (var c in list)
			{
				if (c.live && c.started)
					Send(c, "Update");
			}
			foreach (var c in coroutines.ToArray())
				c.Tick();
			foreach (var c in list)
			{
				if (c.live && c.started)
					Send(c, "LateUpdate");
			}
		}

		/// <summary>
		/// Drops every object without messages, and sets the engine's services back to a new run.
		/// </summary>
		public static void Reset()
		{
			foreach (var go in objects)
			{
				go.destroyed = true;
				foreach (var c in go.components)
					c.destroyed = true;
			}
			objects.Clear();
			components.Clear();
			coroutines.Clear();
			frame = 0;
			quitRequested = false;
			Time.deltaTime = 0f;
			Input.Clear();
			Screen.SetResolution(1024, 768, false);
			Screen.showCursor = true;
			Application.loadedLevel = 0;
			Application.loadedLevelName = null;
			Resources.assets.Clear();
			PlayerPrefs.values = null;
		}

		public static void Pause(bool paused)
		{
			foreach (var c in components.ToArray())
			{
				if (c.live)
					Send(c, "OnApplicationPause", paused);
			}
		}

		/// <summary>
		/// Calls the named method, public or not, declared by the component's class or any base.
		/// </summary>
		internal static object Send(Component c, string message, params object[] args)
		{
			var type = c.GetType();
			var key = type.FullName + ":" + message;
			MethodInfo method;
			if (!methods.TryGetValue(key, out method))
			{
				for (var t = type; t != null && method == null; t = t.BaseType)
				{
					foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == message && m.GetParameters().Length == args.Length)
							method = m;
					}
				}
				methods[key] = method;
			}
			// Unlike Unity, which logs an exception thrown by a message method and goes on, the
			// exception leaves Send unwrapped and ends the rest of Step.
			return method == null ? null : method.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
		}

		internal static void Refresh(Component c)
		{
			var b = c as Behaviour;
			if (b == null || c.destroyed)
				return;
			var active = c.gameObject.activeInHierarchy;
			if (active && !c.awoken)
			{
				c.awoken = true;
				Send(c, "Awake");
			}
			var live = active && b.enabled;
			if (live != c.live)
			{
				c.live = live;
				Send(c, live ? "OnEnable" : "OnDisable");
			}
		}

		internal static void RefreshTree(GameObject go)
		{
			foreach (var c in go.components.ToArray())
				Refresh(c);
			foreach (var child in go.transform.children.ToArray())
				RefreshTree(child.gameObject);
		}

		internal static void DestroyComponent(Component c)
		{
			if (c.destroyed)
				return;
			if (c.live)
			{
				c.live = false;
				Send(c, "OnDisable");
			}
			if (c.awoken)
				Send(c, "OnDestroy");
			c.destroyed = true;
			c.gameObject.components.Remove(c);
			components.Remove(c);
		}

		internal static void DestroyTree(GameObject go)
		{
			if (go.destroyed)
				return;
			foreach (var child in go.transform.children.ToArray())
				DestroyTree(child.gameObject);
			foreach (var c in go.components.ToArray())
			{
				if (!(c is Transform))
					DestroyComponent(c);
			}
			go.destroyed = true;
			go.transform.destroyed = true;
			components.Remove(go.transform);
			objects.Remove(go);
			if (go.transform.parent != null)
				go.transform.parent.children.Remove(go.transform);
		}

		internal static void LoadLevel()
		{
			foreach (var go in objects.ToArray())
			{
				if (go.transform.parent == null && !go.kept && !go.isAsset)
					DestroyTree(go);
			}
		}

		/// <summary>
		/// Clones the object with its children and components. Public fields are copied, and
		/// references that led inside the original lead to the matching clones.
		/// </summary>
		internal static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
		{
			var map = new Dictionary<Object, Object>();
			// Every clone keeps its original's name, where Unity gives the root clone a "(Clone)"
			// suffix.
			var clone = CloneTree(original, map);
			foreach (var pair in map)
			{
				if (pair.Key is Transform || !(pair.Key is Component))
					continue;
				for (var t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
				{
					// Only public fields are copied, and by reference: Unity also copies private
					// fields marked SerializeField and gives the clone its own copies of
					// serialized arrays, lists and plain classes.
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
					{
						var value = f.GetValue(pair.Key);
						var reference = value as Object;
						Object mapped;
						if (reference != null && map.TryGetValue(reference, out mapped))
							value = mapped;
						f.SetValue(pair.Value, value);
					}
				}
				var b = pair.Key as Behaviour;
				if (b != null && !b.enabled)
					((Behaviour)pair.Value).enabled = false;
			}
			clone.transform.localPosition = position;
			clone.transform.localRotation = rotation;
			clone.activeSelf = original.activeSelf;
			RefreshTree(clone);
			return clone;
		}

		private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
		{
			var clone = new GameObject(original.name);
			clone.activeSelf = false;
			map[original] = clone;
			map[original.transform] = clone.transform;
			clone.transform.localPosition = original.transform.localPosition;
			clone.transform.localRotation = original.transform.localRotation;
			clone.transform.localScale = original.transform.localScale;
			foreach (var c in original.components)
			{
				if (c is Transform)
					continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				clone.Attach(copy);
				map[c] = copy;
			}
			foreach (var child in original.transform.children)
			{
				var childClone = CloneTree(child.gameObject, map);
				childClone.activeSelf = child.gameObject.activeSelf;
				childClone.transform.parent = clone.transform;
			}
			return clone;
		}
	}
}
