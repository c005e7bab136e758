/*
 * Advances a Shift value on this renderer's material each frame while the component is enabled,
 * wrapping it into 0 to 1. The registered opacity controller switches the component and its
 * renderer on when opacity is positive, or, with Invert set, when opacity is below 1.
 */
using UnityEngine;

public class ScrollTexture : MonoBehaviour, IPPOpacityControllable
{
    public PPOpacityController OpacityController;
    public bool Invert;

    public float Speed = 0.2f;
    private float Shift = 0.0f;

    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        if (!this)
        {
            return;
        }
        var active = Invert ? value < 1 : value > 0;
        if (active != enabled)
        {
            enabled = active;
            var renderer = GetComponent<Renderer>();
            if (renderer)
            {
                renderer.enabled = active;
            }
        }
    }

    private void Start()
    {
        if (OpacityController)
        {
            OpacityController.Register(this);
        }
    }

    void Update()
    {
        // Repeat wraps instead of clamping: 0.95 plus 0.1 gives 0.05.
        Shift = Mathf.Repeat(Shift + Speed*Time.deltaTime, 1.0f);
        GetComponent<Renderer>().material.SetFloat("Shift", Shift);
    }

    private void OnDestroy()
    {
        if (OpacityController)
        {
            OpacityController.Unregister(this);
        }
    }
}
