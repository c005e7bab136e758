/*
 * Each frame scales target between its origin scale and targetScale along an easing curve,
 * reaching targetScale after period seconds and returning after another period. Origin can be
 * assigned before Start; otherwise Start takes the current local scale.
 */
using UnityEngine;

public class ScalePulse : MonoBehaviour
{
    public Vector3 targetScale = Vector3.one;
    public Transform target;
    public float period;
    public EasingType easing;

    private float _elapsed;
    private bool _originSet;
    private Vector3 _origin;
    private EasingFunc _easing;

    public Vector3 origin
    {
        get { return _originSet ? _origin : target.localScale; }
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
        // Example: origin (1,1,1), targetScale (2,2,2) and eased k 0.25 give (1.25,1.25,1.25).
        target.localScale = Vector3.Lerp(_origin, targetScale, k);
    }

    void Start()
    {
        _easing = Easings.easings[easing];
        if (!_originSet)
        {
            _origin = target.localScale;
            _originSet = true;
        }
    }

    void Update()
    {
        _elapsed += Time.deltaTime;
        Refresh();
    }
}
