/*
 * Plays a level 3 scene: it queues all dialogues, starts the theme at 0.3 relative volume, plays
 * nine dialogues in order with the player locked, and then gives back movement control.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class Level3Sequencer2 : MonoBehaviour
{
    public GameObject serge;
    AudioSource audioSource;
    public AudioClip theme;

    public List<Dialogue> dialogues;

    PlayerController serge_ct;
    DialogueManager dmgr;
    MusicManager music;

    public ResolutionChanger resChanger;

    IEnumerator WaitDialogue()
    {
        yield return new WaitUntil(() => !dmgr.inDialogue);
    }

    IEnumerator PlayNextDialogues(int count)
    {
        for (int i = 0; i < count; i++)
        {
            yield return PlayNextDialogue();
        }
    }

    IEnumerator PlayNextDialogue()
    {
        yield return WaitDialogue();

        // The list needs at least nine entries, since each dialogue removes its head and
        // RemoveAt(0) throws when the list is empty.
        dialogues.RemoveAt(0);
        dmgr.PlayDialogue();
    }

    // Start is called before the first frame update
    void Start()
    {
        serge_ct = serge.GetComponent<PlayerController>();
        dmgr = FindObjectOfType<DialogueManager>();
        music = FindObjectOfType<MusicManager>();
        audioSource = GetComponent<AudioSource>();
        BeginSequencer();
    }

    public void BeginSequencer()
    {
        serge_ct.controlEnabled = false;
        serge_ct.magicEnabled = false;

        StartCoroutine(LevelSequencer());
    }

    // Update is called once per frame
    void Update()
    {

    }

    IEnumerator LevelSequencer()
    {
        foreach (Dialogue dial in dialogues)
        {
            dmgr.EnqueueDialogue(dial);
        }

        music.SetRelativeVolume(0.3f);
        music.PlayMusic(theme);

        // introduction to bus
        yield return PlayNextDialogues(9);

        yield return WaitDialogue();
        // Magic stays disabled, because only controlEnabled is restored.
        serge_ct.controlEnabled = true;
    }
}
