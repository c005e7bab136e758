/*
 * Plays this object's Animation while the sprite's opacity controller reports positive opacity,
 * and keeps animatedScale and the sprite's scale in step while the clip runs. Hiding stops the
 * clip and restores the scale the sprite had at Start; showing it again resets to that scale and
 * restarts the clip.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof (Animation))]
[RequireComponent(typeof (PPSprite))]
public class SpriteBounce : MonoBehaviour, IPPOpacityControllable
{
    [HideInInspector] public Vector2 animatedScale;

    private PPSprite _sprite;
    private IEnumerator _animation;
    private Vector2 _scale;
    private Vector2 _originalScale;
    /// <summary>
    /// Null until the first opacity report, so that the first report always acts.
    /// </summary>
    bool? _state;

    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        var state = value > 0f;
        if (_state == state)
        {
            return;
        }
        _state = state;
        if (state)
        {
            if (_animation == null && this && gameObject.activeInHierarchy)
            {
                _sprite.scale = _originalScale;
                StartCoroutine(_animation = AnimateCoroutine());
            }
        }
        else
        {
            if (_animation != null)
            {
                StopCoroutine(_animation);
                _animation = null;
                animation.Stop();
                _sprite.scale = _originalScale;
            }
        }
    }

    void Start()
    {
        _sprite = GetComponent<PPSprite>();
        _scale = _originalScale = _sprite.scale;
        if (_sprite.opacityController)
        {
            _sprite.opacityController.Register(this);
        }
    }

    IEnumerator AnimateCoroutine()
    {
        var a = animation;
        a.Play();
        while (a.isPlaying)
        {
            // A change to animatedScale since the last frame wins and is pushed to the sprite;
            // otherwise an outside change to the sprite's scale is copied back. _scale remembers
            // the last value the two shared.
            if (animatedScale != _scale)
            {
                _sprite.scale = _scale = animatedScale;
            }
            else if (_sprite.scale != _scale)
            {
                animatedScale = _scale = _sprite.scale;
            }
            yield return null;
        }
        _animation = null;
    }

    void OnDestroy()
    {
        if (_sprite && _sprite.opacityController)
        {
            _sprite.opacityController.Unregister(this);
        }
    }
}
