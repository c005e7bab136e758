using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TouchTests : TestBase
{
    /// <summary>
    /// Each callback appends a tagged string here, so tests can check both the order and the count
    /// of reports.
    /// </summary>
    private readonly List<string> events = new List<string>();

    /// <summary>
    /// Builds a slider whose touch area spans -100 to 100 on both axes. onStart returns allow, so
    /// passing false vetoes every grab. The single Step runs a frame before the test drives input.
    /// </summary>
    private PanelSlider Panel(bool allow = true)
    {
        var panel = new GameObject("Panel").AddComponent<PanelSlider>();
        panel.touchArea = new Rect(-100f, -100f, 200f, 200f);
        panel.onStart = p => allow;
        panel.onOffset = (p, offset) => events.Add("offset " + offset);
        panel.onStop = (p, offset) => events.Add("stop " + offset);
        Step();
        return panel;
    }

    /// <summary>
    /// Presses at the start and holds at the end for a few frames.
    /// </summary>
    private static void Swipe(float fromX, float toX)
    {
        // Holding for three frames after the move yields three offset reports at the final
        // position.
        Input.mousePosition = new Vector3(fromX, 0f, 0f);
        Input.SetMouseButton(0, true);
        Step();
        Input.mousePosition = new Vector3(toX, 0f, 0f);
        Step(3);
    }

    private static void Release()
    {
        // Two frames after the button goes up give the slider time to report its stop.
        Input.SetMouseButton(0, false);
        Step(2);
    }

    [Fact]
    public void SwipeIsGrabbedPastItsOffsetAndReportsItsStop()
    {
        var panel = Panel();
        Swipe(0f, 50f);
        Assert.True(panel.grabbed);
        Assert.Equal(50f, panel.offset);
        Release();
        Assert.False(panel.grabbed);
        // Three held frames give three "offset 50" entries, and the release adds one "stop 50".
        Assert.Equal(new[] { "offset 50", "offset 50", "offset 50", "stop 50" }, events);

        // The test expects a 20-unit swipe to add nothing, so the count stays at 4.
        Swipe(0f, 20f);
        Release();
        Assert.Equal(4, events.Count);
    }

    [Fact]
    public void VetoedGrabIsDropped()
    {
        var panel = Panel(false);
        Swipe(0f, 50f);
        Assert.False(panel.grabbed);
        Release();
        Assert.Empty(events);
    }

    [Fact]
    public void PressOutsideTheAreaOrOnAnotherLayerIsIgnored()
    {
        var panel = Panel();
        // A press at x=150 starts outside the -100..100 area, so nothing may be reported.
        Swipe(150f, 250f);
        Release();
        // This second area covers the press at the origin, and the panel is expected to lose that
        // press to it.
        var other = new GameObject("Other").AddComponent<TouchLayerArea>();
        other.area = new Rect(-50f, -50f, 100f, 100f);
        Swipe(0f, 50f);
        Assert.False(panel.grabbed);
        Release();
        Assert.Empty(events);
    }

    [Fact]
    public void DisablingMidDragReportsTheStopAndReleases()
    {
        var panel = Panel();
        Swipe(0f, -60f);
        var touch = PPTouchManager.current.groundLayer.Touches[0];
        Assert.True(touch.IsRetainedExclusive);
        // Disabling must report the stop at -60 and drop the exclusive hold at once, with no Step
        // between.
        panel.enabled = false;
        Assert.Equal("stop -60", events[events.Count - 1]);
        Assert.False(touch.IsRetainedExclusive);
        Release();
    }

    [Fact]
    public void TapInsideAButtonRaisesItsEventOnce()
    {
        var button = new GameObject("Buy").AddComponent<PPButtonBase>();
        var purchases = 0;
        button.onTap += Game.OnPurchaseTap;
        System.Action purchased = () => purchases++;
        Game.PurchaseClicked += purchased;
        Tap(new Vector2(5f, 5f));
        Step(2);
        // Neither drag may count as a tap, so only the tap above raises a purchase.
        Drag(new Vector2(5f, 5f), new Vector2(15f, 15f));
        Drag(new Vector2(5f, 5f), new Vector2(100f, 5f));
        // The handler is removed before asserting, so a failed assert still leaves no handler on
        // the static event.
        Game.PurchaseClicked -= purchased;
        Assert.Equal(1, purchases);
        // These points bracket the button's edge between 19 and 21 units.
        Assert.True(button.CheckPosition(new Vector2(19f, -19f)));
        Assert.False(button.CheckPosition(new Vector2(21f, 0f)));
    }

    [Fact]
    public void TrialChangesOnlyOnAChange()
    {
        var changes = 0;
        System.Action changed = () => changes++;
        Game.TrialChanged += changed;
        // Trace: false→false raises nothing, true counts 1, true again stays 1, false counts 2.
        Game.SetTrial(false);
        Assert.Equal(0, changes);
        Game.SetTrial(true);
        Game.SetTrial(true);
        Assert.True(Game.IsTrial);
        Game.SetTrial(false);
        Game.TrialChanged -= changed;
        Assert.Equal(2, changes);
        Assert.False(Game.IsTrial);
    }
}
