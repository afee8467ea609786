/*
 * Runs the middle of the first level as one coroutine, which Level1Sequencer starts through
 * BeginSequencer. It queues its dialogues, then gates each step on sensor triggers and on enemy or
 * DemonBoss flags. The steps are a tutorial fight with the yellow enemy, the boss intro, fight and
 * explosion, and the departure of the remaining enemies. Player control, magic and movement input
 * are toggled around each dialogue block, and the sequence ends by starting
 * Level1SequencerCredits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Level1SequencerPart2 : MonoBehaviour
{
    public GameObject serge;
    public GameObject princess;
    public GameObject yellowEnemy;
    public GameObject redEnemy;
    public GameObject bearEnemy;
    public GameObject boss;
    public GameObject yellowBlock;
    public GameObject leftWalls;
    public AudioClip searchingPrincessTheme;
    public AudioClip bossTheme;
    public AudioClip fanfare;
    public List<Dialogue> dialogues;
    public SensorTrigger firstCombatTrigger;
    public SensorTrigger bossTrigger;
    public SensorTrigger creditsTrigger;

    PlayerController serge_ct;
    PlayerController princ_ct;
    DialogueManager dmgr;
    MusicManager music;
    AudioSource audioSource;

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
    /// This version skips the removal and playback once the list is empty, so extra calls only wait
    /// for the current dialogue to end; LevelSequencer makes 25 advances.
    /// </summary>
    IEnumerator PlayNextDialogue()
    {
        yield return WaitDialogue();
        if (dialogues.Count > 0) {
            dialogues.RemoveAt(0);
            dmgr.PlayDialogue();
        }
    }

    public void BeginSequencer()
    {
        StartCoroutine(LevelSequencer());
    }

    // Start is called before the first frame update
    void Start()
    {
        serge_ct = serge.GetComponent<PlayerController>();
        princ_ct = princess.GetComponent<PlayerController>();
        dmgr = FindObjectOfType<DialogueManager>();
        music = FindObjectOfType<MusicManager>();
        audioSource = GetComponent<AudioSource>();
    }

    IEnumerator LevelSequencer()
    {

        music.SetRelativeVolume(0.3f);
        music.PlayMusic(searchingPrincessTheme);

        leftWalls.SetActive(false);

        foreach (Dialogue dialogue in dialogues) {
            dmgr.EnqueueDialogue(dialogue);
        }

        yield return new WaitUntil(() => firstCombatTrigger.triggered );
        serge_ct.controlEnabled = false;

        yield return PlayNextDialogues(5);
        yield return WaitDialogue();
        // Magic is enabled with spellDamageScale at 0 and noMovementInput set, and the step waits
        // for the enemy's hit flag.
        serge_ct.spellDamageScale = 0;
        serge_ct.magicEnabled = true;
        serge_ct.controlEnabled = true;
        serge_ct.noMovementInput = true;
        yield return new WaitUntil(() => yellowEnemy.GetComponent<EnemyController>().hit);
        serge_ct.magicEnabled = false;
        yellowEnemy.GetComponent<EnemyController>().SetEmotion(EnemyController.Emotion.Surprised);
        yellowEnemy.GetComponent<SpriteRenderer>().flipX = false;

        yield return PlayNextDialogues(2);
        yield return WaitDialogue();
        serge_ct.magicEnabled = true;

        serge_ct.noMovementInput = false;

        // Unity's bool conversion is false for a destroyed object, so this skips the enemy setup
        // if the enemy is gone; the wait below likewise ends on destruction or on the dead flag.
        if (yellowEnemy) {
            yellowEnemy.GetComponent<EnemyController>().SetEmotion(EnemyController.Emotion.Neutral);
            yellowEnemy.GetComponent<EnemyController>().EnableAttack();
        }

        yield return new WaitUntil(() => !yellowEnemy || yellowEnemy.GetComponent<EnemyController>().dead);
        yellowBlock.SetActive(false);
        serge_ct.controlEnabled = false;
        
        yield return PlayNextDialogue();
        yield return new WaitForSeconds(2.0f);
        yield return PlayNextDialogue();

        yield return WaitDialogue();

        serge_ct.controlEnabled = true;
        yield return new WaitUntil(() => bossTrigger.triggered );
        // Thunderbolt is selected here, and again after the boss intro before control returns.
        serge_ct.setCurrentSpell(PlayerController.SpellType.Thunderbolt);

        serge_ct.controlEnabled = false;
        yield return PlayNextDialogues(5);
        yield return WaitDialogue();

        // The boss theme starts with the intro; the fight waits for introOver and one more
        // dialogue, and noMovementInput stays set until after the fanfare dialogues.
        boss.GetComponent<DemonBoss>().StartIntro();
        music.PlayMusic(bossTheme);
        yield return new WaitUntil(() => boss.GetComponent<DemonBoss>().introOver );

        yield return PlayNextDialogues(1);
        yield return WaitDialogue();

        serge_ct.setCurrentSpell(PlayerController.SpellType.Thunderbolt);
        serge_ct.controlEnabled = true;
        serge_ct.noMovementInput = true;
        yield return new WaitUntil(() => boss.GetComponent<DemonBoss>().deathAnimationOver);

        yield return PlayNextDialogues(1);
        yield return WaitDialogue();

        boss.GetComponent<DemonBoss>().startExplosion = true;
        // The wait ends only once the boss object is destroyed, which Unity's bool conversion
        // reports as false.
        yield return new WaitUntil(() => !boss );
        music.StopMusic();

        redEnemy.GetComponent<EnemyController>().SetEmotion(EnemyController.Emotion.Surprised);
        bearEnemy.GetComponent<EnemyController>().SetEmotion(EnemyController.Emotion.Surprised);
        yield return PlayNextDialogues(2);
        
        yield return WaitDialogue();
        redEnemy.GetComponent<EnemyController>().SetEmotion(EnemyController.Emotion.Neutral);
        bearEnemy.GetComponent<EnemyController>().SetEmotion(EnemyController.Emotion.Neutral);
        // The two remaining enemies drop their surprise and move right at 2 while the fanfare
        // plays.
        bearEnemy.GetComponent<EnemyController>().move.x = 2.0f;
        redEnemy.GetComponent<EnemyController>().move.x = 2.0f;

        audioSource.clip = fanfare;
        audioSource.Play();
        yield return PlayNextDialogues(2);

        serge_ct.noMovementInput = false;
        serge_ct.controlEnabled = false;

        yield return PlayNextDialogues(5);
        yield return WaitDialogue();

        yield return new WaitForSeconds(1.0f);

        // After the last dialogue and a one second pause, the credits sequence takes over and this
        // coroutine ends.
        GetComponent<Level1SequencerCredits>().BeginSequencer();
    }
}
