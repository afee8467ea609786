/*
 * Exercises EnemyController on scenes built in code: patrol, spotting and chasing the player,
 * melee and magic attacks, damage and death. Each test swaps in a stub animator controller whose
 * events call the enemy's own handlers (MeleeHit, DeathAnimEnd, MagicCast) at fixed delays, so
 * attacks and deaths finish in game time without real animation clips.
 */
using UnityEngine;
using Xunit;

public class EnemyTests : Scene
{
    /// <summary>
    /// Each call installs a fresh controller, so events from an earlier call are dropped; each
    /// tuple is passed to AddEvent as state name, delay in seconds and method name.
    /// </summary>
    static void Events(Animator a, params (string after, float seconds, string function)[] events)
    {
        a.runtimeAnimatorController = new RuntimeAnimatorController();
        foreach (var e in events)
            a.runtimeAnimatorController.AddEvent(e.after, e.seconds, e.function);
    }

    [Fact]
    public void EnemyPatrolsSpotsChasesAndHitsThePlayerThenDiesAndIsDestroyed()
    {
        Ground();
        var p = Player("Player", 12);
        var e = Enemy(0);
        e.think = true;
        e.attackDelay = 0.5f;
        e.attackDistance = 1.5f;
        Events(e.GetComponent<Animator>(), ("Attack", 0.2f, "MeleeHit"), ("dead", 0.5f, "DeathAnimEnd"));
        // With think on, the enemy stays idle for the first 3.9 s and only starts its leftward
        // patrol during the next 1.5 s.
        Host.Run(3.9f);
        Assert.Equal(0, e.move.x);
        Host.Run(1.5f);
        Assert.True(e.move.x < 0 && e.transform.position.x < 0);
        Assert.True(Host.RunUntil(() => e.state == EnemyController.State.Chasing, 12));
        Assert.True(e.exclamationBox.activeSelf);
        // The player starts at x = 12, so the enemy only lands a hit after it has turned, chased
        // and closed to attackDistance.
        Assert.True(Host.RunUntil(() => p.health < 3, 10));
        Assert.Equal(EnemyController.State.Attacking, e.state);
        e.ApplyDamage(1);
        Assert.True(e.dead);
        // `!e` uses Unity's object truth test, which turns false once the object is destroyed; the
        // 0.5 s DeathAnimEnd event has to run within the 1 s budget.
        Assert.True(Host.RunUntil(() => !e, 1));
        Assert.False(e.exclamationBox.activeSelf);
    }

    [Fact]
    public void DamageBelowHealthHurtsAndZeroIsALightHit()
    {
        var e = Enemy(0);
        e.health = 3;
        Host.Step();
        // A zero-damage hit leaves health at 3 but still sets `hit` and plays the hurt sound.
        e.ApplyDamage(0);
        Assert.Equal(3, e.health);
        Assert.True(e.hit && e.GetComponent<AudioSource>().isPlaying);
        e.ApplyDamage(1);
        Assert.True(e.GetComponent<Animator>().GetBool("Hurt"));
        Assert.False(e.dead);
    }

    [Fact]
    public void MagicCastShootsTheWayTheEnemyFacesAndTheAttackLoopFiresLeft()
    {
        Ground();
        var e = Enemy(0);
        Events(e.GetComponent<Animator>(), ("Attack", 0.1f, "MagicCast"));
        // Half a second of rightward motion makes the enemy face right, and it keeps that facing
        // after move.x returns to 0.
        e.move.x = 1;
        Host.Run(0.1f);
        e.move.x = 0;
        e.GetComponent<Animator>().SetTrigger("Attack");
        Host.Run(0.3f);
        var shot = Object.FindObjectOfType<Fireball>();
        // The prefab's speed is -10, so a positive speed shows the cast flips the shot to match
        // the enemy's facing.
        Assert.True(shot.speed > 0 && shot.transform.position.x > e.transform.position.x);
        // The first shot is removed so that FindObjectOfType below can only find the shot fired by
        // the attack loop.
        Object.Destroy(shot.gameObject);
        e.EnableAttack();
        Host.Run(0.1f);
        Assert.True(Object.FindObjectOfType<Fireball>().transform.position.x < e.transform.position.x);
    }
}
