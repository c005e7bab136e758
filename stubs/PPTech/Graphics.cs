// Replacement for the studio framework's graphics core, opacity and easings; and a plain
// stand-in for its rendering components (PPSprite, PPSpriteBundle, PPBackgroundArea, PPGizmos):
// nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class PPGraphicsConfiguration
{
	// Twice the 768-pixel reference height.
	private const int RetinaHeight = 1536;

	public virtual int CountPlatformTags()
	{
		return Screen.height >= RetinaHeight ? 1 : 0;
	}

	public virtual void FillPlatformTags(List<string> tags)
	{
		if (Screen.height >= RetinaHeight)
			tags.Add("retina");
	}
}

public class PPGraphicsCore : AutoSingletonBehaviour<PPGraphicsCore>
{
	public PPGraphicsConfiguration configuration;

	/// <summary>
	/// Filled by the configuration for the current screen.
	/// </summary>
	public List<string> platformTags
	{
		get
		{
			if (configuration == null)
				configuration = new PPGraphicsConfiguration();
			var tags = new List<string>(configuration.CountPlatformTags());
			configuration.FillPlatformTags(tags);
			return tags;
		}
	}

	public bool isRetina
	{
		get { return platformTags.Contains("retina"); }
	}
}

public interface IPPOpaque
{
	float opacity { get; set; }
}

public interface IPPOpacityControllable
{
	void ControllerOpacityChanged(float value);
}

public class PPOpacityController : MonoBehaviour, IPPOpaque
{
	private float _opacity = 1f;
	private readonly List<IPPOpacityControllable> _controllables = new List<IPPOpacityControllable>();

	/// <summary>
	/// Every registered member hears of each change.
	/// </summary>
	public float opacity
	{
		get { return _opacity; }
		set
		{
			if (value == _opacity)
				return;
			_opacity = value;
			foreach (var controllable in _controllables.ToArray())
				controllable.ControllerOpacityChanged(value);
		}
	}

	/// <summary>
	/// The new member hears the current opacity at once.
	/// </summary>
	public void Register(IPPOpacityControllable controllable)
	{
		_controllables.Add(controllable);
		controllable.ControllerOpacityChanged(_opacity);
	}

	public void Unregister(IPPOpacityControllable controllable)
	{
		_controllables.Remove(controllable);
	}
}

public class PPSprite : MonoBehaviour
{
	public Vector2 scale = Vector2.one;
	public PPOpacityController opacityController;
	public PPSpriteBundle spriteBundle;
	public string startSprite;
	public Color startColor;
	public float opacity = 1f;
}

public class PPSpriteBundle : MonoBehaviour
{
	public bool unloadRequired { get; private set; }

	public void RequireUnload()
	{
		unloadRequired = true;
	}
}

public class PPBackgroundArea : MonoBehaviour
{
	public Rect uvArea;
	public Vector2 size;
	public float opacity;

	public bool unloadRequired { get; private set; }

	public void RequireUnload()
	{
		unloadRequired = true;
	}
}

public static class PPGizmos
{
	public static void DrawRect(Rect rect, Vector3 offset, Vector2 scale)
	{
	}
}

public enum EasingType
{
	Linear,
	Smooth,
}

public delegate float EasingFunc(float start, float end, float value);

public static class Easings
{
	public static readonly Dictionary<EasingType, EasingFunc> easings = new Dictionary<EasingType, EasingFunc>
	{
		{ EasingType.Linear, Mathf.Lerp },
		{ EasingType.Smooth, Mathf.SmoothStep },
	};
}
