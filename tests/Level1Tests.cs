/*
 * Plays level 1 end to end. Level1Sequencer runs the opening, where arriving enemies carry the
 * princess off, the crown drops and night falls into a real-time nap. Level1SequencerPart2 then
 * covers the first fight and the boss, and Level1SequencerCredits the closing dialogue. Talk
 * advances the scene and presses Submit along the way, so dialogues move on by themselves.
 * Reflection writes the private nap_start field to stand for hours of real clock time passing. The
 * Demon helper builds the boss shared by both boss tests.
 */
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

public class Level1Tests : Scene
{
    [Fact]
    public void OpeningCarriesThePrincessAwayThenNightFallsUntilTheClockIsEightHoursOn()
    {
        // The arriving enemies must pass through one another and through the player and princess,
        // so those layer pairs stop colliding.
        int enemyLayer = LayerMask.NameToLayer("Enemy"), friendly = LayerMask.NameToLayer("Friendly");
        Physics2D.IgnoreLayerCollision(enemyLayer, enemyLayer);
        Physics2D.IgnoreLayerCollision(enemyLayer, friendly);
        Ground();
        var serge = Player();
        var princess = Character<PlayerController>("Princess", new Vector3(-1, 0), "Untagged");
        serge.gameObject.layer = princess.gameObject.layer = friendly;
        var fx = cam.gameObject.AddComponent<PostFX>();
        fx.material = new Material();
        var d = Dialogues();
        Music();
        var enemy = Enemy(0);
        enemy.gameObject.layer = enemyLayer;
        // The enemy built here becomes the prefab that every arrival sprite instantiates.
        Host.Prefab(enemy.gameObject);
        var g = Add<AudioSource>("Level 1").gameObject;
        g.AddComponent<ScreenShake>();
        var arrival = g.AddComponent<EnemyArrival>();
        // Three arrivals. Index i starts at (10+i, 8), lands at (8+2i, 0) and takes 1+0.5i
        // seconds. For i = 2 that is (12, 8) to (12, 0) over 2 s.
        arrival.sprites = Enumerable.Range(0, 3).Select(i => new EnemyArrival.SpriteInstance
        {
            prefab = enemy.gameObject,
            tex = Tex(),
            origin = Obj("Origin", new Vector3(10 + i, 8)).transform,
            destination = Obj("Destination", new Vector3(8 + 2 * i, 0)).transform,
            duration = 1 + i * 0.5f,
        }).ToArray();
        var level = g.AddComponent<Level1Sequencer>();
        (level.serge, level.princess, level.crown) = (serge.gameObject, princess.gameObject, Add<Rigidbody2D>("Crown").gameObject);
        // The crown stays hidden until the princess is taken and it falls.
        level.crown.SetActive(false);
        (level.captureSpot, level.enemyStop) = (Obj("Capture Spot", new Vector3(2, 0)).transform, Obj("Enemy Stop"));
        (level.dialogues, level.nap_dialogue) = (Lines(30), new Dialogue { sentences = new[] { "nap {0} {1}" } });
        (level.introStopTrigger, level.leftControlTrigger) = (Sensor(4), Sensor(-150));
        (level.crownController, level.noCrownController) = (new AnimatorOverrideController(), new AnimatorOverrideController());
        var part2 = g.AddComponent<Level1SequencerPart2>();
        (part2.serge, part2.princess, part2.leftWalls, part2.firstCombatTrigger) = (serge.gameObject, princess.gameObject, Obj("Left Walls"), Sensor(300));
        Host.Step();
        Assert.False(serge.controlEnabled || princess.controlEnabled || serge.magicEnabled);
        Assert.Equal(level.crownController, princess.GetComponent<Animator>().runtimeAnimatorController);
        Assert.True(Talk(() => level.introStopTrigger.triggered, 20));
        // The princess walks in and stops short of the intro trigger at x = 4.
        Assert.InRange(princess.transform.position.x, 1, 4);
        Assert.True(Talk(() => arrival.Finished(), 30));
        Assert.False(Shown(0) || Shown(2));
        // Being parented to the third arrival's instance means the princess is being carried away.
        Assert.True(Talk(() => princess.transform.parent == arrival.sprites[2].instance.transform, 20));
        Assert.True(level.crown.activeSelf);
        Assert.True(Talk(() => !arrival.sprites[2].instance, 30));
        // After the carrier is destroyed, the princess is unparented and flipped, and the crown
        // has landed left of x = -5.
        Assert.True(princess.transform.parent == null && princess.GetComponent<SpriteRenderer>().flipX && level.crown.transform.position.x < -5);
        Assert.True(Talk(() => serge.controlEnabled, 30));
        Host.SetAxis("Horizontal", -1);
        Assert.True(Talk(() => level.leftControlTrigger.triggered, 40));
        Host.SetAxis("Horizontal", 0);
        // Post-effect intensity above 0.9 marks nightfall.
        Assert.True(Talk(() => fx.intensity > 0.9f, 40));
        Assert.True(Talk(() => Text(d).StartsWith("nap "), 35));
        var napStart = typeof(Level1Sequencer).GetField("nap_start", BindingFlags.NonPublic | BindingFlags.Instance);
        // Backdating nap_start by three hours fixes the wake-up time the sequencer logs. For
        // example, a start of 21:00:00 gives "Waking up at 05:00:00".
        var start = DateTime.Now.ToLocalTime() - TimeSpan.FromHours(3);
        napStart.SetValue(level, start);
        Assert.Contains("Waking up at " + (start + TimeSpan.FromHours(8)).ToString("HH:mm:ss"), Log(() => Host.Run(1.1f)));
        // Only three of the eight hours have passed, so the left walls stay up.
        Assert.True(part2.leftWalls.activeSelf);
        // The clock moved eight hours on: nap_start is set 8 h back (no faketime).
        napStart.SetValue(level, DateTime.Now.ToLocalTime() - TimeSpan.FromHours(8));
        Assert.True(Talk(() => !part2.leftWalls.activeSelf, 20));
        Assert.True(serge.controlEnabled);
        // Nightfall is undone once the player wakes.
        Assert.True(fx.material.GetFloat("_Intensity") < 0.9f);
    }

    static DemonBoss Demon(Texture2D heartTex)
    {
        // A solid 2 x 3 box tagged Enemy at (20, 1), with a Slam animation event that calls
        // SlamShake 0.3 s in.
        var boss = Box("Boss", new Vector3(20, 1), 2, 3, false, "Enemy");
        boss.AddComponent<AudioSource>();
        boss.AddComponent<SpriteRenderer>();
        boss.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        boss.GetComponent<Animator>().runtimeAnimatorController.AddEvent("Slam", 0.3f, "SlamShake");
        boss.AddComponent<ScreenShake>();
        boss.AddComponent<ScreenShake>();
        var demon = boss.AddComponent<DemonBoss>();
        (demon.bossName, demon.heartCount, demon.heartTex) = (Add<TMP_Text>("Boss Name"), 5, heartTex);
        demon.explosion = Add<Animator>("Explosion").gameObject;
        demon.explosion.SetActive(false);
        (demon.thunder, demon.thunderSpot) = (Host.Prefab(Add<AudioSource>("Thunder").gameObject), Obj("Thunder Spot").transform);
        return demon;
    }

    [Fact]
    public void BossIntroWithoutAHeartTextureShowsNoHeartsAndEnds()
    {
        // Passing a null heart texture checks that the intro still finishes and that no heart
        // sprite ever appears on the desktop.
        var demon = Demon(null);
        Host.Step();
        demon.StartIntro();
        Assert.True(Host.RunUntil(() => demon.introOver, 10));
        Assert.False(Shown(0));
    }

    [Fact]
    public void FightsEndWithTheBossDestroyedTheEnemiesFleeingAndTheCredits()
    {
        Ground();
        var serge = Player();
        // Fire1 needs spell prefabs to cast, and health 10 gives room to take hits during both
        // fights.
        Spells(serge);
        serge.health = 10;
        var princess = Character<PlayerController>("Princess", new Vector3(-3, 0), "Untagged");
        var d = Dialogues();
        Music();
        var demon = Demon(Tex());
        var boss = demon.gameObject;
        var g = Add<AudioSource>("Level 1");
        var part2 = g.gameObject.AddComponent<Level1SequencerPart2>();
        var credits = g.gameObject.AddComponent<Level1SequencerCredits>();
        (credits.serge, credits.princess, credits.dialogues) = (serge.gameObject, princess.gameObject, Lines(1, "credits"));
        var yellow = Enemy(8);
        yellow.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        // The yellow enemy needs the death event so it is destroyed after it dies and the sequence
        // can continue.
        yellow.GetComponent<Animator>().runtimeAnimatorController.AddEvent("dead", 0.5f, "DeathAnimEnd");
        (part2.serge, part2.princess, part2.yellowEnemy, part2.redEnemy, part2.bearEnemy, part2.boss) = (serge.gameObject, princess.gameObject, yellow.gameObject, Enemy(30, "Red").gameObject, Enemy(32, "Bear").gameObject, boss);
        (part2.yellowBlock, part2.leftWalls, part2.dialogues) = (Obj("Yellow Block"), Obj("Left Walls"), Lines(25));
        (part2.firstCombatTrigger, part2.bossTrigger, part2.creditsTrigger) = (Sensor(3), Sensor(14), Sensor(100));
        Host.Step();
        // BeginSequencer is called directly, which starts part two without the opening and takes
        // down the left walls.
        part2.BeginSequencer();
        Assert.False(part2.leftWalls.activeSelf);
        Host.SetAxis("Horizontal", 1);
        Assert.True(Talk(() => part2.firstCombatTrigger.triggered, 5));
        Host.SetAxis("Horizontal", 0);
        // For the first combat, magic is unlocked while movement input is frozen, so the player
        // can only cast.
        Assert.True(Talk(() => serge.magicEnabled && serge.noMovementInput, 15));
        Host.Press("Fire1");
        Assert.True(Talk(() => yellow.hit, 3));
        // A single spell only hurts the yellow enemy, so it has to be finished by a jump.
        Assert.False(yellow.dead);
        Assert.True(yellow.exclamationBox.activeSelf);
        Assert.True(Talk(() => !serge.noMovementInput, 10));
        // The player jumps onto the yellow enemy.
        Host.Press("Jump");
        Host.SetAxis("Horizontal", 1);
        // The result is not asserted. The run only bounds how long the player moves right before
        // the stomp.
        Host.RunUntil(() => serge.transform.position.x >= yellow.transform.position.x, 2);
        Host.SetAxis("Horizontal", 0);
        Assert.True(Host.RunUntil(() => !yellow, 3));
        Assert.True(Talk(() => !part2.yellowBlock.activeSelf && serge.controlEnabled, 10));
        Host.SetAxis("Horizontal", 1);
        Assert.True(Talk(() => part2.bossTrigger.triggered, 10));
        Host.SetAxis("Horizontal", 0);
        Assert.True(Talk(() => demon.introOver, 30));
        // After the intro, desktop sprites 0 and 4 are showing and the boss name has been written.
        Assert.True(Shown(0) && Shown(4) && demon.bossName.text != "");
        Assert.True(Talk(() => serge.controlEnabled && serge.noMovementInput, 10));
        Host.Press("Fire1");
        Assert.True(Talk(() => !boss, 30));
        // Destroying the boss takes the desktop sprites down again.
        Assert.False(Shown(0) || Shown(4));
        // The red and bear enemies flee right at move.x = 2 once the boss is gone.
        Assert.True(Talk(() => part2.redEnemy.GetComponent<EnemyController>().move.x == 2, 10));
        Assert.Equal(2, part2.bearEnemy.GetComponent<EnemyController>().move.x);
        Assert.True(Talk(() => Text(d) == "credits0", 30));
    }
}
