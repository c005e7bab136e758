/*
 * Checks small animation components by stepping fixed frame times and reading the transforms,
 * opacity, renderer flags or material values they change. The covered behaviours are pulses
 * between two ends, animation held while an opacity controller is transparent, constant spins, a
 * wrapping texture scroll, a sprite bounce tied to its animation clip and a component that removes
 * itself.
 */
using UnityEngine;
using Xunit;

public class ComponentTests : TestBase
{
    /// <summary>
    /// Compares each axis to three decimal places.
    /// </summary>
    private static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.Equal(expected.x, actual.x, 3);
        Assert.Equal(expected.y, actual.y, 3);
        Assert.Equal(expected.z, actual.z, 3);
    }

    /// <summary>
    /// Rotations are checked by where they send this unit x vector.
    /// </summary>
    private static readonly Vector3 Right = new Vector3(1f, 0f, 0f);

    [Fact]
    public void PulsesSwingBetweenTheirEndsOncePerPeriod()
    {
        var go = new GameObject("Pulses");
        var controller = go.AddComponent<PPOpacityController>();
        // Half a period from 0.2 towards 1 gives 0.2 + 0.8 × 0.5 = 0.6.
        Build<OpacityPulse>(go, p => { p.opaque = controller; p.startValue = 0.2f; p.stopValue = 1f; p.period = 1f; });
        var moved = new GameObject("Moved").transform;
        var position = Build<PositionPulse>(new GameObject("Position"), p => { p.target = moved; p.offset = new Vector3(10f, 0f, 0f); p.period = 1f; });
        // The origin is set after Build has activated the pulse.
        position.origin = new Vector3(5f, 0f, 0f);
        var turned = new GameObject("Turned").transform;
        // The asserted angle at one second is 0 (Right unchanged), so the swing from 350 to 10
        // passes through 0 degrees, not 180.
        Build<RotationPulse>(new GameObject("Rotation"), p => { p.target = turned; p.angleFrom = 350f; p.angleTo = 10f; p.period = 1f; });
        var scaled = new GameObject("Scaled").transform;
        // The asserted 2 at half a period lies midway between a scale of 1 and the target 3.
        Build<ScalePulse>(new GameObject("Scale"), p => { p.target = scaled; p.targetScale = new Vector3(3f, 3f, 3f); p.period = 1f; });

        Step(1, 0.5f);
        Assert.Equal(0.6f, controller.opacity, 3);
        AssertNear(new Vector3(2f, 2f, 2f), scaled.localScale);
        Step(1, 0.5f);
        Assert.Equal(1f, controller.opacity, 3);
        AssertNear(new Vector3(10f, 0f, 0f), moved.localPosition);
        AssertNear(Right, turned.localRotation * Right);
        Step(1, 0.5f);
        AssertNear(new Vector3(15f, 0f, 0f), moved.localPosition);
        AssertNear(Quaternion.Euler(0f, 0f, 10f) * Right, turned.localRotation * Right);
    }

    [Fact]
    public void AnimationPausesWhileTheControllerIsTransparent()
    {
        var go = new GameObject("Paused");
        var controller = go.AddComponent<PPOpacityController>();
        var moved = new GameObject("Moved").transform;
        // The position pulse and both scrolls share the one controller.
        Build<PositionPulse>(go, p => { p.target = moved; p.offset = new Vector3(10f, 0f, 0f); p.period = 1f; p.opacityController = controller; });
        var renderer = go.AddComponent<Renderer>();
        var scroll = Build<ScrollTexture>(go, s => s.OpacityController = controller);
        var invertedObject = new GameObject("Inverted");
        invertedObject.AddComponent<Renderer>();
        var inverted = Build<ScrollTexture>(invertedObject, s => { s.OpacityController = controller; s.Invert = true; });
        // Two frames of 0.25 s give 0.5 s of pulse time.
        Step(2, 0.25f);
        Assert.Equal(2.5f, moved.localPosition.x, 3);
        Assert.False(inverted.enabled);

        // While the controller is transparent, pulse time is held at 2.5, the scroll and its
        // renderer turn off, and the inverted scroll turns on.
        controller.opacity = 0f;
        Step(2, 0.25f);
        Assert.Equal(2.5f, moved.localPosition.x, 3);
        Assert.False(scroll.enabled);
        Assert.False(renderer.enabled);
        Assert.True(inverted.enabled);

        // Time resumes from where it stopped: position 2.5 becomes 7.5 after 0.5 s more.
        controller.opacity = 1f;
        Step(2, 0.25f);
        Assert.Equal(7.5f, moved.localPosition.x, 3);
        Assert.True(scroll.enabled);
        Assert.True(renderer.enabled);
    }

    [Fact]
    public void SpinsTurnAtTheirSpeedAndScrollWraps()
    {
        // At 90 degrees a second, one second turns each object a quarter turn.
        var z = Build<Rotation>(new GameObject("Z"), r => r.speed = 90f);
        var y = Build<RotationY>(new GameObject("Y"), r => r.speed = 90f);
        var go = new GameObject("Scroll");
        var renderer = go.AddComponent<Renderer>();
        go.AddComponent<ScrollTexture>().Speed = 0.4f;
        Step(2, 0.5f);
        AssertNear(new Vector3(0f, 1f, 0f), z.transform.localRotation * Right);
        // A quarter turn about y sends x to negative z.
        AssertNear(new Vector3(0f, 0f, -1f), y.transform.localRotation * Right);
        // Scrolling at 0.4 for one second gives a shift of 0.4.
        Assert.Equal(0.4f, renderer.material.GetFloat("Shift"), 3);
        Step(3, 0.5f);
        // After 2.5 s the shift reaches 0.4 × 2.5 = 1.0 and wraps to 0.
        Assert.Equal(0f, renderer.material.GetFloat("Shift"), 3);
    }

    [Fact]
    public void SpriteBounceFollowsItsClipWhileVisible()
    {
        var go = new GameObject("Bounce");
        var controller = go.AddComponent<PPOpacityController>();
        controller.opacity = 0f;
        var bounce = go.AddComponent<SpriteBounce>();
        // The Animation and PPSprite are read back without being added here, so adding
        // SpriteBounce gives the object both.
        var animation = go.GetComponent<Animation>();
        var sprite = go.GetComponent<PPSprite>();
        sprite.opacityController = controller;
        Step();
        Assert.False(animation.isPlaying);

        // Playback follows the opacity change at once, without a frame step.
        controller.opacity = 1f;
        Assert.True(animation.isPlaying);
        bounce.animatedScale = new Vector2(2f, 2f);
        // The animated scale is copied into the sprite each frame.
        Step();
        Assert.True(sprite.scale == new Vector2(2f, 2f));
        // A scale set on the sprite is copied back into animatedScale on the next frame.
        sprite.scale = new Vector2(3f, 3f);
        Step();
        Assert.True(bounce.animatedScale == new Vector2(3f, 3f));

        // Turning transparent stops playback and resets the sprite scale to one.
        controller.opacity = 0f;
        Assert.False(animation.isPlaying);
        Assert.True(sprite.scale == Vector2.one);
    }

    [Fact]
    public void PhoneOffsetRemovesItself()
    {
        var go = new GameObject("Phone");
        go.AddComponent<PhoneOffset>();
        // One frame is enough for the component to be gone.
        Step();
        Assert.Null(go.GetComponent<PhoneOffset>());
    }
}
