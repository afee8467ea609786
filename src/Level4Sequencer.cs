/*
 * Drives level 4's window sequence: the player moves freely without magic until the glass-break
 * sensor fires, is then stopped, and two dialogues frame the glass breaking. The splitter's flags
 * pace the rest: music and arrow hints appear once it is in position, the arrows fade on the first
 * move, and when it is over the music stops, six dialogues play and Level3_2 loads.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class Level4Sequencer : MonoBehaviour
{

    public GameObject serge;
    AudioSource audioSource;
    public AudioClip theme;

    /// <summary>
    /// Needs at least 8 entries (1 + 1 + 6 dialogues), because each one removes the list head.
    /// </summary>
    public List<Dialogue> dialogues;

    PlayerController serge_ct;
    DialogueManager dmgr;
    MusicManager music;

    public SensorTrigger glassBreakTrigger;
    public WindowGlassBreak glassBreak;
    public ScreenSplitter splitter;
    public KeyboardArrows arrows;

    public LevelLoader loader;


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
        serge_ct.controlEnabled = true;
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

        yield return new WaitUntil(() => glassBreakTrigger.triggered);
        // Zeroing move and blocking input halts Serge while control stays enabled.
        serge_ct.move = Vector2.zero;
        serge_ct.noMovementInput = true;

        yield return PlayNextDialogues(1);
        yield return WaitDialogue();

        // This dialogue is started but not awaited, so the glass-break sequence runs while it
        // plays.
        yield return PlayNextDialogues(1);

        glassBreak.StartSequence();

        yield return new WaitUntil(() => splitter.inPosition);
        music.SetRelativeVolume(0.3f);
        music.PlayMusic(theme);
        arrows.FadeIn();

        yield return new WaitUntil(() => splitter.firstMove);
        arrows.FadeAway();

        yield return new WaitUntil(() => splitter.over);
        music.StopMusic();
        yield return PlayNextDialogues(6);
        yield return WaitDialogue();
        loader.LoadLevelByName("Level3_2");
    }
}
