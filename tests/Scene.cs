/*
 * A base class for the tests that builds small scenes from code: boxes, sensors, characters,
 * dialogue and music managers, and spell prefabs. It also acts for the user through Host input,
 * native sprite calls and Win32 window calls. The constructor runs per test: it points HOME at a
 * fresh temp folder with a Desktop subfolder, resets the Host, then creates the main camera.
 * Builders compose one another: Character uses Box, Enemy uses Character and Spell. Talk is the
 * shared loop that advances frames until a condition holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds scenes in code as the engine would load them, and plays the user's part. Every test starts
/// on a reset engine and desktop, with a HOME of its own holding a Desktop folder.
/// </summary>
public abstract class Scene
{
    [DllImport("SI28DLL")] public static extern int sprite_shown(int id);
    [DllImport("SI28DLL")] public static extern int sprite_win_refresh();
    [DllImport("SI28DLL")] public static extern void move_sprite(int id, int x, int y);
    [DllImport("SI28DLL")] public static extern void sprite_rect(int id, ref int x, ref int y, ref int w, ref int h);
    [DllImport("SI28DLL")] public static extern IntPtr shared_bitmap_ptr(int id);
    /// <summary>
    /// Puzzles read window properties, so this is how the tests mark a native puzzle window as
    /// solved.
    /// </summary>
    [DllImport("user32.dll")] public static extern int SetPropA(IntPtr hwnd, string name, IntPtr value);
    [DllImport("user32.dll")] public static extern bool MoveWindow(IntPtr hwnd, int x, int y, int w, int h, bool repaint);
    [DllImport("user32.dll")] public static extern bool GetCursorPos(ref WinUtils.Win32Point p);
    [DllImport("user32.dll")] public static extern bool SetCursorPos(int x, int y);

    protected readonly string desktop;
    protected readonly Camera cam;

    protected Scene()
    {
        string home = Directory.CreateTempSubdirectory().FullName;
        desktop = Directory.CreateDirectory(Path.Combine(home, "Desktop")).FullName;
        // Files the game writes to the desktop land in this test's own folder.
        Environment.SetEnvironmentVariable("HOME", home);
        Host.Reset();
        // The camera is made after Host.Reset, and tagged so that Camera.main finds it.
        cam = Obj("Main Camera", new Vector3(0, 0, -10)).AddComponent<Camera>();
        cam.gameObject.tag = "MainCamera";
    }

    protected static GameObject Obj(string name, Vector3 position = default, GameObject parent = null)
    {
        var g = new GameObject(name);
        // The parent is set before the position, so the position given stays in world space.
        if (parent)
            g.transform.parent = parent.transform;
        g.transform.position = position;
        return g;
    }

    protected static T Add<T>(string name, Vector3 position = default) where T : Component, new() => Obj(name, position).AddComponent<T>();

    /// <summary>A box collider; solid unless trigger.</summary>
    protected static GameObject Box(string name, Vector3 position, float width, float height, bool trigger = false, string tag = "Untagged")
    {
        var g = Obj(name, position);
        g.tag = tag;
        var box = g.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return g;
    }

    /// <summary>
    /// The 10-unit-tall trigger reaches from y = -5 to 5, so a character crossing x fires it
    /// whatever its height.
    /// </summary>
    protected static SensorTrigger Sensor(float x, float width = 1) => Box("Sensor", new Vector3(x, 0), width, 10, true).AddComponent<SensorTrigger>();

    /// <summary>
    /// The box is centred half a unit below y, so its top face is exactly y. With the default y =
    /// -1, a 1-unit character placed at y = 0 falls half a unit onto it.
    /// </summary>
    protected static GameObject Ground(float y = -1, float width = 400) => Box("Ground", new Vector3(0, y - 0.5f), width, 1);

    protected static Texture2D Tex(int size = 64) => new Texture2D(size, size);

    protected static Sprite SpriteOf(Texture2D tex) => Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

    protected static T Character<T>(string name, Vector3 position, string tag) where T : KinematicObject, new()
    {
        var g = Box(name, position, 1, 1, false, tag);
        g.AddComponent<SpriteRenderer>().sprite = SpriteOf(Tex());
        g.AddComponent<Rigidbody2D>();
        g.AddComponent<Animator>();
        g.AddComponent<AudioSource>();
        var c = g.AddComponent<T>();
        var exclamation = Obj("Exclamation", position + new Vector3(0, 1), g);
        exclamation.SetActive(false);
        // The exclamation child is found by field name, so any T used here must declare a public
        // exclamationBox field. It starts hidden, one unit above the character.
        typeof(T).GetField("exclamationBox").SetValue(c, exclamation);
        return c;
    }

    protected static PlayerController Player(string name = "Player", float x = 0) => Character<PlayerController>(name, new Vector3(x, 0), "Player");

    protected static EnemyController Enemy(float x, string name = "Enemy")
    {
        var e = Character<EnemyController>(name, new Vector3(x, 0), "Enemy");
        e.DeathFx = Host.Prefab(Obj("DeathFx")).transform;
        // The enemy's shot flies left at speed 10 and only hits objects tagged Player.
        e.fireball = Spell(-10, "Player");
        return e;
    }

    /// <summary>A spell or shot prefab: a trigger carrying a Fireball.</summary>
    protected static GameObject Spell(float speed, string target, int damage = 1)
    {
        var g = Box("Fireball", Vector3.zero, 0.5f, 0.5f, true);
        g.AddComponent<SpriteRenderer>();
        var f = g.AddComponent<Fireball>();
        f.speed = speed;
        f.targetTag = target;
        f.damage = damage;
        return Host.Prefab(g);
    }

    protected static void Spells(PlayerController p, int damage = 1) =>
        p.spellPrefabs = new[] { Spell(10, "Enemy", damage), Spell(10, "Enemy", damage) };

    protected static DialogueManager Dialogues()
    {
        var box = Add<RectTransform>("Dialogue Box");
        box.gameObject.AddComponent<TMP_Text>();
        // The box starts inactive, and the manager shows it when a dialogue starts.
        box.gameObject.SetActive(false);
        var d = Add<DialogueManager>("Dialogue Manager");
        d.dialogueBox = box;
        d.dialogueText = box.GetComponent<TMP_Text>();
        return d;
    }

    protected static List<Dialogue> Lines(int count, string name = "line") =>
        Enumerable.Range(0, count).Select(i => new Dialogue { sentences = new[] { name + i } }).ToList();

    protected static MusicManager Music() => Add<AudioSource>("Music").gameObject.AddComponent<MusicManager>();

    protected static string Text(DialogueManager d) => d.dialogueText.text;

    /// <summary>Runs frames, pressing Submit twice a second, until the condition holds.</summary>
    protected static bool Talk(Func<bool> until, float maxSeconds = 120)
    {
        // The deadline is in game time, so it depends on how far Host.Step advances Time.time.
        float end = Time.time + maxSeconds;
        int frame = 0;
        while (!until() && Time.time < end)
        {
            if (++frame % 30 == 0)
                Host.Press("Submit");
            Host.Step();
        }
        // The condition is checked once more after the loop, so it still counts if it became true
        // on the last frame. A timeout returns false.
        return until();
    }

    protected static bool Shown(int sprite) => sprite_shown(sprite) != 0;

    protected static IntPtr GameWindow => WinUtils.FindWindow(null, Application.productName);

    protected static string Log(Action run)
    {
        var previous = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        // The previous writer is restored in finally, even if run throws.
        try { run(); }
        finally { Console.SetOut(previous); }
        return log.ToString();
    }
}
