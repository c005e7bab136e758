/*
 * Drives a battle scene through keys, buttons and the mouse, and checks what the scene records as
 * the player's choice. Each test places stacks and calls Begin. It then feeds input through Key,
 * TapButton or the Input setters followed by Step, and reads scene.lastStack, lastAction and
 * currentAction. A null lastStack shows that the input was swallowed, for example while a popup is
 * open.
 */
using System.Linq;
using RalteNex;
using UnityEngine;
using Xunit;

public class BattleInputTests : BattleTestBase
{
    private CreatureStack stack;
    private CreatureStack enemy;

    /// <summary>
    /// Puts one melee stack on each side. The two numbers are the pair that Tile and At take, so
    /// the enemy stands on tile (2, 2).
    /// </summary>
    private void Setup()
    {
        stack = Stack<ActionMelee>(left, 1, 2);
        enemy = Stack<ActionMelee>(right, 2, 2);
    }

    /// <summary>
    /// Gives null when no live component of the type sits in an active hierarchy, so a popup that
    /// was destroyed and one that was only deactivated both read as gone.
    /// </summary>
    private static T Find<T>() where T : Object
    {
        return (T)Object.FindObjectOfType(typeof(T));
    }

    private void AssertChoice(CreatureStack chooser, BattleScenePlayerAction action)
    {
        Assert.Same(chooser, scene.lastStack);
        Assert.Equal(action, scene.lastAction);
    }

    /// <summary>
    /// The asserts fix the turn order: after the first stack waits, the next key is recorded for
    /// the enemy. The eye button toggles the bars and stores 1 or 0 under EyeModeActive. Left Alt
    /// shows the bars only while it is held, and the change is read only after Step.
    /// </summary>
    [Fact]
    public void KeysAndButtonsGiveTheirChoices()
    {
        Setup();
        Begin();
        Key(KeyCode.W);
        AssertChoice(stack, BattleScenePlayerAction.Wait);
        Key(KeyCode.Space);
        AssertChoice(enemy, BattleScenePlayerAction.Defend);
        Key(KeyCode.W);
        TapButton(scene.waitButton);
        Assert.Same(enemy, scene.lastStack);
        TapButton(scene.defenseButton);
        AssertChoice(stack, BattleScenePlayerAction.Defend);

        TapButton(scene.waitButton);
        AssertChoice(stack, BattleScenePlayerAction.Wait);
        TapButton(scene.eyeButton);
        Assert.True(scene.barsShown);
        Assert.Equal(1, PlayerPrefs.GetInt("EyeModeActive"));
        TapButton(scene.eyeButton);
        Assert.False(scene.barsShown);
        Assert.Equal(0, PlayerPrefs.GetInt("EyeModeActive"));
        Input.SetKey(KeyCode.LeftAlt, true);
        Step();
        Assert.True(scene.barsShown);
        Input.SetKey(KeyCode.LeftAlt, false);
        Step();
        Assert.False(scene.barsShown);
    }

    /// <summary>
    /// Selecting an action changes only currentAction and the button's selection. Escape, or a
    /// second tap on the button, goes back to the default action, and no choice is recorded.
    /// </summary>
    [Fact]
    public void SpecialActionIsSelectedAndUnselected()
    {
        Setup();
        var special = stack.gameObject.AddComponent<ActionRanged>();
        stack.creature.specialAction = special;
        Begin();
        Key(KeyCode.S);
        Assert.Same(special, scene.currentAction);
        Assert.True(scene.specialButton.isSelected);
        Key(KeyCode.Escape);
        Assert.Same(stack.creature.defaultAction, scene.currentAction);
        TapButton(scene.specialButton);
        Assert.Same(special, scene.currentAction);
        TapButton(scene.specialButton);
        Assert.False(scene.specialButton.isSelected);
        Assert.Null(scene.lastStack);
    }

    /// <summary>
    /// While the alert is open, a wait records nothing. Assert.False on the alert uses the engine's
    /// bool conversion, which is false once the alert is destroyed.
    /// </summary>
    [Fact]
    public void UnavailableSpecialOpensAnAlertWithItsReason()
    {
        Setup();
        var special = stack.gameObject.AddComponent<ActionMelee>();
        special.available = false;
        special.availabilityDescription = "Too tired";
        stack.creature.specialAction = special;
        Begin();
        Key(KeyCode.S);
        var alert = Find<AlertPopup>();
        Assert.Equal("Too tired", alert.message);
        Key(KeyCode.W);
        Assert.Null(scene.lastStack);
        TapButton(alert.okButton);
        Assert.False(alert);
        Key(KeyCode.W);
        AssertChoice(stack, BattleScenePlayerAction.Wait);
    }

    /// <summary>
    /// Picking the bolt marks the enemy's tile as a target tile. A spell marked unavailable records
    /// nothing when tapped. An available one is recorded as an Action with no target, and the turn
    /// then passes to the enemy.
    /// </summary>
    [Fact]
    public void RageSpellsAreChosenFromThePanel()
    {
        Setup();
        var heal = AddSpell(left, false);
        var bolt = AddSpell(left, true);
        Begin();
        Key(KeyCode.M);
        Key(KeyCode.W);
        TapButton(left.spellButtons[1]);
        Assert.Same(bolt, scene.currentAction);
        Assert.Equal(FieldTileAccent.TargetTile, Tile(2, 2).accent);
        Key(KeyCode.Escape);
        Assert.Same(stack.creature.defaultAction, scene.currentAction);

        TapButton(scene.rageButton);
        TapButton(left.closeButton);
        Key(KeyCode.M);
        heal.available = false;
        TapButton(left.spellButtons[0]);
        Assert.Null(scene.lastStack);
        heal.available = true;
        TapButton(left.spellButtons[0]);
        AssertChoice(stack, BattleScenePlayerAction.Action);
        Assert.Null(scene.lastTarget);
        Assert.Same(enemy, scene.currentStack);

        Key(KeyCode.M);
        Key(KeyCode.W);
        AssertChoice(enemy, BattleScenePlayerAction.Wait);
    }

    [Fact]
    public void ExitAsksAndYesLeaves()
    {
        Setup();
        Begin();
        TapButton(scene.exitButton);
        var prompt = Find<PromptPopup>();
        Assert.Equal("Do you want to leave the battle?", prompt.message);
        TapButton(prompt.yesButton);
        AssertChoice(stack, BattleScenePlayerAction.Exit);
        Assert.False(prompt);
    }

    [Fact]
    public void PromptAnsweredNoResumesInput()
    {
        Setup();
        Begin();
        TapButton(scene.exitButton);
        TapButton(Find<PromptPopup>().noButton);
        Assert.Null(Find<PromptPopup>());
        Key(KeyCode.W);
        AssertChoice(stack, BattleScenePlayerAction.Wait);
    }

    /// <summary>
    /// The right button is held for one Step and let go in the next, at the world position of the
    /// enemy's help button. While the info popup is open, a wait records nothing.
    /// </summary>
    [Fact]
    public void RightClickOnAHelpButtonShowsTheUnitInfo()
    {
        Setup();
        Begin();
        Input.mousePosition = enemy.indication.helpButton.transform.position;
        Input.SetMouseButton(1, true);
        Step();
        Input.SetMouseButton(1, false);
        Step();
        var popup = Find<UnitInfoFullPopup>();
        Assert.Same(enemy.creature.metadata, popup.metadata);
        Key(KeyCode.W);
        Assert.Null(scene.lastStack);
        TapButton(popup.closeButton);
        Key(KeyCode.W);
        AssertChoice(stack, BattleScenePlayerAction.Wait);
    }

    /// <summary>
    /// With range 2, the enemy at (2, 2) gets the Enemy accent and the one at (5, 4) gets
    /// EnemyHalf. Every range dot must lie 110 to 185 units from the shooter, and the cast to
    /// Vector2 drops z. After the defend, no dot is still alive.
    /// </summary>
    [Fact]
    public void ShooterShowsItsRangeWhileWaiting()
    {
        ((ActionRanged)Stack<ActionRanged>(left, 1, 2).creature.defaultAction).range = 2;
        Stack<ActionMelee>(right, 2, 2);
        Stack<ActionMelee>(right, 5, 4);
        Begin();
        Assert.Equal(FieldTileAccent.Enemy, Tile(2, 2).accent);
        Assert.Equal(FieldTileAccent.EnemyHalf, Tile(5, 4).accent);
        var dots = Engine.components.OfType<PPSprite>().Where(s => s.startSprite == "dot").ToList();
        Assert.True(dots.Count > 10);
        foreach (var dot in dots)
        {
            var offset = (Vector2)dot.transform.position - At(1, 2);
            var distance = System.Math.Sqrt(offset.x * offset.x + offset.y * offset.y);
            Assert.InRange(distance, 110.0, 185.0);
        }
        Key(KeyCode.Space);
        Assert.DoesNotContain(dots, dot => dot);
    }

    /// <summary>
    /// The tutorial expects hint mode and then defend, each with a null target, since the new array
    /// holds two nulls. A wait it does not expect is cleared both before and after the help button;
    /// the listed defend is recorded.
    /// </summary>
    [Fact]
    public void TutorialClearsAChoiceItDoesNotExpect()
    {
        Setup();
        scene.tutorial = new BattleTutorial();
        scene.tutorial.actions.AddRange(new[] { BattleScenePlayerAction.HintMode, BattleScenePlayerAction.Defend });
        scene.tutorial.targets.AddRange(new FieldTile[2]);
        Begin();
        Key(KeyCode.W);
        Assert.Null(scene.lastStack);
        TapButton(scene.helpButton);
        Key(KeyCode.W);
        Assert.Null(scene.lastStack);
        Key(KeyCode.Space);
        AssertChoice(stack, BattleScenePlayerAction.Defend);
    }
}
