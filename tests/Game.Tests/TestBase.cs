using System;
using System.IO;
using Steamworks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a new engine, with its own data and cloud folders.
/// </summary>
public abstract class TestBase
{
    protected readonly string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected TestBase()
    {
        Engine.Reset();
        SteamHost.Reset();
        Application.persistentDataPath = folder;
        SteamHost.cloudFolder = Path.Combine(folder, "cloud");
        Braveland.GameData.Save.Reload();
    }

    /// <summary>
    /// Adds the component to an inactive object, sets it, then activates the object.
    /// </summary>
    protected static T Build<T>(GameObject go, Action<T> set) where T : Component
    {
        go.SetActive(false);
        var component = go.AddComponent<T>();
        set(component);
        go.SetActive(true);
        return component;
    }

    protected static void Step(int frames = 1, float deltaTime = 1f / 60f)
    {
        for (var i = 0; i < frames; i++)
            Engine.Step(deltaTime);
    }

    /// <summary>
    /// Presses and holds at one point for two frames, then moves and lets go at another.
    /// </summary>
    protected static void Drag(Vector2 from, Vector2 to)
    {
        Input.mousePosition = from;
        Input.SetMouseButton(0, true);
        Step(2);
        Input.mousePosition = to;
        Step();
        Input.SetMouseButton(0, false);
        Step();
    }

    protected static void Tap(Vector2 at)
    {
        Drag(at, at);
    }

    protected static void Key(KeyCode key)
    {
        Input.SetKey(key, true);
        Step();
        Input.SetKey(key, false);
        Step();
    }
}
