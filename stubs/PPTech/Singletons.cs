// Replacement for the studio framework's singleton behaviours (code of the studio's that can't be
// had): the live instance, or one made on a new object.
using UnityEngine;

/// <summary>
/// One instance in the current level, found or made on first use.
/// </summary>
public abstract class AutoSingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T _current;

	public static T current
	{
		get
		{
			if (!_current)
			{
				_current = (T)FindObjectOfType(typeof(T));
				if (!_current)
					_current = new GameObject(typeof(T).Name).AddComponent<T>();
			}
			return _current;
		}
	}
}

/// <summary>
/// One instance kept across level loads.
/// </summary>
public abstract class GlobalSingletonBehaviour<T> : AutoSingletonBehaviour<T> where T : MonoBehaviour
{
	private void Awake()
	{
		_current = (T)(object)this;
		DontDestroyOnLoad(gameObject);
		DoAwake();
	}

	private void OnDestroy()
	{
		DoDestroy();
	}

	protected virtual void DoAwake()
	{
	}

	protected virtual void DoDestroy()
	{
	}
}
