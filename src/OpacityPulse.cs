/*
 * Each frame moves the opacity of the assigned component between startValue and stopValue along
 * the chosen easing curve, sweeping one way in period seconds and then back.
 */
using UnityEngine;

public class OpacityPulse : MonoBehaviour
{
    public Component opaque;
    public float startValue;
    public float stopValue;
    public float period;
    public EasingType easing;

    private IPPOpaque _opaque;
    private float _elapsed;
    private EasingFunc _easing;

    void Start()
    {
        _opaque = (IPPOpaque) opaque;
        _easing = Easings.easings[easing];
    }

    void Update()
    {
        _elapsed += Time.deltaTime;
        var k = Mathf.PingPong(_elapsed, period)/period;
        _opaque.opacity = _easing(startValue, stopValue, k);
    }
}
