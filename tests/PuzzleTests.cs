/*
 * Tests the three desktop puzzles: the sliding split-screen painting, the chip puzzle in a native
 * window, and the vat that turns pairs of vials into spawns. Splitter, SolveSplitter, Vat and Fill
 * are internal so the level tests can reuse the same setup and player moves. Puzzle state is read
 * through flags on the components and through the native sprite calls inherited from Scene.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

public class PuzzleTests : Scene
{
    [DllImport("SI28DLL")] static extern void stop_chip_puzzle();

    internal static ScreenSplitter Splitter(Camera cam)
    {
        cam.gameObject.AddComponent<AudioSource>();
        var s = cam.gameObject.AddComponent<ScreenSplitter>();
        s.grid = Obj("Grid");
        s.painting = Obj("Painting");
        // Nine tiles that differ from the identity order only in their last two entries.
        s.basePermutation = new[] { 1, 2, 3, 4, 5, 6, 7, 9, 8 };
        return s;
    }

    /// <summary>The player's arrow keys: up (off the edge), right, left, left.</summary>
    internal static void SolveSplitter(ScreenSplitter s)
    {
        foreach (var (axis, value) in new[] { ("Vertical", 1), ("Horizontal", 1), ("Horizontal", -1), ("Horizontal", -1) })
        {
            // Each key is held for one frame, then released, with a one-second wait so each slide
            // finishes before the next key.
            Host.SetAxis(axis, value);
            Host.Step();
            Host.SetAxis(axis, 0);
            Host.Run(1);
        }
    }

    [Fact]
    public void SlidingPuzzleScramblesSlidesAndIsSolved()
    {
        var s = Splitter(cam);
        Host.Step();
        s.SpawnWindows();
        Assert.True(Host.RunUntil(() => s.inPosition, 2));
        Host.Run(1);
        Assert.False(Shown(0));
        int x = 0, y = 0, w = 0, h = 0;
        sprite_rect(1, ref x, ref y, ref w, ref h);
        // Sprite 1 must sit within 2 pixels of (1183, 695), that is 320+11+852 and 180+35+480,
        // with a size of 426 x 240.
        Assert.True(Math.Abs(x - (320 + 11 + 852)) < 2 && Math.Abs(y - (180 + 35 + 480)) < 2 && (w, h) == (426, 240));
        Host.SetAxis("Vertical", 1);
        Host.Step();
        Host.SetAxis("Vertical", 0);
        Host.Run(1);
        // An up move off the edge slides nothing, so it does not count as the first move.
        Assert.False(s.firstMove);
        SolveSplitter(s);
        Assert.True(s.firstMove && s.won);
        Assert.True(Host.RunUntil(() => s.over, 3));
        // Once over, the grid and painting are hidden and sprite 5 is off the desktop.
        Assert.False(s.grid.activeSelf || s.painting.activeSelf || Shown(5));
    }

    [Fact]
    public void ChipPuzzleOpensOnTouchReopensAfterAnUnsolvedCloseAndPowersTheDevicesWhenSolved()
    {
        Ground();
        var p = Player();
        var monitor = Box("Chip", new Vector3(3, 0), 1, 1, true).AddComponent<ChipPuzzleMonitor>();
        var wall = Add<Animator>("Wall").gameObject.AddComponent<LaserWall>();
        var spike = Add<Animator>("Spike").gameObject.AddComponent<LaserSpike>();
        var elevator = Add<Elevator>("Elevator");
        Host.SetAxis("Horizontal", 1);
        Assert.True(Host.RunUntil(() => monitor.triggered, 2));
        Host.SetAxis("Horizontal", -1);
        // Walking away from the chip does not close the puzzle.
        Host.Run(1);
        Assert.True(monitor.triggered);
        // Closing the native puzzle while it is unsolved clears `triggered`, so touching the chip
        // again reopens it.
        stop_chip_puzzle();
        Host.Step();
        Assert.False(monitor.triggered);
        Host.SetAxis("Horizontal", 1);
        Assert.True(Host.RunUntil(() => monitor.triggered, 2));
        var window = WinUtils.FindWindow(null, "Loupe magique");
        Assert.NotEqual(IntPtr.Zero, window);
        SetPropA(window, "PuzzleSolved", (IntPtr)1);
        Host.Step();
        // Solving powers every device present (elevator, laser wall and spike) and closes the
        // puzzle window.
        Assert.True(monitor.solved && monitor.triggered && elevator.powered);
        Assert.True(wall.GetComponent<Animator>().GetBool("powered") && spike.GetComponent<Animator>().GetBool("powered"));
        Assert.Equal(IntPtr.Zero, WinUtils.FindWindow(null, "Loupe magique"));
    }

    internal static Cuve Vat()
    {
        var vat = Box("Vat", Vector3.zero, 4, 4, true);
        var controller = new RuntimeAnimatorController();
        // The FullFill state calls DoorOpen after 0.5 s.
        controller.AddEvent("FullFill", 0.5f, "DoorOpen");
        vat.AddComponent<Animator>().runtimeAnimatorController = controller;
        var cuve = vat.AddComponent<Cuve>();
        cuve.vials = new[] { Tex(), Tex(), Tex() };
        cuve.spawnPos = Obj("Spawn", new Vector3(0, 3)).transform;
        cuve.enemy1Prefab = Host.Prefab(Obj("Enemy 1"));
        cuve.enemy2Prefab = Host.Prefab(Obj("Enemy 2"));
        // The ally prefab is named "Ally" so the vat test can look up the spawned instance by
        // name.
        cuve.sergePrefab = Host.Prefab(Player("Ally").gameObject);
        return cuve;
    }

    /// <summary>The user drags two vials onto the vat, then waits for the vials to come out again.</summary>
    internal static void Fill(int first, int second)
    {
        foreach (int vial in new[] { first, second })
        {
            // Each vial is dragged to desktop point (950, 530), with a frame between drops. The 7
            // s wait lets the vat spawn and the vials reappear.
            move_sprite(vial, 950, 530);
            Host.Step();
        }
        Host.Run(7);
    }

    [Fact]
    public void VatSpawnsOnePairEachWithItsOwnKindThenTheAlly()
    {
        var cuve = Vat();
        // The ground's top is at y = -3, and the player starts at x = -3 and walks right into the
        // vat at the origin.
        Ground(-3);
        Player("Player", -3);
        Host.SetAxis("Horizontal", 1);
        Assert.True(Host.RunUntil(() => Shown(2), 3));
        Host.SetAxis("Horizontal", 0);
        Host.Run(4);
        int x = 0, y = 0, w = 0, h = 0;
        sprite_rect(0, ref x, ref y, ref w, ref h);
        // The vial sprites start near the top-left of the desktop and are 32 pixels wide.
        Assert.True(x < 200 && y < 220 && w == 32);
        // A vial whose lower edge just covers the vat's top edge counts as dropped in.
        Vector2Int top = WinUtils.ScreenToDesktop(cam.WorldToScreenPoint(new Vector3(0, 2)));
        // The vat is 4 tall at the origin, so its top edge is at y = 2. Placing the vial at top.y
        // - h + 8 puts its lower edge 8 pixels past that edge, which is enough for it to vanish.
        move_sprite(0, top.x - 16, top.y - h + 8);
        Host.Step();
        Assert.False(Shown(0));
        Fill(0, 1);
        Fill(1, 2);
        Fill(0, 1);
        // Three pairs give two "Enemy 1" spawns and one "Enemy 2", each pair spawning its own
        // kind.
        Assert.Equal(new[] { 2, 1 }, new[] { "Enemy 1", "Enemy 2" }.Select(n => UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == n)));
        Assert.False(cuve.sergeSpawned);
        Fill(2, 0);
        Assert.True(cuve.sergeSpawned);
        // The spawned ally is not under player control.
        Assert.False(GameObject.Find("Ally").GetComponent<PlayerController>().controlEnabled);
        Assert.False(Shown(0) || Shown(1) || Shown(2));
    }
}
