// Replacement for the studio framework's touch input and buttons (code of the studio's that can't
// be had): the pointer (mouse button 0) becomes touches on layers, in world units.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum PPTouchState
{
	Began, Moved, Ended, Lost,
	Wait, Started, Finished, Hovering,
}

public class PPTouchInfo
{
	private int _retained;
	private bool _exclusive;

	public Vector2 Position { get; internal set; }
	public Vector2 Origin { get; internal set; }
	public PPTouchState State { get; internal set; }

	public bool IsRetainedExclusive
	{
		get { return _exclusive; }
	}

	public PPTouchInfo Retain()
	{
		_retained++;
		return this;
	}

	public void Release()
	{
		if (_retained > 0)
			_retained--;
		if (_retained == 0)
			_exclusive = false;
	}

	public void UpgradeToExclusive()
	{
		_exclusive = true;
	}
}

public class PPTouchLayer
{
	internal readonly List<PPTouchInfo> touches = new List<PPTouchInfo>();

	public PPTouchLayer()
	{
		Touches = new TouchesCollection(touches);
	}

	public TouchesCollection Touches { get; private set; }
	public PPTouchInfo Hover { get; internal set; }

	public sealed class TouchesCollection
	{
		private readonly List<PPTouchInfo> _touches;

		internal TouchesCollection(List<PPTouchInfo> touches)
		{
			_touches = touches;
		}

		public int Count
		{
			get { return _touches.Count; }
		}

		public PPTouchInfo this[int index]
		{
			get { return _touches[index]; }
		}
	}
}

/// <summary>
/// A press is Began in its first frame, Wait while it stays within tapDistance of its origin,
/// Started in the frame it first goes farther and Moved after; let go, it is Finished (a tap) or
/// Ended (after a drag), and Lost when cancelled. An ended touch leaves its layer after one frame.
/// </summary>
public class PPTouchManager : AutoSingletonBehaviour<PPTouchManager>
{
	/// <summary>
	/// Turns the pointer into world units; without one, screen units are used.
	/// </summary>
	public Camera camera;
	public float tapDistance = 10f;
	public PPTouchLayer groundLayer = new PPTouchLayer { Hover = new PPTouchInfo { State = PPTouchState.Hovering } };

	private PPTouchInfo _touch;
	private Vector2 _pointer;

	private void Update()
	{
		TouchLayerArea.areas.RemoveAll(a => !a);
		Drop(groundLayer);
		foreach (var area in TouchLayerArea.areas)
			Drop(area.Layer);
		if (_touch != null && _touch.State == PPTouchState.Lost)
			_touch = null;

		Vector2 position = camera ? camera.ScreenToWorldPoint(Input.mousePosition) : Input.mousePosition;
		var moved = position != _pointer;
		_pointer = position;
		var press = _touch;
		if (_touch != null)
		{
			_touch.Position = position;
			var waiting = _touch.State == PPTouchState.Began || _touch.State == PPTouchState.Wait;
			if (!Input.GetMouseButton(0))
			{
				_touch.State = waiting ? PPTouchState.Finished : PPTouchState.Ended;
				_touch = null;
			}
			else if (waiting)
			{
				var offset = position - _touch.Origin;
				_touch.State = offset.x * offset.x + offset.y * offset.y > tapDistance * tapDistance ? PPTouchState.Started : PPTouchState.Wait;
			}
			else
				_touch.State = PPTouchState.Moved;
		}
		else if (Input.GetMouseButton(0))
		{
			press = _touch = new PPTouchInfo { Origin = position, Position = position, State = PPTouchState.Began };
			LayerAt(position).touches.Add(_touch);
		}

		groundLayer.Hover.Position = position;
		groundLayer.Hover.State = press != null ? press.State : moved ? PPTouchState.Moved : PPTouchState.Hovering;
	}

	private void OnApplicationPause(bool pause)
	{
		if (pause && _touch != null)
		{
			_touch.State = PPTouchState.Lost;
			_touch = null;
		}
	}

	private static void Drop(PPTouchLayer layer)
	{
		layer.touches.RemoveAll(t => t.State == PPTouchState.Finished || t.State == PPTouchState.Ended || t.State == PPTouchState.Lost);
	}

	private PPTouchLayer LayerAt(Vector2 position)
	{
		foreach (var area in TouchLayerArea.areas)
		{
			if (area.area.Contains(position - (Vector2)area.transform.position))
				return area.Layer;
		}
		return groundLayer;
	}
}

/// <summary>
/// Touches that begin inside the area go to its own layer; they are lost when it goes away.
/// </summary>
public class TouchLayerArea : MonoBehaviour
{
	internal static readonly List<TouchLayerArea> areas = new List<TouchLayerArea>();

	public Rect area;
	public PPTouchLayer Layer = new PPTouchLayer();

	private void OnEnable()
	{
		areas.Add(this);
	}

	private void OnDisable()
	{
		areas.Remove(this);
		foreach (var touch in Layer.touches)
			touch.State = PPTouchState.Lost;
	}
}

/// <summary>
/// A tap, a touch Finished that began and ended in the area around the button, calls OnTap and
/// raises onTap.
/// </summary>
public class PPButtonBase : MonoBehaviour
{
	public Rect area = new Rect(-20f, -20f, 40f, 40f);

	public event Action<PPButtonBase> onTap;

	public bool CheckPosition(Vector2 position)
	{
		return area.Contains(position - (Vector2)transform.position);
	}

	protected virtual void OnTap()
	{
	}

	private void Update()
	{
		var touches = PPTouchManager.current.groundLayer.Touches;
		for (var i = 0; i < touches.Count; ++i)
		{
			var touch = touches[i];
			if (touch.State == PPTouchState.Finished && CheckPosition(touch.Origin) && CheckPosition(touch.Position))
			{
				OnTap();
				if (onTap != null)
					onTap(this);
			}
		}
	}
}
