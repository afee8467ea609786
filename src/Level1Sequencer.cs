/*
 * Scripts the first level's opening cutscene as one coroutine, LevelSequencer. Start caches the
 * player controllers, the dialogue and music managers and the camera's PostFX, then launches it
 * through BeginSequencer. Each beat waits on a closed dialogue, a timer, a sensor trigger or the
 * EnemyArrival component, and the coroutine moves characters by writing their moveCommand
 * directly. The three helper coroutines advance a DialogueManager queue that is filled once from
 * dialogues. After the princess is captured, a nap lasts eight hours of system clock time while
 * Update fades the PostFX in through night, and the sequence then hands over to
 * Level1SequencerPart2.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Level1Sequencer : MonoBehaviour
{
    public GameObject serge;
    public GameObject princess;
    public GameObject crown;
    public Transform captureSpot;
    AudioSource audioSource;
    public AudioClip crownClip;
    public AudioClip enemyLanding;
    public AudioClip theme;
    public GameObject enemyStop;
    public List<Dialogue> dialogues;
    public Dialogue nap_dialogue;
    public Sprite princess_afraid;
    public SensorTrigger introStopTrigger;
    public SensorTrigger leftControlTrigger;
    public AnimatorOverrideController crownController;
    public AnimatorOverrideController noCrownController;

    PlayerController serge_ct;
    PlayerController princ_ct;
    DialogueManager dmgr;
    MusicManager music;

    PostFX night_shader;
    /// <summary>
    /// SmoothDamp velocity is shared by both fade directions, so a fade that reverses starts from
    /// the current speed.
    /// </summary>
    float shader_velocity = 0.0f;
    bool night = false;
    System.DateTime nap_start;
    int nap_count = 0;
    /// <summary>
    /// The eight hours are compared against DateTime.Now, not game time, so changing the system
    /// clock moves the end of the nap.
    /// </summary>
    System.TimeSpan nap_time = new System.TimeSpan(8, 0, 0);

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
    /// Waits for the current dialogue to close, then drops the head of the local list and plays the
    /// manager's next dialogue. There is no empty check, and LevelSequencer makes 30 advances, so
    /// dialogues needs at least 30 entries or RemoveAt throws.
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
        princ_ct = princess.GetComponent<PlayerController>();
        dmgr = FindObjectOfType<DialogueManager>();
        music = FindObjectOfType<MusicManager>();

        night_shader = Camera.main.GetComponent<PostFX>();
        audioSource = GetComponent<AudioSource>();

        BeginSequencer();
    }

    public void BeginSequencer()
    {
        // Control and magic stay off through the intro; the coroutine drives both characters until
        // control returns near its end.
        serge_ct.controlEnabled = false;
        princ_ct.controlEnabled = false;
        serge_ct.magicEnabled = false;

        // swap animation controller to crown
        princess.GetComponent<Animator>().runtimeAnimatorController = crownController;

        StartCoroutine(LevelSequencer());
    }

    // Update is called once per frame
    void Update()
    {
        if (night) {
            night_shader.intensity = Mathf.SmoothDamp(night_shader.intensity, 1.0f, ref shader_velocity, 2.0f);
        } else if (!night) {
            night_shader.intensity = Mathf.SmoothDamp(night_shader.intensity, 0.0f, ref shader_velocity, 2.0f);
        }
    }

    // return true if nap is over
    bool NapFinished()
    {
        // check for system time change
        System.TimeZoneInfo.ClearCachedData();

        Debug.Log("It is currently " + System.DateTime.Now.ToLocalTime().ToString("HH:mm:ss") + " / Waking up at " + (nap_start + nap_time).ToString("HH:mm:ss"));
        // Example: nap_start 22:00:00 and now 06:00:00 the next day give a delta of 08:00:00,
        // which meets nap_time and ends the nap.
        var deltaTime = System.DateTime.Now.ToLocalTime() - nap_start;
        Debug.Log("Delta : " + deltaTime.ToString());
        return deltaTime >= nap_time;
    }

    IEnumerator LevelSequencer()
    {
        foreach(Dialogue dialogue in dialogues) {
            dmgr.EnqueueDialogue(dialogue);
        }

        music.SetRelativeVolume(0.3f);
        music.PlayMusic(theme);

        yield return PlayNextDialogue();

        yield return new WaitForSeconds(2.0f);
        serge_ct.moveCommand.x = 0.2f;
        princ_ct.moveCommand.x = 0.2f;

        yield return new WaitUntil(() => introStopTrigger.triggered);
        Debug.Log("Et nous y voilà !");

        /// Crown
        serge_ct.moveCommand.x = 0.0f;
        princ_ct.moveCommand.x = 0.0f;

        yield return WaitDialogue();
        yield return PlayNextDialogue();
        yield return PlayNextDialogue();

        yield return WaitDialogue();
        serge_ct.SetEmotion(PlayerController.Emotion.Surprised);
        yield return new WaitForSeconds(2.0f);

        yield return PlayNextDialogue();
        Debug.Log("OH ZUT le jus de soja");
        yield return new WaitForSeconds(2.0f);

        serge_ct.SetEmotion(PlayerController.Emotion.Neutral);
        Debug.Log("Bouge pas je vais le chercher");

        yield return WaitDialogue();
        serge_ct.moveCommand.x = -0.5f;
        yield return PlayNextDialogue();
        yield return WaitDialogue();

        /// Enemy Arrival
        GetComponent<EnemyArrival>().Enable();
        yield return new WaitUntil(() => GetComponent<EnemyArrival>().Finished() );

        /// Attack Animation
        GetComponent<ScreenShake>().Shake();
        audioSource.clip = enemyLanding;
        audioSource.Play();
        yield return PlayNextDialogue();
        yield return PlayNextDialogue();
        yield return PlayNextDialogue();

        yield return WaitDialogue();
        // Physics, animation and control are switched off on the princess before she is carried as
        // a child of an enemy, and all enemies then turn left.
        princess.GetComponent<Rigidbody2D>().simulated = false;
        princess.GetComponent<Animator>().enabled = false;
        princess.GetComponent<PlayerController>().enabled = false;
        foreach (EnemyArrival.SpriteInstance sprite in GetComponent<EnemyArrival>().sprites)
        {
            sprite.instance.GetComponent<EnemyController>().move.x = -1.0f;
        }

        yield return PlayNextDialogue();
        yield return PlayNextDialogue();
        // Ends when the third arrival sprite reaches the princess's x from the right, so sprites
        // needs at least three entries; she is then parented to it, lifted one unit and turned -90
        // degrees about world z.
        yield return new WaitUntil(() => GetComponent<EnemyArrival>().sprites[2].instance.transform.position.x <= princess.transform.position.x);
        princess.transform.parent = GetComponent<EnemyArrival>().sprites[2].instance.transform;
        princess.transform.Translate(Vector3.up * 1.0f);
        princess.transform.Rotate(0.0f, 0.0f, -90.0f, Space.World);
        princess.GetComponent<Animator>().runtimeAnimatorController = noCrownController;

        // Princess got captured
        Debug.Log("Gotcha!");
        audioSource.clip = crownClip;
        audioSource.Play();
        crown.SetActive(true);
        crown.transform.position = princess.transform.position;
        crown.GetComponent<Rigidbody2D>().AddForce(new Vector2(-200.0f, 600.0f));
        crown.GetComponent<Rigidbody2D>().AddTorque(180.0f);
        princess.GetComponent<SpriteRenderer>().sprite = princess_afraid;

        foreach (EnemyArrival.SpriteInstance sprite in GetComponent<EnemyArrival>().sprites)
        {
            sprite.instance.GetComponent<EnemyController>().move.x = 2.0f;
        }

        yield return PlayNextDialogue();
        // A viewport x above 1 means the princess has passed the right edge of the view.
        yield return new WaitUntil(() => Camera.main.WorldToViewportPoint(princess.transform.position).x > 1.0f);
        yield return PlayNextDialogue();

        yield return new WaitForSeconds(0.5f);
        serge_ct.moveCommand.x = 0.5f;

        yield return new WaitUntil(() => introStopTrigger.triggered );
        yield return new WaitForSeconds(1.0f);
        serge_ct.moveCommand.x = 0.0f;
        serge_ct.forceLeft = true;

        // The princess is detached before the enemy sprites are destroyed, since destroying them
        // while she is still a child would destroy her too; her components come back on and the
        // -90 degree turn is reversed at captureSpot.
        princess.transform.parent = null;
        princ_ct.controlEnabled = false;
        princess.GetComponent<Rigidbody2D>().simulated = true;
        princess.GetComponent<Animator>().enabled = true;
        princess.GetComponent<PlayerController>().enabled = true;

        princess.GetComponent<SpriteRenderer>().flipX = true;
        princess.transform.position = new Vector3(captureSpot.position.x, captureSpot.position.y, 0.0f);
        princess.transform.Rotate(0.0f, 0.0f, 90.0f, Space.World);
        princess.transform.parent = null;

        foreach (EnemyArrival.SpriteInstance sprite in GetComponent<EnemyArrival>().sprites)
        {
            Destroy(sprite.instance);
        }

        enemyStop.SetActive(false);
        yield return PlayNextDialogues(8);

        /// Next Level controls
        yield return WaitDialogue();
        serge_ct.controlEnabled = true;
        yield return new WaitUntil(() => leftControlTrigger.triggered );
        serge_ct.controlEnabled = false;
        yield return PlayNextDialogues(3);

        /// Sleeping Scene
        yield return new WaitForSeconds(3.0f);
        yield return PlayNextDialogues(2);
        yield return new WaitForSeconds(2.0f);
        yield return PlayNextDialogue();
        yield return PlayNextDialogue();
        music.StopMusic();
        night = true;
        nap_start = System.DateTime.Now.ToLocalTime();
        int nap_second_counter = 0;
        // The unformatted template is kept so each update formats from it rather than from text
        // filled in earlier; the Dialogue's sentences array itself is overwritten and resized in
        // place.
        string dialogue_format = nap_dialogue.sentences[0];
        while (!NapFinished()) {
            yield return new WaitForSeconds(1.0f);
            nap_second_counter++;
            // Every 30 one-second waits, the first sentence gets the current time and the time
            // left, e.g. 07 h 59 m 30 s about thirty seconds into the nap.
            if (nap_second_counter != 0 && (nap_second_counter % 30) == 0) {
                var deltaTime = System.DateTime.Now.ToLocalTime() - nap_start;
                nap_dialogue.sentences[0] = string.Format(dialogue_format, System.DateTime.Now.ToLocalTime().ToString("HH:mm:ss"), (nap_time - deltaTime).ToString(@"hh' h 'mm' m 'ss' s'"));
                // The first update has only the template sentence. On the second, where nap_count
                // is 1, the array is resized to exactly two entries so that index 1 exists.
                // Updates two and three use one second sentence, and later updates use the other.
                if (nap_count == 1) {
                    System.Array.Resize(ref nap_dialogue.sentences, 2);
                }
                if (nap_count >= 1 && nap_count < 3) {
                    nap_dialogue.sentences[1] = "Vraiment, j'espère que l'heure ne changera pas soudainement...";
                } else if (nap_count >= 3) {
                    nap_dialogue.sentences[1] = "J'espère que personne ne viendra changer l'heure et ruiner mon agréable sommeil";
                }
                dmgr.PushImmediateDialogue(nap_dialogue);
                dmgr.PlayDialogue();
                nap_count++;
            }
        }
        // Clearing night fades the PostFX back out; after three more dialogues, Serge gets control
        // and full music volume before Part2 starts.
        night = false;

        /// Next Level
        serge_ct.forceLeft = false;
        yield return PlayNextDialogues(3);

        /// Next Level controls
        yield return WaitDialogue();
        serge_ct.controlEnabled = true;
        music.SetRelativeVolume(1.0f);

        GetComponent<Level1SequencerPart2>().BeginSequencer();
    }
}
