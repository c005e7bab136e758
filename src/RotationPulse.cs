/*
 * Swings the local rotation of target about Z between angleFrom and angleTo on top of an origin
 * rotation, along an easing curve driven by a coroutine. The registered opacity controller stops
 * the swing at zero opacity and restarts it, keeping the elapsed time, when opacity becomes
 * positive.
 */
using System.Collections;
using UnityEngine;

public class RotationPulse : MonoBehaviour, IPPOpacityControllable
{
    public Transform target;
    public float angleFrom;
    public float angleTo;
    public float period;
    public EasingType easing;
    public PPOpacityController opacityController;

    private float _elapsed;
    private bool _originSet;
    private Quaternion _origin;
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
            // Skips destroyed or inactive objects; starting by name lets StopCoroutine("Animate")
            // stop it.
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

    public Quaternion origin
    {
        // Falls back to the current local rotation until assigned; assigning before Start fixes
        // the base rotation.
        get { return _originSet ? _origin : target.localRotation; }
        set
        {
            _origin = value;
            _originSet = true;
        }
    }

    public void Refresh()
    {
        var k = Mathf.PingPong(_elapsed, period)/period;
        if (_easing != null)
        {
            k = _easing(0f, 1f, k);
        }
        // LerpAngle takes the shorter way round: from 350 to 10 at k 0.5 it gives 360, that is 0
        // degrees, not 180. The swing is applied after origin, so it turns about origin's own Z
        // axis.
        target.localRotation = _origin * Quaternion.Euler(0f, 0f, Mathf.LerpAngle(angleFrom, angleTo, k));
    }

    void Start()
    {
        _easing = Easings.easings[easing];
        if (!_originSet)
        {
            _origin = target.localRotation;
            _originSet = true;
        }
        if (opacityController)
        {
            opacityController.Register(this);
        }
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
        // Draws the two limit directions as 10-unit lines about world Z, without origin.
        var p = 10f*Vector3.up;
        Gizmos.DrawLine(transform.position, transform.position + Quaternion.Euler(0f, 0f, angleFrom)*p);
        Gizmos.DrawLine(transform.position, transform.position + Quaternion.Euler(0f, 0f, angleTo)*p);
    }
}
