/*
 * Runs whole-level sequences. Both level 3 sequencers run through their dialogues, and level 4
 * goes from the glass break and painting zoom to solving the split screen. Level 2 goes through
 * the window obstacle, chip puzzle, elevator, vat and door, and the credits send the princess to
 * the desktop as a file. Puzzle setup and player moves come from PuzzleTests' internal helpers.
 * Scene loads are checked through SceneManager's active scene name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LevelTests : Scene
{
    [Theory]
    [InlineData(typeof(Level3Sequencer1), 14)]
    [InlineData(typeof(Level3Sequencer2), 9)]
    public void Level3GivesControlWithoutMagicAfterItsDialogues(Type sequencer, int count)
    {
        Ground();
        var serge = Player();
        var d = Dialogues();
        var music = Music();
        // The component type is only known at run time, so AddComponent is found by reflection and
        // made generic over the theory's type.
        var level = (Component)typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(sequencer).Invoke(Obj("Level 3"), null);
        // Fields are set by name, so each sequencer type must declare public `serge` and
        // `dialogues` fields.
        sequencer.GetField("serge").SetValue(level, serge.gameObject);
        sequencer.GetField("dialogues").SetValue(level, Lines(count));
        Host.Step();
        Assert.False(serge.controlEnabled);
        Assert.True(music.GetComponent<AudioSource>().isPlaying);
        var shown = new HashSet<string>();
        // Each frame records the current text. The `&& false` keeps that from ending the loop, so
        // only serge.controlEnabled stops it.
        Assert.True(Talk(() => shown.Add(Text(d)) && false || serge.controlEnabled));
        // Every line must appear. With 9 lines, "line0" to "line8" each count once; a repeated
        // line would be counted only once.
        Assert.Equal(count, shown.Count);
        Assert.False(serge.magicEnabled);
    }

    [Fact]
    public void Level4StopsAtTheGlassBreaksThePaintingAndLoadsLevel3_2OnceTheSplitScreenIsSolved()
    {
        Ground();
        var serge = Player();
        Dialogues();
        var music = Music().GetComponent<AudioSource>();
        var splitter = PuzzleTests.Splitter(cam);
        // The chained AddComponent calls put ScreenShake, AudioSource and WindowGlassBreak on one
        // object.
        var glass = Add<ScreenShake>("Glass Break").gameObject.AddComponent<AudioSource>().gameObject.AddComponent<WindowGlassBreak>();
        glass.glass = Obj("Glass");
        glass.splitter = splitter;
        glass.grid = splitter.grid;
        glass.painting = splitter.painting;
        // The painting starts off-centre at (5, 3), so the zoom is seen to pull it left toward the
        // origin and scale it toward targetScale.
        glass.painting.transform.position = new Vector3(5, 3);
        glass.targetScale = 2;
        var level = Add<Level4Sequencer>("Level 4");
        level.serge = serge.gameObject;
        level.dialogues = Lines(8);
        level.glassBreakTrigger = Sensor(3);
        level.glassBreak = glass;
        level.splitter = splitter;
        level.arrows = Add<Image>("Arrows").gameObject.AddComponent<KeyboardArrows>();
        // The arrows start fully transparent and are checked for fading in once the puzzle is in
        // place.
        level.arrows.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        level.loader = Add<LevelLoader>("Loader");
        Host.SetAxis("Horizontal", 1);
        Assert.True(Talk(() => level.glassBreakTrigger.triggered, 5));
        Host.SetAxis("Horizontal", 0);
        // The zoom takes its duration, one second.
        Assert.True(Talk(() => glass.painting.transform.position.x < 5, 10));
        Host.Run(1);
        Assert.True(glass.painting.transform.localScale.x > 1.9f);
        Assert.True(Talk(() => splitter.inPosition, 15));
        Assert.True(serge.noMovementInput && serge.move.x == 0 && glass.over);
        Assert.True(glass.painting.transform.localScale.x > 1.9f && glass.painting.transform.position.x < 0.1f);
        Host.Run(1);
        Assert.Equal(1, level.arrows.GetComponent<Image>().color.a);
        Assert.True(music.isPlaying);
        PuzzleTests.SolveSplitter(splitter);
        // Solving the puzzle hides the arrows again, before the level loader switches scenes.
        Assert.Equal(0, level.arrows.GetComponent<Image>().color.a);
        Assert.True(Talk(() => SceneManager.GetActiveScene().name == "Level3_2", 30));
        Assert.False(music.isPlaying);
    }

    [Fact]
    public void Level2RunsFromTheWalkInThroughThePuzzlesToTheOpenDoor()
    {
        // The vat sits at the origin as a 4 x 4 trigger, and the player starts at x = 6, to its
        // right.
        var cuve = PuzzleTests.Vat();
        Ground();
        var serge = Player("Player", 6);
        Dialogues();
        Music();
        var level = Add<AudioSource>("Level 2").gameObject.AddComponent<Level2Sequencer>();
        level.serge = serge.gameObject;
        level.dialogues = Lines(26);
        level.puzzleMonitor = Box("Chip", new Vector3(22, 0), 1, 1, true).AddComponent<ChipPuzzleMonitor>();
        level.cuve = cuve;
        level.door = Box("Door", new Vector3(40, 0), 1, 4);
        level.door.AddComponent<Animator>();
        level.door.AddComponent<BigDoor>();
        level.fishouvpn = Add<WindowObstacle>("Window");
        level.fishouvpn.obstacle = Obj("Obstacle");
        level.fishouvpn.obstacle.SetActive(false);
        (level.elevatorTrigger, level.windowTrigger, level.enigmaTrigger, level.wallTrigger, level.machineTrigger) = (Sensor(9), Sensor(14), Sensor(18), Sensor(26), Sensor(30));
        level.badMeleeShroom = Enemy(60);
        var elevator = Add<Elevator>("Elevator");
        // The walk-in moves the player half a unit or more with no input.
        Host.Run(0.6f);
        Assert.InRange(serge.transform.position.x, 6.5f, 7);
        Host.SetAxis("Horizontal", 1);
        Assert.True(Talk(() => level.windowTrigger.triggered, 30));
        Assert.True(Talk(() => serge.noMovementInput, 10));
        Assert.True(level.badMeleeShroom.dead && level.fishouvpn.obstacle.activeSelf);
        float x = serge.transform.position.x;
        Host.Run(3);
        // Over three seconds the player is carried back left by 5 to 7 units.
        Assert.InRange(serge.transform.position.x, x - 7, x - 5);
        Assert.True(Talk(() => level.puzzleMonitor.triggered, 30));
        Assert.False(serge.controlEnabled || elevator.powered);
        // The chip puzzle counts as solved when its native window, found by title, gets a
        // PuzzleSolved property of 1.
        SetPropA(WinUtils.FindWindow(null, "Loupe magique"), "PuzzleSolved", (IntPtr)1);
        Assert.True(Talk(() => Shown(2), 30));
        Assert.True(elevator.powered);
        Host.Run(4);
        // These pairs match the vat test's rule: the pair of vials 0 and 2 spawns the ally.
        PuzzleTests.Fill(0, 1);
        PuzzleTests.Fill(1, 2);
        PuzzleTests.Fill(0, 2);
        Assert.True(cuve.sergeSpawned);
        Assert.True(Talk(() => level.door.GetComponent<Animator>().GetBool("Open"), 20));
        // An open door also stops blocking: its solid collider is turned off.
        Assert.False(level.door.GetComponent<Collider2D>().enabled);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CreditsSendThePrincessToTheDesktopAndWaitForHerReturn(bool dropBack)
    {
        Ground();
        var serge = Player("Player", 0);
        var princess = Character<PlayerController>("Princess", new Vector3(-1, 0), "Untagged");
        var d = Dialogues();
        var loader = Add<LevelLoader>("Loader");
        var g = Obj("Credits");
        var monitor = g.AddComponent<PrincessMonitor>();
        monitor.realPrincess = princess.gameObject;
        monitor.princess = Box("Dropped Princess", Vector3.zero, 1, 1);
        monitor.princess.SetActive(false);
        monitor.trashbin = Obj("Trash Bin");
        monitor.trashbin.SetActive(false);
        Add<FileDrop>("File Drop");
        var credits = g.AddComponent<Level1SequencerCredits>();
        (credits.serge, credits.princess, credits.credits, credits.blackhole) = (serge.gameObject, princess.gameObject, Obj("Credits Roll"), Obj("Black Hole"));
        credits.credits.SetActive(false);
        credits.blackhole.SetActive(false);
        credits.creditsArrivalPos = Obj("Arrival", new Vector3(100, 0)).transform;
        credits.creditsWalkEnd = Sensor(97);
        credits.dialogues = Lines(11);
        credits.failDialogue = new Dialogue { sentences = new[] { "fail" } };
        Host.Step();
        credits.BeginSequencer();
        Assert.True(Talk(() => credits.credits.activeSelf, 30));
        // The camera has moved to x = 60 by the time the credits roll.
        Assert.Equal(60, Camera.main.transform.position.x);
        // An upward velocity of 20 throws the princess off the scene. She is then written to the
        // desktop as Princesse.png.
        princess.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 20);
        string file = Path.Combine(desktop, "Princesse.png");
        Assert.True(Talk(() => File.Exists(file), 5));
        Assert.True(monitor.onDesktop && !princess.gameObject.activeSelf);
        // The condition is never true, so this just runs five seconds with Submit presses.
        Talk(() => false, 5);
        if (dropBack)
        {
            // Dropping the file at screen point (640, 360) brings the princess back as the dropped
            // box at x = 60, shows the trash bin and deletes the file.
            UnityDragAndDropHook.Drop(new List<string> { file }, new POINT(640, 360));
            Assert.True(monitor.princess.activeSelf && monitor.trashbin.activeSelf && !File.Exists(file));
            Assert.Equal(60, monitor.princess.transform.position.x);
            Assert.True(Talk(() => credits.blackhole.activeSelf, 20));
            Assert.True(Talk(() => SceneManager.GetActiveScene().name == "Level2", 20));
        }
        else
        {
            // Deleting the file means she never returns, which ends in the fail line and a quit
            // request.
            File.Delete(file);
            Assert.True(Talk(() => Host.quitRequested, 20));
            Assert.Equal("fail", Text(d));
        }
    }
}
