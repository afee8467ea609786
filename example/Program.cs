using System;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// The host's part: builds Level 3's opening in code as the engine would load the scene, runs the
/// stand-in player, presses Submit once a second and prints each sentence shown, until Serge has
/// control.
/// </summary>
static class Program
{
    static void Main()
    {
        Host.Reset();

        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);

        var ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider2D>().size = new Vector2(40, 1);
        ground.transform.position = new Vector3(0, -3, 0);

        var serge = new GameObject("Player") { tag = "Player" };
        serge.AddComponent<SpriteRenderer>();
        serge.AddComponent<BoxCollider2D>();
        serge.AddComponent<Rigidbody2D>();
        var player = serge.AddComponent<PlayerController>();

        var box = new GameObject("Dialogue Box").AddComponent<RectTransform>();
        var text = box.gameObject.AddComponent<TMP_Text>();
        box.gameObject.SetActive(false);
        var dialogueManager = new GameObject("Dialogue Manager").AddComponent<DialogueManager>();
        dialogueManager.dialogueBox = box;
        dialogueManager.dialogueText = text;

        new GameObject("Music").AddComponent<AudioSource>().gameObject.AddComponent<MusicManager>();

        var level = new GameObject("Level 3");
        level.AddComponent<AudioSource>();
        var sequencer = level.AddComponent<Level3Sequencer1>();
        sequencer.serge = serge;
        sequencer.theme = new AudioClip();
        sequencer.dialogues = Enumerable.Range(1, 14)
            .Select(i => new Dialogue { sentences = new[] { $"Dialogue {i}, first sentence.", $"Dialogue {i}, second sentence." } })
            .ToList();

        string shown = null;
        float nextSubmit = 1f;
        do
        {
            Host.Step();
            if (box.gameObject.activeSelf && text.text != shown)
                Console.WriteLine(shown = text.text);
            if (Time.time >= nextSubmit)
            {
                Host.Press("Submit");
                nextSubmit += 1f;
            }
        } while (!player.controlEnabled);

        Console.WriteLine("Serge has control.");
    }
}
