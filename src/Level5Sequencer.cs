/*
 * Scripts level five as one coroutine launched from Start. It hands every dialogue in the list to
 * DialogueManager, then alternates between playing dialogues and waiting on sensor triggers, fixed
 * delays or the boss's death. Along the way it freezes the player, moves the UI canvas between the
 * player and desktop cameras, triggers resolution changes, and starts and stops the boss music. At
 * the end it shows the black hole and loads Level6 once that hole reports the player sucked in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Level5Sequencer : MonoBehaviour
{
    public GameObject serge;
    private AudioSource audioSource;
    PlayerController serge_ct;
    DialogueManager dmgr;
    public List<Dialogue> dialogues;

    public SensorTrigger diag_trig;
    public SensorTrigger boxSolvedTrig;
    public SensorTrigger leverTrig;
    public SpriteRenderer lever;
    public ResolutionChanger bossResChanger;
    public BossSprite boss;
    public Canvas ui;
    public Camera playerCam;
    public Camera desktopCam;
    MusicManager music;
    public GameObject safetyWall;
    public GameObject blackHole;
    public AudioClip theme;
    public LevelLoader loader;

    /// <summary>
    /// Ends as soon as the manager reports that no dialogue is running, which can be immediately.
    /// </summary>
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
    /// Waiting first keeps a new dialogue from starting over the current one. RemoveAt(0) throws on
    /// an empty list, and the sequence below requests 15 dialogues in all.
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
        serge_ct.magicEnabled = false;
        StartCoroutine(LevelSequencer());
    }

    // Update is called once per frame
    void Update()
    {

    }

    IEnumerator LevelSequencer()
    {
        // All dialogues are queued before any is played; the local list is trimmed only
        // afterwards, once the foreach has finished.
        foreach (Dialogue d in dialogues)
        {
            dmgr.EnqueueDialogue(d);
        }
        dmgr.positionOffset = -270;

        // Intro
        yield return PlayNextDialogues(1);

        yield return PlayNextDialogues(3);

        // Once Box Solved
        yield return new WaitUntil(() => boxSolvedTrig.triggered);
        // Clears stayOnScreen on the dialogue still showing before the next three are played.
        dmgr.currentDialogue.stayOnScreen = false;

        yield return PlayNextDialogues(3);

        yield return WaitDialogue();

        // Wait for trigger
        yield return new WaitUntil(() => leverTrig.triggered);
        Debug.Log("Lever trig");
        safetyWall.SetActive(true);
        

        // Stop serge
        serge_ct.move = Vector2.zero;
        // Zeroing move and blocking input together keep the player still through the lever
        // dialogue.
        serge_ct.noMovementInput = true;

        // normalize ui camera
        ui.worldCamera = playerCam;
        yield return PlayNextDialogues(1);

        // Switch to desktop camera
        yield return WaitDialogue();
        lever.flipX = true;
        GetComponent<AudioSource>().Play();
        // GameObject.Find returns only active objects, so the check avoids calling SetActive on
        // null when the object is missing or already hidden.
        if (GameObject.Find("PauseStuff"))
        {
            GameObject.Find("PauseStuff").SetActive(false);
        }
        bossResChanger.TriggerChange();
        dmgr.positionOffset = -420;
        // worldCamera only takes effect in ScreenSpaceCamera mode, so the mode is switched along
        // with the camera.
        ui.renderMode = RenderMode.ScreenSpaceCamera;
        ui.worldCamera = desktopCam;

        // Bring in boss
        yield return new WaitForSeconds(2);

        yield return PlayNextDialogues(2);

        // Boss scene
        boss.Trigger();
        music.SetRelativeVolume(0.3f);
        music.PlayMusic(theme);

        // A fixed 25-second delay, not a check on the music's state.
        yield return new WaitForSeconds(25.0f); // wait for music;
        dmgr.currentDialogue.stayOnScreen = false;
        yield return PlayNextDialogues(1);

        // Wait for boss to die
        yield return new WaitUntil(() => boss.dead);
        // Clears stayOnScreen on the dialogue left showing during the fight before the music
        // stops.
        dmgr.currentDialogue.stayOnScreen = false;
        music.StopMusic();
        // Play outro
        yield return new WaitForSeconds(1.0f);
        GetComponent<ResolutionChanger>().TriggerChange();

        dmgr.boxYThreshold = 9999;
        dmgr.positionOffset = -270;
        // Going back to Overlay means the canvas ignores worldCamera again.
        ui.renderMode = RenderMode.ScreenSpaceOverlay;
        yield return new WaitForSeconds(2);
        yield return PlayNextDialogues(4);
        yield return WaitDialogue();
        blackHole.SetActive(true);
        // Blocks until the BlackHoleIn component on blackHole sets sucked; only then is the next
        // level loaded.
        yield return new WaitUntil(() => blackHole.GetComponent<BlackHoleIn>().sucked);
        // Move to next level
        loader.LoadLevelByName("Level6");
    }
}
