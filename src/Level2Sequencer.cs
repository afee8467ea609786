/*
 * Scripts level 2 as one coroutine: all dialogues are queued up front, then the player is locked
 * for each cutscene and released to reach the next goal. Each stage waits on a SensorTrigger flag,
 * the chip puzzle's triggered and solved flags, or the Cuve's sergeSpawned, and then plays a fixed
 * number of dialogues. PlayNextDialogue waits for the current dialogue to end, drops the head of
 * the local list and asks DialogueManager to play, so the list must stay in step with the
 * manager's queue. The sequence ends by opening the BigDoor.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class Level2Sequencer : MonoBehaviour
{
    public GameObject serge;
    AudioSource audioSource;
    public AudioClip theme;

    /// <summary>
    /// Must hold at least 26 entries: the stages play 8+1+2+3+2+1+4+1+4 dialogues, and each one
    /// removes an entry with RemoveAt(0), which throws on an empty list.
    /// </summary>
    public List<Dialogue> dialogues;

    PlayerController serge_ct;
    DialogueManager dmgr;
    MusicManager music;

    public AudioClip powerOnClip;

    public ChipPuzzleMonitor puzzleMonitor;
    public Cuve cuve;
    public GameObject door;
    public WindowObstacle fishouvpn;
    public SensorTrigger elevatorTrigger, windowTrigger, enigmaTrigger, wallTrigger, machineTrigger;

    public EnemyController badMeleeShroom;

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

    /// <summary>
    /// Waiting first keeps a new dialogue from starting while another is still showing; the removed
    /// entry itself is not passed to the manager.
    /// </summary>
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
        // Everything is enqueued before any RemoveAt, so the list does not change while it is
        // being enumerated.
        foreach (Dialogue dial in dialogues)
        {
            dmgr.EnqueueDialogue(dial);
        }

        // Walks Serge right for half a second as an entrance, with control still off.
        serge_ct.moveCommand.x = 0.2f;
        yield return new WaitForSeconds(0.5f);
        serge_ct.moveCommand.x = 0;

        music.SetRelativeVolume(0.3f);
        music.PlayMusic(theme);

        // introduction
        yield return PlayNextDialogues(8

            );

        yield return WaitDialogue();
        serge_ct.controlEnabled = true;
        serge_ct.magicEnabled = true;

        // elevator
        yield return new WaitUntil(() => elevatorTrigger.triggered);
        serge_ct.controlEnabled = false;
        serge_ct.magicEnabled = false;
        yield return PlayNextDialogue();

        yield return WaitDialogue();
        serge_ct.controlEnabled = true;
        serge_ct.magicEnabled = true;

        yield return new WaitUntil(() => windowTrigger.triggered);
        serge_ct.controlEnabled = false;
        serge_ct.magicEnabled = false;
        // Unity's object null check also skips an enemy that was never assigned or has already
        // been destroyed.
        if (badMeleeShroom)
        {
            badMeleeShroom.ApplyDamage(1000);
        }

        fishouvpn.ManualTrigger();

        yield return PlayNextDialogues(2);
        yield return WaitDialogue();
        serge_ct.controlEnabled = true;
        // Control is on but input is ignored, so Serge walks left at -0.3 on his own for 4
        // seconds.
        serge_ct.move.x = -0.3f;
        serge_ct.magicEnabled = false;
        serge_ct.noMovementInput = true;

        yield return new WaitForSeconds(4);
        serge_ct.moveCommand.x = 0;
        serge_ct.controlEnabled = false;

        // puzzle

        yield return PlayNextDialogues(3);


        yield return WaitDialogue();
        serge_ct.controlEnabled = true;
        serge_ct.magicEnabled = true;
        serge_ct.noMovementInput = false;

        yield return new WaitUntil(() => enigmaTrigger.triggered);
        serge_ct.controlEnabled = false;
        serge_ct.magicEnabled = false;

        // chip puzzle
        yield return PlayNextDialogues(2);
        yield return WaitDialogue();

        serge_ct.controlEnabled = true;
        serge_ct.magicEnabled = true;

        // The player is frozen once the puzzle opens and freed only after it is solved.
        yield return new WaitUntil(() => puzzleMonitor.triggered);
        serge_ct.controlEnabled = false;
        serge_ct.magicEnabled = false;

        yield return new WaitUntil(() => puzzleMonitor.solved);

        serge_ct.controlEnabled = true;
        serge_ct.magicEnabled = true;

        audioSource.clip = powerOnClip;
        audioSource.Play();

        yield return PlayNextDialogues(1);
        yield return WaitDialogue();
        yield return new WaitUntil(() => wallTrigger.triggered);
        Debug.Log("hey hey hey");



        serge_ct.controlEnabled = false;
        serge_ct.magicEnabled = false;

        // CUVE
        yield return PlayNextDialogues(4);
        yield return WaitDialogue();



        serge_ct.controlEnabled = true;
        serge_ct.magicEnabled = true;

        yield return new WaitUntil(() => machineTrigger.triggered);
        serge_ct.controlEnabled = false;
        serge_ct.magicEnabled = false;

        yield return PlayNextDialogues(1);
        yield return WaitDialogue();

        serge_ct.controlEnabled = true;
        serge_ct.magicEnabled = true;

        // Cuve can also start the vials from its own player trigger; the level then waits until
        // the third vial pair spawns Serge.
        cuve.SpawnVials();

        yield return new WaitUntil(() => cuve.sergeSpawned);

        yield return PlayNextDialogues(4);
        yield return WaitDialogue();
        door.GetComponent<BigDoor>().Open();
    }
}
