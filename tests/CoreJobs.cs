/*
 * Exercises the dialogue manager and the player controller through simulated frames. Dialogue
 * tests queue or push Dialogue objects, start them with PlayDialogue and advance them with Submit
 * presses, checking the shown text and whether the box is open. Player tests build the ground and
 * player with the base helpers and check walking, jumping, spells, damage and scripted movement.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DialogueTests : Scene
{
    [Fact]
    public void QueuedDialoguesPlayInOrderAndSubmitAdvancesThenEnds()
    {
        var d = Dialogues();
        d.EnqueueDialogue(new Dialogue { sentences = new[] { "a", "b" } });
        d.EnqueueDialogue(new Dialogue { sentences = new[] { "c" } });
        // Queued dialogues do not start by themselves: PlayDialogue begins the first, and each
        // Submit press takes effect on the next Host.Step.
        Host.Step();
        d.PlayDialogue();
        Assert.True(d.inDialogue && d.dialogueBox.gameObject.activeSelf);
        Assert.Equal("a", Text(d));
        Host.Press("Submit");
        Host.Step();
        Assert.Equal("b", Text(d));
        Host.Press("Submit");
        Host.Step();
        // Submit past the last sentence closes the box, and the second queued dialogue waits for
        // another PlayDialogue.
        Assert.False(d.inDialogue || d.dialogueBox.gameObject.activeSelf);
        d.PlayDialogue();
        Assert.Equal("c", Text(d));
    }

    [Fact]
    public void StayOnScreenHoldsTheLastSentenceAndPushedDialogueGoesFirst()
    {
        var d = Dialogues();
        d.EnqueueDialogue(new Dialogue { sentences = new[] { "queued" } });
        // A pushed dialogue plays before one already queued. With stayOnScreen set, Submit on its
        // last sentence keeps it open until the flag is cleared.
        d.PushImmediateDialogue(new Dialogue { sentences = new[] { "pushed" }, stayOnScreen = true });
        Host.Step();
        d.PlayDialogue();
        Assert.Equal("pushed", Text(d));
        Host.Press("Submit");
        Host.Step();
        Assert.True(d.inDialogue);
        d.currentDialogue.stayOnScreen = false;
        Host.Press("Submit");
        Host.Step();
        Assert.False(d.inDialogue);
        // EndDialogue closes the box at once, without any Submit press.
        d.PlayDialogue();
        d.EndDialogue();
        Assert.False(d.inDialogue || d.dialogueBox.gameObject.activeSelf);
    }

    [Fact]
    public void BoxMovesAwayFromThePlayerUnlessTheThresholdIsOutOfReach()
    {
        var d = Dialogues();
        var player = Obj("Player", new Vector3(0, 4));
        // The box sits at minus the offset, 270, while the player is at y 4, and at the offset,
        // -270, with the player at y -4. An unreachable threshold of 9999 keeps it at -270 even
        // with the player back at y 4.
        d.positionOffset = -270;
        Host.Step();
        Assert.Equal(270, d.dialogueBox.anchoredPosition.y);
        player.transform.position = new Vector3(0, -4);
        Host.Step();
        Assert.Equal(-270, d.dialogueBox.anchoredPosition.y);
        player.transform.position = new Vector3(0, 4);
        d.boxYThreshold = 9999;
        Host.Step();
        Assert.Equal(-270, d.dialogueBox.anchoredPosition.y);
    }
}

public class PlayerTests : Scene
{
    [Fact]
    public void PlayerWalksJumpsCastsAndTheHealthBarFollowsDamage()
    {
        Ground();
        var p = Player();
        Spells(p);
        var enemy = Enemy(4);
        var bar = Add<Slider>("Health Bar");
        var hb = bar.gameObject.AddComponent<HealthBar>();
        hb.player = p;
        hb.slider = bar;
        // Half a second of left input must carry the player past x -1 and flip its sprite.
        Host.SetAxis("Horizontal", -1);
        Host.Run(0.5f);
        Assert.True(p.transform.position.x < -1 && p.GetComponent<SpriteRenderer>().flipX);
        Host.SetAxis("Horizontal", 0);
        Host.Press("Jump");
        Host.Run(0.2f);
        Assert.True(p.transform.position.y > 0.3f);
        Assert.True(Host.RunUntil(() => p.IsGrounded, 3));
        // One step of right input turns the player to face right before Fire1 casts.
        Host.SetAxis("Horizontal", 1);
        Host.Step();
        Host.SetAxis("Horizontal", 0);
        Host.Press("Fire1");
        Host.Step();
        Assert.True(Host.RunUntil(() => enemy.dead, 2));
        p.ApplyDamage(2);
        Host.Step();
        // After 2 damage the bar must read 1 of 3. Damage beyond the remaining health stops at 0
        // and takes control away.
        Assert.Equal((1f, 3f), (bar.value, bar.maxValue));
        p.ApplyDamage(5);
        Assert.Equal(0, p.health);
        Assert.False(p.controlEnabled);
    }

    [Fact]
    public void ScriptsMoveThePlayerWhenControlIsOffOrInputBlocked()
    {
        Ground();
        var p = Player();
        Host.SetAxis("Horizontal", 1);
        // With control off, moveCommand drives move even while the horizontal axis is held at 1.
        // With noMovementInput, a move.x set by script is kept and Jump does not lift the player.
        p.controlEnabled = false;
        p.moveCommand.x = -0.5f;
        Host.Step();
        Assert.Equal(-0.5f, p.move.x);
        p.controlEnabled = true;
        p.noMovementInput = true;
        p.move.x = 0.3f;
        Host.Press("Jump");
        Host.Run(0.3f);
        Assert.Equal(0.3f, p.move.x);
        Assert.True(p.transform.position.y < 0);
        p.move.x = 0;
        p.forceLeft = true;
        Host.Step();
        Assert.True(p.GetComponent<SpriteRenderer>().flipX);
    }

    [Fact]
    public void ZeroSpellScaleGivesALightHitAndLandingOnAnEnemyCrushesItAndBounces()
    {
        Ground();
        var p = Player();
        Spells(p);
        // At scale 0 the spell still lands a hit, but the enemy survives with health 1. Placing
        // the player at (3, 2) must then kill the enemy and bounce the player upward.
        p.spellDamageScale = 0;
        var enemy = Enemy(3);
        Host.Step();
        Host.Press("Fire1");
        Assert.True(Host.RunUntil(() => enemy.hit, 2));
        Assert.False(enemy.dead);
        Assert.Equal(1, enemy.health);
        p.transform.position = new Vector3(3, 2);
        Assert.True(Host.RunUntil(() => enemy.dead, 2));
        Assert.True(p.velocity.y > 0);
        p.SetEmotion(PlayerController.Emotion.Surprised);
        Assert.True(p.exclamationBox.activeSelf);
    }
}
