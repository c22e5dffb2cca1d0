using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test on a fresh engine, with its own PlayerPrefs file, a new inventory asset and a
/// fixed random sequence, and loads scenes as the example does.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected const int Seed = 11;

    protected GameTest()
    {
        Engine.Reset();
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "dungeon-test-" + Guid.NewGuid() + ".txt");
        Scenes.inventory = null;
        Engine.sceneBuilder = Scenes.Build;
        UnityEngine.Random.InitState(Seed);
    }

    public void Dispose() => File.Delete(PlayerPrefs.path);

    protected static PlayerInventory Inventory => Scenes.inventory;
    protected static Generator3D Generator => Scenes.generator;
    protected static GameObject Player => GameObject.FindGameObjectWithTag("Player");

    /// <summary>Loads the game and runs until the player stands on the start-room floor.</summary>
    protected static GameObject StartGame()
    {
        Engine.LoadScene(1);
        Frames(60);
        return Player;
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.RunFrame();
    }

    protected static void Hold(string axis, float value, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Input.SetAxis(axis, value);
            Engine.RunFrame();
        }
    }

    protected static void Press(KeyCode key)
    {
        Input.PressKey(key);
        Engine.RunFrame();
    }

    protected static GameObject[] Tagged(string tag) => GameObject.FindGameObjectsWithTag(tag);

    /// <summary>A serialized or private field, as the inspector shows it.</summary>
    protected static T Field<T>(object target, string name) =>
        (T)(Scenes.FieldOf(target, name) ?? throw new ArgumentException(name)).GetValue(target);

    /// <summary>How many separate groups the links make of the nodes.</summary>
    internal static int Groups<T>(IEnumerable<T> nodes, IEnumerable<(T, T)> links)
    {
        var group = nodes.ToDictionary(n => n, n => n);
        T Find(T n) => Equals(group[n], n) ? n : group[n] = Find(group[n]);
        foreach (var (a, b) in links) group[Find(a)] = Find(b);
        return group.Keys.Select(Find).Distinct().Count();
    }

    protected static GameObject Sword => GameObject.FindGameObjectWithTag("WeaponPosition").transform.GetChild(0).gameObject;

    /// <summary>The background music source, which OpenDoor switches to the boss music.</summary>
    protected static AudioSource Music => Field<AudioSource>(UnityEngine.Object.FindAnyObjectByType<OpenDoor>(), "backgroundMusic");

    protected static bool Played(Component owner, AudioClip clip) => owner.GetComponent<AudioSource>().played.Contains(clip);

    protected static Vector3Int Cell(Vector3 position) =>
        new Vector3Int((int)Math.Floor(position.x), (int)Math.Floor(position.y), (int)Math.Floor(position.z));
}
