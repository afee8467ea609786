/*
 * Plays the first level's closing sequence once Level1SequencerPart2 calls BeginSequencer. It
 * teleports Serge, the princess and the camera to the credits area, walks them left, shows the
 * credits and then waits on PrincessMonitor. It first waits for the princess to leave the top of
 * the screen as a desktop file, then for that file to be dropped back in or deleted. Deletion
 * plays failDialogue and quits the application; a drop leads to the black hole and loads Level2.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Level1SequencerCredits : MonoBehaviour
{
    public GameObject serge;
    public GameObject princess;
    public GameObject credits;
    public GameObject blackhole;
    public Transform creditsArrivalPos;
    public SensorTrigger creditsWalkEnd;
    public List<Dialogue> dialogues;
    public Dialogue failDialogue;
    PlayerController serge_ct;
    PlayerController princ_ct;
    PrincessMonitor monitor;
    DialogueManager dmgr;
    public LevelLoader levelLoader;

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
    /// Advances with no empty-list guard: the drop path makes 11 advances and the deletion path 8,
    /// so dialogues needs at least that many entries or RemoveAt throws.
    /// </summary>
    IEnumerator PlayNextDialogue()
    {
        yield return WaitDialogue();
        dialogues.RemoveAt(0);
        dmgr.PlayDialogue();
    }

    public void BeginSequencer()
    {
        StartCoroutine(LevelSequencer());
    }

    /// <summary>
    /// References are cached in Awake so they are ready whenever BeginSequencer is called.
    /// </summary>
    void Awake()
    {
        serge_ct = serge.GetComponent<PlayerController>();
        princ_ct = princess.GetComponent<PlayerController>();
        dmgr = FindObjectOfType<DialogueManager>();
        monitor = GetComponent<PrincessMonitor>();
        levelLoader = FindObjectOfType<LevelLoader>();
    }

    IEnumerator LevelSequencer()
    {
        foreach(Dialogue dialogue in dialogues) {
            dmgr.EnqueueDialogue(dialogue);
        }

        yield return PlayNextDialogues(1);

        /// Princess arrive
        serge.transform.position = new Vector3(creditsArrivalPos.position.x, creditsArrivalPos.position.y, serge.transform.position.z);
        serge_ct.controlEnabled = false;
        // The princess starts 5 units left of Serge and the camera 40 units left of the arrival
        // point, each keeping its z; both characters then walk left at 0.1.
        princess.transform.position = new Vector3(creditsArrivalPos.position.x - 5, creditsArrivalPos.position.y, princess.transform.position.z);
        princ_ct.controlEnabled = false;
        Camera.main.transform.position = new Vector3(creditsArrivalPos.position.x - 40, Camera.main.transform.position.y, Camera.main.transform.position.z);

        serge_ct.moveCommand.x = -0.1f;
        princ_ct.moveCommand.x = -0.1f;
        yield return PlayNextDialogues(1);

        yield return new WaitUntil(() => creditsWalkEnd.triggered );
        princ_ct.controlEnabled = false;
        princ_ct.moveCommand.x = 0.0f;
        yield return WaitDialogue();
        credits.SetActive(true);
        // PrincessMonitor sets onDesktop once this princess's screen position rises above the top
        // of the screen.
        princess.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
        yield return PlayNextDialogues(1);

        yield return new WaitUntil(() => monitor.onDesktop );
        yield return PlayNextDialogues(2);

        /// React to princess deletion
        yield return WaitDialogue();
        serge_ct.moveCommand.x = 0.0f;
        serge_ct.SetEmotion(PlayerController.Emotion.Surprised);
        serge_ct.GetComponent<SpriteRenderer>().flipX = false;
        yield return new WaitForSeconds(1.0f);
        serge_ct.SetEmotion(PlayerController.Emotion.Neutral);

        yield return PlayNextDialogues(3);
        yield return new WaitUntil(() => monitor.droppedIn || monitor.deleted );

        // The dialogue still current when the player acts is ended, with stayOnScreen cleared
        // first, before either outcome plays its own lines.
        dmgr.currentDialogue.stayOnScreen = false;
        dmgr.EndDialogue();

        if (monitor.deleted)
        {
            // princess reacts to deletion
            dmgr.PushImmediateDialogue(failDialogue);
            dmgr.PlayDialogue();

            yield return WaitDialogue();
            yield return new WaitForSeconds(1.0f);
            Application.Quit();
        }
        else
        {
            // princess lays the trap for serge
            yield return PlayNextDialogues(2);

            // serge notices black hole after princess teases him
            yield return WaitDialogue();
            blackhole.SetActive(true);
            yield return PlayNextDialogues(1);

            // ass kicking and cut to black for next level
            yield return WaitDialogue();
            levelLoader.LoadLevelByName("Level2");
        }
    }
}
