/*
 * Drives the boss fight through simulated frames. Boss wires up the boss, its cannon, a desktop
 * camera and the file monitor. Fight plays the player's part: it waits for the game to write
 * Canon.png into the base class's desktop folder, drops the file back through the drag-and-drop
 * hook and then fires until a condition holds. CannonShots tells the cannon's fireballs from the
 * boss's shots by the sign of their speed. The tests check stages, health and death timing, the
 * monitor's reaction to the file being deleted or renamed, and the whole Level 5 sequence around
 * the fight.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BossTests : Scene
{
    /// <summary>
    /// The shot is registered with Host.Prefab, so the boss and the cannon spawn copies of it. It
    /// is a 0.5 by 0.5 trigger box, given -30 for the boss's shots and 30 for the cannon's
    /// fireballs.
    /// </summary>
    static GameObject Shot(float speed)
    {
        var g = Box("Shot", Vector3.zero, 0.5f, 0.5f, true);
        g.AddComponent<SpriteRenderer>().sprite = SpriteOf(Tex());
        g.AddComponent<BossProjectile>().speed = speed;
        return Host.Prefab(g);
    }

    /// <summary>The boss, its cannon and the desktop camera, whose world matches the game view's.</summary>
    internal static BossSprite Boss(Camera playerCam)
    {
        // With the stub camera, an orthographic size of 7.5 on a 1920 by 1080 target gives half
        // extents of 7.5 × 1920 / 1080 ≈ 13.3 by 7.5 world units around the camera.
        var desktopCam = Obj("Desktop Camera", new Vector3(0, 0, -10)).AddComponent<Camera>();
        desktopCam.targetTexture = new RenderTexture(1920, 1080, 0, RenderTextureFormat.ARGB32);
        desktopCam.orthographicSize = 7.5f;
        var shake = Obj("Shake Reference");
        var boss = Add<ScreenShake>("Boss").gameObject.AddComponent<BossSprite>();
        boss.GetComponent<ScreenShake>().target = shake.transform;
        boss.introCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 90));
        boss.battlePos = Obj("Battle Position", new Vector3(4, 3)).transform;
        boss.shakeReference = shake;
        boss.projectile = Shot(-30);
        boss.sprite = Box("Boss Sprite", new Vector3(4, 20), 40, 3);
        boss.sprite.AddComponent<SpriteRenderer>();
        // The sprite, the cannon and the explosions start inactive. The fight test asserts that
        // the game switches the cannon on after the drop and the explosions on at death.
        boss.sprite.SetActive(false);
        boss.windowHitbox = Box("Window Hitbox", Vector3.zero, 1, 1, true);
        boss.playerCam = playerCam;
        boss.desktopCam = desktopCam;
        Add<FileDrop>("File Drop");
        boss.cannonMonitor = Add<CannonMonitor>("Cannon Monitor");
        boss.cannon = Box("Cannon", Vector3.zero, 40, 20, true);
        var cannon = boss.cannon.AddComponent<WindowCannon>();
        cannon.boss = boss;
        cannon.cannonPos = boss.cannon.transform;
        cannon.fireball = Shot(30);
        cannon.monitor = boss.cannonMonitor;
        boss.cannon.SetActive(false);
        boss.explosions = Obj("Explosions");
        boss.explosions.SetActive(false);
        return boss;
    }

    /// <summary>The player's part: drags Canon.png back into the game once it is on the Desktop, then fires.</summary>
    internal static void Fight(BossSprite boss, string desktop, Func<bool> until)
    {
        string canon = Path.Combine(desktop, "Canon.png");
        // Fight runs twice in the first test; once the file has been dropped in, the second call
        // goes straight to firing.
        if (!boss.cannonMonitor.droppedIn)
        {
            Assert.True(Host.RunUntil(() => File.Exists(canon), 40));
            // The stub flips y to turn this client point into a screen point, so on a
            // 720-pixel-high screen it becomes (640, 620) before Camera.main maps it into the
            // world.
            UnityDragAndDropHook.Drop(new List<string> { canon }, new POINT(640, 100));
            // The drop must take the file off the desktop, and one frame later the cannon must be
            // active.
            Assert.False(File.Exists(canon));
            Host.Step();
            Assert.True(boss.cannon.activeSelf);
        }
        // This allows at most 200 presses 0.6 seconds apart, about 120 simulated seconds. The loop
        // asserts nothing itself, so callers check the outcome afterwards.
        for (int i = 0; i < 200 && !until(); i++)
        {
            Host.Press("Fire1");
            Host.Run(0.6f);
        }
    }

    static int CannonShots() => UnityEngine.Object.FindObjectsOfType<BossProjectile>().Count(p => p.speed > 0);

    [Fact]
    public void BossFliesInShootsTheWindowGoesOnTheDesktopAndFallsToTheCannon()
    {
        Ground();
        var p = Player();
        p.magicEnabled = false;
        var boss = Boss(cam);
        // With health 2, the first Fight can end at health 1 and the second at stage 2 with health
        // 0.
        boss.health = 2;
        Host.Step();
        boss.Trigger();
        // The boss must leave the player at full health for 4.5 seconds, then land a hit within 3
        // more seconds while still in stage 0.
        Host.Run(4.5f);
        Assert.Equal(3, p.health);
        Assert.True(Host.RunUntil(() => p.health < 3, 3));
        Assert.Equal(0, boss.Stage());
        Assert.True(Host.RunUntil(() => boss.Stage() == 1, 12));
        Fight(boss, desktop, () => boss.health == 1);
        // At health 1, between the two fights, a fire press must produce no cannon fireball.
        Host.Press("Fire1");
        Host.Step();
        Assert.Equal(0, CannonShots());
        Fight(boss, desktop, () => boss.Stage() == 2);
        Assert.Equal(0, boss.health);
        // Reaching zero health does not mark the boss dead at once; death must follow within 6
        // seconds. Assert.False(boss.sprite) then relies on a destroyed object comparing false, as
        // in Unity.
        Assert.False(boss.dead);
        Assert.True(Host.RunUntil(() => boss.dead, 6));
        Assert.Equal(3, boss.Stage());
        Assert.True(boss.explosions.activeSelf && !boss.cannon.activeSelf);
        Host.Run(1.1f);
        Assert.False(boss.sprite);
    }

    [Fact]
    public void OnlyTheHitThatReachesZeroStartsTheDeath()
    {
        // Only a bare PlayerController is present here. The first hit lands right after Trigger
        // and the second three seconds later, and death must follow within 2.5 seconds. A further
        // hit after death must leave the stage at 3.
        var boss = Boss(cam);
        boss.health = 1;
        Add<PlayerController>("Player");
        Host.Step();
        boss.Trigger();
        boss.Hit();
        Host.Run(3);
        boss.Hit();
        Assert.True(Host.RunUntil(() => boss.dead, 2.5f));
        boss.Hit();
        Assert.Equal(3, boss.Stage());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DeletingOrRenamingTheCannonFileIsNoticedAndOtherDropsAreIgnored(bool rename)
    {
        var monitor = Add<CannonMonitor>("Cannon Monitor");
        Add<FileDrop>("File Drop");
        Host.Step();
        // The monitor writes Canon.png. Dropping a copy named Other.png must set neither flag,
        // while deleting or renaming the real file must set deleted within 5.
        monitor.SendToDesktop();
        string canon = Path.Combine(desktop, "Canon.png");
        string other = Path.Combine(desktop, "Other.png");
        File.Copy(canon, other);
        UnityDragAndDropHook.Drop(new List<string> { other }, new POINT(10, 10));
        Assert.False(monitor.droppedIn || monitor.deleted);
        if (rename)
            File.Move(canon, canon + ".bak");
        else
            File.Delete(canon);
        Assert.True(Host.RunUntil(() => monitor.deleted, 5));
    }

    [Fact]
    public void Level5PlaysTheBossFightBetweenTwoResolutionsThenTheBlackHoleTakesSerge()
    {
        Ground();
        var serge = Player();
        var dmgr = Dialogues();
        Music();
        // One object carries the level's audio, its resolution changer and the sequencer; the boss
        // gets a changer of its own set to 1600 by 900.
        var level = Add<AudioSource>("Level 5").gameObject.AddComponent<ResolutionChanger>().gameObject.AddComponent<Level5Sequencer>();
        var res = level.GetComponent<ResolutionChanger>();
        level.serge = serge.gameObject;
        level.dialogues = Lines(15);
        level.boxSolvedTrig = Sensor(3);
        level.leverTrig = Sensor(6);
        level.lever = Add<SpriteRenderer>("Lever");
        level.bossResChanger = Add<ResolutionChanger>("Boss Resolution");
        level.bossResChanger.width = 1600;
        level.bossResChanger.height = 900;
        level.boss = Boss(cam);
        level.boss.health = 1;
        level.ui = Add<Canvas>("UI");
        level.playerCam = cam;
        level.desktopCam = level.boss.desktopCam;
        level.safetyWall = Obj("Safety Wall");
        level.safetyWall.SetActive(false);
        var hole = Box("Black Hole", new Vector3(-3, 2), 0.3f, 0.3f, true).AddComponent<BlackHoleIn>();
        hole.serge = serge.gameObject;
        hole.twinkle = Obj("Twinkle");
        hole.gameObject.SetActive(false);
        level.blackHole = hole.gameObject;
        level.loader = Add<LevelLoader>("Loader");
        // Holding right walks Serge into the lever trigger. Input is released before waiting for
        // the boss resolution's 1600-pixel width.
        Host.SetAxis("Horizontal", 1);
        Assert.True(Talk(() => level.leverTrig.triggered, 30));
        Host.SetAxis("Horizontal", 0);
        Assert.True(Talk(() => Screen.width == 1600, 30));
        Assert.True(level.safetyWall.activeSelf && serge.noMovementInput && level.lever.flipX);
        Assert.Equal(level.desktopCam, level.ui.worldCamera);
        Assert.Equal(1600, WinUtils.WindowRect(Application.productName).width);
        Assert.True(Talk(() => level.boss.sprite.activeSelf, 10));
        // Once the fight ends in death, the width must return to 1280, and the black hole must
        // appear and carry Serge into Level6.
        Fight(level.boss, desktop, () => level.boss.dead);
        Assert.True(Talk(() => Screen.width == 1280, 10));
        Assert.True(Talk(() => hole.gameObject.activeSelf, 30));
        Assert.True(Talk(() => SceneManager.GetActiveScene().name == "Level6", 40));
        Assert.True(hole.sucked);
    }
}
