/*
 * Moves target back and forth between its origin and origin plus offset along an easing curve,
 * from a coroutine that advances elapsed time each frame. The registered opacity controller stops
 * the motion when opacity drops to zero and restarts it from the same elapsed time when opacity
 * rises again.
 */
using System.Collections;
using UnityEngine;

public class PositionPulse : MonoBehaviour, IPPOpacityControllable
{
    public Transform target;
    public Vector3 offset;
    public float period;
    public EasingType easing;
    public PPOpacityController opacityController;

    private float _elapsed;
    private bool _originSet;
    private Vector3 _origin;
    private EasingFunc _easing;
    private bool _animating;
    private bool _visible = true;

    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        var visible = value > 0f;
        if (visible == _visible)
        {
            return;
        }
        _visible = visible;
        if (_visible)
        {
            // The Unity null check on this skips destroyed components, and inactive objects cannot
            // run coroutines; starting by name is what lets StopCoroutine("Animate") stop it.
            if (this && gameObject.activeInHierarchy && !_animating)
            {
                _animating = true;
                StartCoroutine("Animate");
            }
        }
        else
        {
            if (_animating)
            {
                _animating = false;
                StopCoroutine("Animate");
            }
        }
    }

    public Vector3 origin
    {
        // Until assigned, this reads the current local position; assigning it before Start keeps
        // Start from overwriting it.
        get { return _originSet ? _origin : target.localPosition; }
        set
        {
            _origin = value;
            _originSet = true;
        }
    }

    public void Refresh()
    {
        // PingPong makes one out-and-back take twice period. With period 2 and elapsed 3, k is 0.5
        // and the target sits halfway; period must be non-zero.
        var k = Mathf.PingPong(_elapsed, period)/period;
        if (_easing != null)
        {
            k = _easing(0f, 1f, k);
        }
        target.localPosition = _origin + k*offset;
    }

    void Start()
    {
        _easing = Easings.easings[easing];
        if (!_originSet)
        {
            _origin = target.localPosition;
            _originSet = true;
        }
        if (opacityController)
        {
            opacityController.Register(this);
        }
        // _visible may already be false here if the controller reported zero opacity earlier.
        if (_visible && !_animating)
        {
            _animating = true;
            StartCoroutine("Animate");
        }
    }

    private IEnumerator Animate()
    {
        for (; ;)
        {
            yield return null;
            _elapsed += Time.deltaTime;
            Refresh();
        }
    }

    void OnDestroy()
    {
        if (opacityController)
        {
            opacityController.Unregister(this);
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, transform.position + offset);
    }
}
