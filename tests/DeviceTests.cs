/*
 * Checks the game's devices and desktop features against the host's simulated frames, window and
 * cursor. Each test builds its objects with the base helpers, advances time with Host.Step,
 * Host.Run or Host.RunUntil, and asserts on positions, flags, animator values, window and cursor
 * coordinates or pixel bytes. Window, cursor and sprite-layer checks go through base-class
 * functions such as MoveWindow, SetCursorPos, sprite_rect and shared_bitmap_ptr.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class DeviceTests : Scene
{
    [Fact]
    public void ImageFadesInAfterItsWait()
    {
        var image = Add<Image>("Title");
        var fade = image.gameObject.AddComponent<ImageFadeIn>();
        // After one second of waiting the fade runs for two. At about 1.9 seconds alpha is near
        // (1.9 - 1) / 2 = 0.45, and at about 3.1 seconds it is close to 1.
        fade.secondsToWait = 1;
        fade.animationLength = 2;
        Host.Step();
        Assert.Equal(0, image.color.a);
        Host.Run(1.9f);
        Assert.InRange(image.color.a, 0.4f, 0.6f);
        Host.Run(1.2f);
        Assert.True(image.color.a > 0.97f);
    }

    [Fact]
    public void ConveyorBeltCarriesWhatTouchesIt()
    {
        var belt = Box("Belt", Vector3.zero, 10, 1, true).AddComponent<ConveyorBelt>();
        // At speed 2, a crate resting on the belt moves about 2 units in one second. The box 5
        // units up never touches the belt and stays at x 0.
        belt.speed = 2;
        var crate = Box("Crate", new Vector3(0, 0.5f), 1, 1);
        var far = Box("Far", new Vector3(0, 5), 1, 1);
        Host.Run(1);
        Assert.InRange(crate.transform.position.x, 1.8f, 2.2f);
        Assert.Equal(0, far.transform.position.x);
        // Lifted off, it stays put; put back, it moves at the belt's speed again, not twice it.
        crate.transform.position = new Vector3(2, 5);
        Host.Run(1);
        Assert.Equal(2, crate.transform.position.x, 3);
        crate.transform.position = new Vector3(2, 0.5f);
        Host.Run(1);
        Assert.InRange(crate.transform.position.x, 3.8f, 4.2f);
    }

    [Fact]
    public void WindowMovesAreSummedOnceTheIgnoreTimeIsOver()
    {
        var monitor = Add<WindowMovementMonitor>("Monitor");
        Host.Step();
        // The first move falls inside the monitor's ignore time and sums to 0. A second later, a
        // move from y 180 to 210 sums to 30 and sets delta to (0, 30).
        MoveWindow(GameWindow, 400, 180, 1280, 720, true);
        Host.Step();
        Assert.Equal(0, monitor.FetchAccumulator());
        Host.Run(1);
        MoveWindow(GameWindow, 400, 210, 1280, 720, true);
        Host.Step();
        Assert.Equal(30, monitor.FetchAccumulator());
        Assert.Equal(new Vector2Int(0, 30).ToString(), monitor.delta.ToString());
    }

    [Fact]
    public void FileDropLogsDropsWhileEnabled()
    {
        var drop = Add<FileDrop>("Drop");
        Host.Step();
        var files = new List<string> { "/tmp/a.png", "/tmp/b.png" };
        // The message carries the file count and the POINT text; once the component is disabled,
        // the same drop must log nothing.
        Assert.Contains("Dropped 2 files at: (10, 20)", Log(() => UnityDragAndDropHook.Drop(files, new POINT(10, 20))));
        drop.enabled = false;
        Assert.Equal("", Log(() => UnityDragAndDropHook.Drop(files, new POINT(10, 20))));
    }

    [Fact]
    public void GameStartLoadsTheSpriteLayerInLevel1AndSetsTheWindowSize()
    {
        // In Level1, InitExit must load the sprite layer and resize the 800 by 600 window to 1280
        // by 720.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Level1");
        Screen.SetResolution(800, 600, false);
        Add<InitExit>("Init");
        Host.Step();
        Assert.Equal(24, sprite_win_refresh());
        Assert.Equal(1280, WinUtils.WindowRect(Application.productName).width);
        Assert.Equal(720, Screen.height);
    }

    [Fact]
    public void SpriteLayerIsNotLoadedOutsideLevel1()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Level2");
        Add<InitExit>("Init");
        Host.Step();
        Assert.Equal(0, sprite_win_refresh());
    }

    [Fact]
    public void LaserStopsAtTheNearerHitIgnoringLaserFriendlyAndEnemyLayers()
    {
        var emitter = Obj("Emitter");
        emitter.transform.localScale = new Vector3(1, 2, 1);
        Obj("LaserOrigin", Vector3.zero, emitter);
        var laser = Obj("Laser", Vector3.zero, emitter);
        emitter.AddComponent<LaserEmitter>();
        // The near wall spans x 0.2 to 0.4 with its bottom at y 6. With the emitter scaled 2 on y,
        // stopping there gives a local length of 6 / 2 = 3. The ally at y 3 and the foe at y 2 lie
        // nearer but are on the layers the laser passes through.
        Box("Wall", new Vector3(0.3f, 6.5f), 0.2f, 1);
        var farWall = Box("Far wall", new Vector3(0, 10.5f), 4, 1);
        Box("Ally", new Vector3(0, 3), 4, 1).layer = LayerMask.NameToLayer("Friendly");
        Box("Foe", new Vector3(0, 2), 4, 1).layer = LayerMask.NameToLayer("Enemy");
        Host.Step();
        Assert.Equal(3f, laser.transform.localScale.y, 3);
        // The other ray now hits nothing: the beam still stops at the wall.
        Object.Destroy(farWall);
        Host.Run(0.1f);
        Assert.Equal(3f, laser.transform.localScale.y, 3);
    }

    [Fact]
    public void PoweredDevicesFollowPowerAndTheDoorOpens()
    {
        var wall = Add<Animator>("Wall").gameObject.AddComponent<LaserWall>();
        var controller = new RuntimeAnimatorController();
        // The test expects the damage trigger on after PowerOn and off after PowerOff, through
        // these events keyed on PoweredTrigger and !powered.
        controller.AddEvent("PoweredTrigger", 0.5f, "LaserOn");
        controller.AddEvent("!powered", 0.5f, "LaserOff");
        wall.GetComponent<Animator>().runtimeAnimatorController = controller;
        wall.damageTrigger = Obj("Damage");
        wall.damageTrigger.SetActive(false);
        var spike = Add<Animator>("Spike").gameObject.AddComponent<LaserSpike>();
        var elevator = Add<Elevator>("Elevator");
        elevator.bottomStop = Obj("Bottom").transform;
        elevator.topStop = Obj("Top", new Vector3(0, 4)).transform;
        var door = Box("Door", new Vector3(5, 0), 1, 4);
        door.AddComponent<Animator>();
        door.AddComponent<BigDoor>();
        var obstacle = Add<WindowObstacle>("Window");
        obstacle.obstacle = Obj("Obstacle");
        obstacle.obstacle.SetActive(false);
        Host.Run(1);
        // Unpowered, the elevator stays at its bottom stop. Powered, it must be between 1.5 and
        // 2.5 after one second and still there two seconds later.
        Assert.Equal(0, elevator.transform.position.y);
        wall.PowerOn();
        spike.PowerOn();
        elevator.powered = true;
        Host.Run(1);
        Assert.True(wall.damageTrigger.activeSelf && spike.GetComponent<Animator>().GetBool("PoweredTrigger"));
        Assert.InRange(elevator.transform.position.y, 1.5f, 2.5f);
        Host.Run(2);
        Assert.InRange(elevator.transform.position.y, 1.5f, 2.5f);
        wall.PowerOff();
        Host.Run(1);
        Assert.False(wall.damageTrigger.activeSelf);
        // Opening the door sets its Open flag and disables its collider; ManualTrigger switches
        // the window obstacle on at once.
        door.GetComponent<BigDoor>().Open();
        obstacle.ManualTrigger();
        Assert.True(door.GetComponent<Animator>().GetBool("Open") && !door.GetComponent<Collider2D>().enabled && obstacle.obstacle.activeSelf);
    }

    [Fact]
    public void BlackHolePullsSpinsAndSucksSerge()
    {
        var serge = Player("Player", -8);
        Host.Step();
        var twinkle = Obj("Twinkle");
        twinkle.SetActive(false);
        var hole = Box("Black Hole", new Vector3(0, 0), 0.3f, 0.3f, true).AddComponent<BlackHoleIn>();
        hole.serge = serge.gameObject;
        hole.twinkle = twinkle;
        // The hole must pull Serge in within 30 seconds and show the twinkle. One frame later the
        // player object is destroyed, so it compares false.
        Assert.True(Host.RunUntil(() => hole.sucked, 30));
        Assert.True(twinkle.activeSelf);
        Host.Step();
        Assert.False(serge);
    }

    [Fact]
    public void CursorIsEasedToTheOtherButtonAndPinnedByTheFirstClick()
    {
        Add<EventSystem>("EventSystem");
        var yes = Add<RectTransform>("Yes");
        yes.anchoredPosition = new Vector2(-100, 0);
        yes.gameObject.AddComponent<Button>();
        var no = Add<RectTransform>("No");
        no.anchoredPosition = new Vector2(100, 0);
        no.gameObject.AddComponent<Button>();
        var mover = Add<CursorMover>("Mover");
        mover.yesButton = yes;
        mover.noButton = no;
        mover.moveDuration = 0.5f;
        // Starting from the cursor at (500, 400), the eased move must end between x 695 and 700
        // and select Yes. After both clicks the first choice is kept, and moving the cursor to
        // (10, 10) is undone on the next frame until UnlockCursor frees it.
        SetCursorPos(500, 400);
        Host.Step();
        mover.MoveCursor(true);
        Assert.True(Host.RunUntil(() => mover.moved, 5));
        var p = new WinUtils.Win32Point();
        GetCursorPos(ref p);
        Assert.InRange(p.x, 695, 700);
        Assert.Equal(yes.gameObject, EventSystem.current.currentSelectedGameObject);
        mover.Click(true);
        mover.Click(false);
        SetCursorPos(10, 10);
        Host.Step();
        GetCursorPos(ref p);
        Assert.True(p.x > 690 && mover.whichButtonClicked);
        mover.UnlockCursor();
        SetCursorPos(10, 10);
        Host.Step();
        GetCursorPos(ref p);
        Assert.Equal(10, p.x);
    }

    [Fact]
    public unsafe void DesktopRendererCopiesEachFrameIntoOneFullDesktopSprite()
    {
        // The main camera clears to red. The desktop renderer takes a 1920-wide target and
        // orthographic size 27 and fills sprite 0 at 1920 by 1080, leaving sprite 1 hidden. After
        // the second frame the shared bitmap's bytes run blue, green, red, so red reads (0, 0,
        // 255).
        cam.backgroundColor = new Color(1, 0, 0);
        var renderer = Obj("Desktop Camera").AddComponent<Camera>();
        renderer.gameObject.AddComponent<DesktopRenderer>();
        Host.Step();
        Assert.Equal(1920, renderer.targetTexture.width);
        Assert.Equal(27, renderer.orthographicSize);
        int x = 0, y = 0, w = 0, h = 0;
        sprite_rect(0, ref x, ref y, ref w, ref h);
        Assert.Equal((1920, 1080), (w, h));
        Assert.False(Shown(1));
        Host.Step();
        byte* pixel = (byte*)shared_bitmap_ptr(0);
        Assert.Equal((0, 0, 255), (pixel[0], pixel[1], pixel[2]));
    }
}
