/*
 * Checks one battle turn: the tile map the scene builds for the acting stack, the accents drawn on
 * tiles, and how taps, drags, keys and hovering become moves, strikes, activations or nothing.
 * Setup places a left stack at (1,2), a three-creature enemy at (enemyX,2), a second right stack
 * at (6,4), an activatable obstacle at (0,2) and an activatable tile at (1,3), then begins. Most
 * tests read scene.lastStack, lastAction and lastTarget to see what the scene took from the input.
 */
using RalteNex;
using UnityEngine;
using Xunit;

public class BattleTurnTests : BattleTestBase
{
    private CreatureStack stack;
    private CreatureStack enemy;

    /// <summary>
    /// The default enemyX of 2 puts the enemy next to the stack; 3 leaves one tile between them.
    /// </summary>
    private void Setup(int enemyX = 2)
    {
        stack = Stack<ActionMelee>(left, 1, 2);
        enemy = Stack<ActionMelee>(right, enemyX, 2, 3);
        Stack<ActionMelee>(right, 6, 4);
        Tile(0, 2).isObstacle = true;
        Tile(0, 2).canActivate = true;
        Tile(1, 3).canActivate = true;
        Begin();
    }

    [Fact]
    public void TurnFillsTheMapAndAccents()
    {
        Setup();
        Assert.Same(stack, scene.currentStack);
        Assert.Same(stack.creature.defaultAction, scene.currentAction);
        // With two action points, (1,1) is one step away and is Move, (1,0) is two steps and is
        // MoveLast, and (4,0) is beyond reach and is None.
        Assert.Equal(BattleTileType.Self, scene.map[1, 2].type);
        Assert.Equal(BattleTileType.Move, scene.map[1, 1].type);
        Assert.Equal(BattleTileType.MoveLast, scene.map[1, 0].type);
        Assert.Equal(BattleTileType.None, scene.map[4, 0].type);
        Assert.Equal(BattleTileType.Activate, scene.map[0, 2].type);
        // (1,3) is both reachable and activatable, so it gets the combined MoveActivate type.
        Assert.Equal(BattleTileType.MoveActivate, scene.map[1, 3].type);
        Assert.Equal(BattleTileType.Action, scene.map[2, 2].type);

        Assert.Equal(FieldTileAccent.Selected, Tile(1, 2).accent);
        Assert.Equal(FieldTileAccent.Move, Tile(1, 1).accent);
        Assert.Equal(FieldTileAccent.MoveLast, Tile(1, 0).accent);
        Assert.Equal(FieldTileAccent.Obstacle, Tile(0, 2).accent);
        Assert.Equal(FieldTileAccent.Enemy, Tile(2, 2).accent);
        // The second enemy at (6,4) gets no accent, unlike the adjacent enemy at (2,2).
        Assert.Equal(FieldTileAccent.None, Tile(6, 4).accent);
        Assert.True(scene.indicationShown);
    }

    [Fact]
    public void TapOnAMoveTileMovesTheStackAndRunsAgain()
    {
        Setup();
        // Moving one tile leaves one action point, and the same stack keeps the turn.
        TapTile(1, 1);
        Assert.Same(Tile(1, 1), stack.tile);
        Assert.Same(stack, Tile(1, 1).creature);
        Assert.Null(Tile(1, 2).creature);
        Assert.Equal(1, stack.GetActionPoints());
        Assert.Same(stack, scene.currentStack);
        Assert.Equal(BattleTileType.Self, scene.map[1, 1].type);
        // From (1,1), (1,0) is now the last step the stack can take.
        Assert.Equal(BattleTileType.MoveLast, scene.map[1, 0].type);
        Assert.Equal(stack.transform.position, (Vector3)At(1, 1));

        // A press on (1,0) that ends 30 units away is not taken as a tap, so the stack does not
        // move.
        Drag(At(1, 0), At(1, 0) + new Vector2(30f, 0f));
        Assert.Same(Tile(1, 1), stack.tile);
    }

    [Fact]
    public void PressLetGoOnAnotherTileGivesNothing()
    {
        Setup();
        // Pressing 4 units left of the border between (1,1) and (2,1) and letting go 4 units right
        // of it starts and ends on different tiles, which gives no action.
        var border = new Vector2((At(1, 1).x + At(2, 1).x) / 2f, At(1, 1).y);
        Drag(border - new Vector2(4f, 0f), border + new Vector2(4f, 0f));
        Assert.Same(Tile(1, 2), stack.tile);
        Assert.Same(stack, scene.currentStack);
    }

    [Fact]
    public void MeleeStrikesAnAdjacentEnemy()
    {
        Setup();
        // After striking, the turn passes to the enemy stack.
        TapTile(2, 2);
        Assert.Same(stack, scene.lastStack);
        Assert.Equal(BattleScenePlayerAction.Action, scene.lastAction);
        Assert.Same(Tile(2, 2), scene.lastTarget);
        Assert.Same(enemy, scene.currentStack);
    }

    [Fact]
    public void MeleeMovesBesideAnEnemyItCanReachThenStrikes()
    {
        // With the enemy at (3,2), one tap moves the stack to (2,2) and then strikes, with the
        // enemy's tile kept as the target.
        Setup(3);
        Assert.Equal(FieldTileAccent.Enemy, Tile(3, 2).accent);
        TapTile(3, 2);
        Assert.Same(Tile(2, 2), stack.tile);
        Assert.Same(stack, scene.lastStack);
        Assert.Equal(BattleScenePlayerAction.Action, scene.lastAction);
        Assert.Same(Tile(3, 2), scene.lastTarget);
    }

    [Fact]
    public void UnreachableEnemyGivesNothing()
    {
        Setup();
        // The unreachable enemy ignores the tap, and the turn still waits for input, as the
        // following Space press is recorded as Defend.
        TapTile(6, 4);
        Assert.Same(stack, scene.currentStack);
        Assert.Null(scene.lastStack);
        Key(KeyCode.Space);
        Assert.Equal(BattleScenePlayerAction.Defend, scene.lastAction);
    }

    [Fact]
    public void ActivateNextToTheStackOrAfterAMove()
    {
        // The obstacle is set before Setup so that the first map already marks it Activate.
        Tile(3, 0).isObstacle = true;
        Tile(3, 0).canActivate = true;
        Setup();
        Assert.Equal(BattleTileType.Activate, scene.map[3, 0].type);
        TapTile(3, 0);
        Assert.Equal(BattleScenePlayerAction.Activate, scene.lastAction);
        Assert.Same(Tile(3, 0), scene.lastTarget);
        // The stack moved to (2,1) before activating (3,0).
        Assert.Same(Tile(2, 1), stack.tile);

        // Two Space presses bring the turn back to the left stack.
        Key(KeyCode.Space);
        Key(KeyCode.Space);
        Assert.Same(stack, scene.currentStack);
        // Activation is still offered after a move in the same turn.
        TapTile(1, 1);
        TapTile(0, 2);
        Assert.Equal(BattleScenePlayerAction.Activate, scene.lastAction);
        Assert.Same(Tile(0, 2), scene.lastTarget);
    }

    [Fact]
    public void HoveringAnEnemyPreviewsTheDamage()
    {
        Setup();
        // Hovering with no button pressed marks the tile and shows the damage preview on the
        // enemy.
        Input.mousePosition = At(2, 2);
        Step();
        var indicator = enemy.indication.damageIndicator;
        Assert.Equal(FieldTileBorder.Hover, Tile(2, 2).border);
        Assert.True(indicator.isActive);
        // 20 equals 10 creatures times minDamage 2; 30 equals the enemy's 3 creatures times 10
        // health, below 10 times maxDamage 4.
        Assert.Equal(20, indicator.min);
        Assert.Equal(30, indicator.max);

        // Moving the pointer to an empty tile hides the preview and clears the hover border.
        Input.mousePosition = At(4, 4);
        Step();
        Assert.False(indicator.isActive);
        Assert.Equal(FieldTileBorder.None, Tile(2, 2).border);
    }

    [Fact]
    public void TapOffTheFieldOrOnAHiddenTileShowsTheBarsWhileHeldAndACancelledTouchHidesThem()
    {
        // The loop checks an off-field point and a hidden tile the same way: bars show while the
        // press is held and hide on release.
        Tile(6, 0).isHidden = true;
        Setup();
        foreach (var point in new[] { new Vector2(900f, 700f), At(6, 0) })
        {
            Input.mousePosition = point;
            Input.SetMouseButton(0, true);
            Step(2);
            Assert.True(scene.barsShown);
            Input.SetMouseButton(0, false);
            Step();
            Assert.False(scene.barsShown);
        }
        // None of these presses took an action, so the stack still has the turn.
        Assert.Same(stack, scene.currentStack);
        Input.SetMouseButton(0, true);
        Step(2);
        Input.SetMouseButton(0, false);
        // The release lands in a paused frame, which is taken as a cancelled touch; bars hide, and
        // a later tap still moves the stack.
        Engine.Pause(true);
        Step();
        Engine.Pause(false);
        Assert.False(scene.barsShown);
        TapTile(1, 1);
        Assert.Same(Tile(1, 1), stack.tile);
    }
}
