/*
 * Builds a battle fixture on top of TestBase. The constructor lays out a 7 by 5 Field from an
 * inactive tile prototype, two players whose close buttons sit at y -200, an orthographic camera
 * and an inactive BattleScene wired to the field, the camera and seven buttons along y -300. Tests
 * then add stacks and spells, which register themselves with the scene or player, and call Begin
 * to activate the scene. Input helpers turn tile indices into world points from the field and send
 * them through the shared Tap, Drag and frame stepping.
 */
using RalteNex;
using UnityEngine;

/// <summary>
/// A 7 by 5 field with two sides, buttons below the field and a camera that maps screen points to
/// the same world points; stacks are added before Begin starts the turn loop.
/// </summary>
public abstract class BattleTestBase : TestBase
{
    protected readonly Field field;
    protected readonly BattleScene scene;
    protected readonly BattlePlayer left;
    protected readonly BattlePlayer right;

    protected BattleTestBase()
    {
        // The prototype stays inactive, so the template itself does not run as a tile; its
        // sprite's spriteBundle is the bundle added to the same object.
        var prototype = new GameObject("Tile");
        prototype.SetActive(false);
        prototype.AddComponent<FieldTile>();
        prototype.AddComponent<PPSprite>().spriteBundle = prototype.AddComponent<PPSpriteBundle>();
        // Build sets width and height before the field activates, so valid indices are x 0 to 6
        // and y 0 to 4.
        field = Build<Field>(new GameObject("Field"), f => { f.tilePrototype = prototype; f.width = 7; f.height = 5; });
        // The two players differ only in the x of their close button, 0 and 500.
        left = Player("Left", 0f);
        right = Player("Right", 500f);

        var camera = new GameObject("Camera").AddComponent<Camera>();
        // Centred at y 384 with half-height 384, the view spans world y 0 to 768.
        camera.transform.position = new Vector3(512f, 384f, 0f);
        camera.orthographicSize = 384f;
        var sceneObject = new GameObject("Scene");
        // The scene stays inactive until Begin, so every field below is set before it wakes.
        sceneObject.SetActive(false);
        scene = sceneObject.AddComponent<BattleScene>();
        scene.field = field;
        scene.worldCamera = camera;
        // Buttons sit 100 apart from x 0 to 600 on one row below the players' row.
        scene.specialButton = Button<BattleSpecialButton>("Special", 0f, -300f);
        scene.eyeButton = Button<BattleButton>("Eye", 100f, -300f);
        scene.exitButton = Button<BattleButton>("Exit", 200f, -300f);
        scene.helpButton = Button<BattleButton>("Help", 300f, -300f);
        scene.waitButton = Button<BattleButton>("Wait", 400f, -300f);
        scene.defenseButton = Button<BattleButton>("Defense", 500f, -300f);
        scene.rageButton = Button<BattleButton>("Rage", 600f, -300f);
    }

    protected static T Button<T>(string name, float x, float y) where T : Component
    {
        var button = new GameObject(name);
        button.transform.position = new Vector3(x, y, 0f);
        return button.AddComponent<T>();
    }

    private static BattlePlayer Player(string name, float x)
    {
        var player = new GameObject(name).AddComponent<BattlePlayer>();
        player.closeButton = Button<PPButtonBase>(name + "Close", x, -200f);
        return player;
    }

    protected Spell AddSpell(BattlePlayer player, bool requiresTargeting)
    {
        var spell = player.gameObject.AddComponent<Spell>();
        spell.requiresTargeting = requiresTargeting;
        player.spells.Add(spell);
        // Each spell button is placed at 100 times the spell count after adding, so the first is
        // at x 100 and the second at x 200.
        player.spellButtons.Add(Button<PPButtonBase>("Spell", 100f * player.spells.Count, -200f));
        return spell;
    }

    /// <summary>
    /// Ten creatures of 10 health, dealing 2 to 4 each, with two action points.
    /// </summary>
    protected CreatureStack Stack<T>(BattlePlayer side, int x, int y, int count = 10) where T : ActionBase
    {
        // The stack object stays inactive until its creature, side, count and tile are set.
        var go = new GameObject("Stack");
        go.SetActive(false);
        var stack = go.AddComponent<CreatureStack>();
        var metadata = new CreatureMetadata { health = 10, minDamage = 2, maxDamage = 4, speed = 2 };
        // The default action is a component of type T on the stack's own object.
        stack.creature = new Creature { metadata = metadata, defaultAction = go.AddComponent<T>() };
        stack.player = side;
        stack.count = count;
        stack.tile = Tile(x, y);
        go.SetActive(true);
        scene.aliveCreatures.Add(stack);
        return stack;
    }

    protected void Begin()
    {
        // Activating the scene and then stepping one frame is enough for the first turn to be set,
        // as the turn tests read currentStack right after Setup.
        scene.gameObject.SetActive(true);
        Step();
    }

    protected FieldTile Tile(int x, int y)
    {
        return field.GetTileAtIndex(x, y);
    }

    protected Vector2 At(int x, int y)
    {
        return field.GetPositionAtIndex(x, y);
    }

    protected void TapTile(int x, int y)
    {
        // Passes world coordinates as the pointer position, which relies on the camera mapping
        // screen points onto the same world points.
        Tap(At(x, y));
    }

    /// <summary>
    /// A button made before the touch manager sees the tap a frame later.
    /// </summary>
    protected void TapButton(Component button)
    {
        Tap(button.transform.position);
        Step();
    }
}
