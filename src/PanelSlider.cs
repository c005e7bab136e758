/*
 * Grabs one horizontal drag at a time. Touches that begin inside touchArea, measured from the
 * position held when enabled, are retained as candidates. The first to move more than grabOffset
 * sideways is offered to onStart. An accepted touch becomes exclusive, and its horizontal travel
 * from its origin goes to onOffset while it moves, then to onOffset and onStop when it ends or is
 * lost. Update handles the grabbed touch before it looks for new candidates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelSlider : MonoBehaviour
{
    public Rect touchArea;
    /// <summary>
    /// Horizontal travel from a touch's origin that must be exceeded, to the left or right, before
    /// a grab is attempted.
    /// </summary>
    public float grabOffset = 25;

    /// <summary>
    /// Called once per grab attempt; returning false releases the touch instead of grabbing it, and
    /// when null every attempt succeeds.
    /// </summary>
    public Func<PanelSlider, bool> onStart;
    public Action<PanelSlider, float> onStop;
    public Action<PanelSlider, float> onOffset;

    private PPTouchLayer _touchLayer;
    private PPTouchInfo _currentTouch;
    private readonly List<PPTouchInfo> _touches = new List<PPTouchInfo>(1);
    private Vector2 _center;

    /// <summary>
    /// Resolved lazily and cached: the layer of a TouchLayerArea on this object if there is one,
    /// otherwise the ground layer of the current touch manager.
    /// </summary>
    public PPTouchLayer touchLayer
    {
        get
        {
            if (_touchLayer == null)
            {
                var area = GetComponent<TouchLayerArea>();
                if (area != null)
                {
                    _touchLayer = area.Layer;
                }
            }
            if (_touchLayer == null)
            {
                _touchLayer = PPTouchManager.current.groundLayer;
            }
            return _touchLayer;
        }
        set { _touchLayer = value; }
    }

    public bool grabbed
    {
        get { return _currentTouch != null; }
    }

    public float offset
    {
        get
        {
            if (_currentTouch == null)
            {
                return 0f;
            }
            return _currentTouch.Position.x - _currentTouch.Origin.x;
        }
    }

    void Update()
    {
        // Runs first so that a touch ending this frame frees the slider for a new candidate in the
        // same frame.
        if (_currentTouch != null)
        {
            ProcessCurrentTouch();
        }
        if (_currentTouch == null)
        {
            ProcessTouches();
        }
    }

    void OnEnable()
    {
        // The touch area stays anchored at this position until the next enable, even if the object
        // moves.
        _center = transform.position;
    }

    void OnDisable()
    {
        // Disabling ends a grab as if the touch had ended, but only onStop is raised, not
        // onOffset.
        if (_currentTouch != null)
        {
            if (onStop != null)
            {
                onStop(this, _currentTouch.Position.x - _currentTouch.Origin.x);
            }
            _currentTouch.Release();
            _currentTouch = null;
        }
        for (var i = _touches.Count - 1; i >= 0; --i)
        {
            _touches[i].Release();
        }
        _touches.Clear();
    }

    void OnDestroy()
    {
        onStart = null;
        onStop = null;
        onOffset = null;
    }

    private void ProcessCurrentTouch()
    {
        switch (_currentTouch.State)
        {
            case PPTouchState.Lost:
            case PPTouchState.Ended:
                // The offset is read before release, so both callbacks get the same final value.
                var offset = _currentTouch.Position.x - _currentTouch.Origin.x;
                _currentTouch.Release();
                _currentTouch = null;
                if (onOffset != null)
                {
                    onOffset(this, offset);
                }
                if (onStop != null)
                {
                    onStop(this, offset);
                }
                break;
            case PPTouchState.Moved:
                if (onOffset != null)
                {
                    onOffset(this, _currentTouch.Position.x - _currentTouch.Origin.x);
                }
                break;
        }
    }

    private void ProcessTouches()
    {
        for (var i = _touches.Count - 1; i >= 0; --i)
        {
            var touch = _touches[i];
            if (touch.State == PPTouchState.Ended || touch.State == PPTouchState.Lost ||
                touch.IsRetainedExclusive)
            {
                touch.Release();
                _touches.RemoveAt(i);
            }
            else if (touch.State == PPTouchState.Moved)
            {
                var offset = touch.Position.x - touch.Origin.x;
                // Example: origin x 100 and position x 130 give 30, which exceeds the default 25;
                // position 80 gives -20 and keeps waiting.
                if (Mathf.Abs(offset) > grabOffset)
                {
                    var validStart = true;
                    if (onStart != null)
                    {
                        validStart = onStart(this);
                    }
                    if (validStart)
                    {
                        touch.UpgradeToExclusive();
                        _currentTouch = touch;
                    }
                    else
                    {
                        touch.Release();
                    }
                    _touches.RemoveAt(i);
                    break;
                }
            }
        }
        // Склер всех остальных касаний.
        if (_currentTouch != null)
        {
            for (var i = _touches.Count - 1; i >= 0; --i)
            {
                _touches[i].Release();
            }
            _touches.Clear();
            if (onOffset != null)
            {
                onOffset(this, _currentTouch.Position.x - _currentTouch.Origin.x);
            }
            return;
        }
        // Получение новых касаний.
        for (var i = touchLayer.Touches.Count - 1; i >= 0; --i)
        {
            var touch = touchLayer.Touches[i];
            // Only touches in the Began state that no one holds exclusively and that start inside
            // touchArea are retained; while a grab is active this step is never reached.
            if (touch.State != PPTouchState.Began || touch.IsRetainedExclusive ||
                !touchArea.Contains(touch.Position - _center))
            {
                continue;
            }
            _touches.Add(touch.Retain());
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        PPGizmos.DrawRect(touchArea, transform.position, Vector2.one);
    }
}
