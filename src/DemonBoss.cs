/*
 * Drives a boss's scripted intro and death, and shows its health as native overlay sprites.
 * StartIntro slams, then laughs, sets the name text and reveals heartCount hearts one by one,
 * setting introOver at the end. The first ApplyDamage call starts the death sequence: shake, a
 * delayed thunder spawn, hearts hidden in reverse, the dead animation, deathAnimationOver, then a
 * wait for startExplosion to be set elsewhere before exploding and destroying the object.
 * heart_ids holds native sprite ids, with -1 meaning none.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;
using Unity.Collections.LowLevel.Unsafe;
using TMPro;

public class DemonBoss : MonoBehaviour
{
    internal Animator animator;
    internal Collider2D collider2d;
    internal AudioSource audioSource;
    internal AudioSource audioSource2;
    internal SpriteRenderer spriteRenderer;
    internal int[] heart_ids;
    internal bool dying = false;

    public AudioClip laugh;
    public AudioClip clubImpact;
    public AudioClip healClip;
    public TMP_Text bossName;
    public Vector2Int heartsOffset;
    public int heartCount = 60;
    public Texture2D heartTex;
    public GameObject explosion;

    public bool introOver = false;
    public bool deathAnimationOver = false;
    public bool startExplosion = false;

    public GameObject thunder;
    public Transform thunderSpot;

    /* Sprites */
    [DllImport("SI28DLL")] public static extern int create_sprite(string path);
    [DllImport("SI28DLL")] public static extern int create_sprite_mem(System.IntPtr data, int width, int height, int flip_x, int flip_y);
    [DllImport("SI28DLL")] public static extern int sprite_width(int sprite);
    [DllImport("SI28DLL")] public static extern void sprites_update();
    [DllImport("SI28DLL")] public static extern void move_sprite(int sprite, int x, int y);
    [DllImport("SI28DLL")] public static extern void scale_sprite(int sprite, float x, float y);
    [DllImport("SI28DLL")] public static extern void show_sprite(int sprite);
    [DllImport("SI28DLL")] public static extern void hide_sprite(int sprite);

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        collider2d = GetComponent<Collider2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
        // A second AudioSource, used for impact and heal sounds, plays independently of the first
        // one used for laugh and death sounds.
        audioSource2 = gameObject.AddComponent<AudioSource>();
    }

    void SlamShake()
    {
        // Uses the first ScreenShake component on this object; the death sequence uses the second.
        GetComponent<ScreenShake>().Shake();
        audioSource2.clip = clubImpact;
        audioSource2.Play();
    }

    public void Slam()
    {
        animator.SetTrigger("Slam");
    }

    public void ShowHearts()
    {
        StartCoroutine(HeartCoroutine());
    }
    
    public void ShowName()
    {
        bossName.text = "Scarlet Guili\nChatouilleur de la royauté";
    }

    private int ShowSingleHeart(Vector2Int scrpos)
    {
        if (heartTex)
        {
            unsafe
            {
                // Hands the native side a pointer to the texture's Color32 pixels, flipped
                // vertically, then shrinks the sprite to 1/8 size and places it at scrpos.
                int heart = create_sprite_mem(
                    (System.IntPtr)NativeArrayUnsafeUtility.GetUnsafePtr(heartTex.GetPixelData<Color32>(0)),
                    heartTex.width,
                    heartTex.height,
                    0, /* flip x */
                    1 /* flip y */
                );
                
                scale_sprite(heart, 0.125f, 0.125f);
                move_sprite(heart, scrpos.x, scrpos.y);
                
                return heart;
            }
        }

        // -1 marks that no sprite was created because heartTex is unset.
        return -1;
    }

    IEnumerator HeartCoroutine()
    {
        Vector2Int win_pos = WinUtils.GameViewPosition();
        for (int i = 0; i < heartCount; ++i)
        {
            // Spacing is an eighth of the texture width, matching the 0.125 scale; with a 64-pixel
            // texture, heart 2 sits 2·64/8 + 10 = 26 pixels right of the offset.
            Vector2Int pos = win_pos + heartsOffset + new Vector2Int(i * (heartTex ? heartTex.width : 0) / 8 + 10, 0);

            // heart_ids is allocated in Start, so this coroutine must run after Start and with the
            // same heartCount.
            heart_ids[i] = ShowSingleHeart(pos);

            audioSource2.clip = healClip;
            audioSource2.Play();

            /* the delay shrinks as we reveal more hearts */
            float pitch = 1f / (i + 1) * 2f;
            
            // The wait is 1/(i+1) seconds: 1 s after the first heart, 0.5 s after the second, 0.25
            // s after the fourth.
            yield return new WaitForSeconds(0.5f * pitch);
        }

        introOver = true;
    }

    void Laugh()
    {
        audioSource.clip = laugh;
        audioSource.Play();
    }

    IEnumerator IntroSequenceCoroutine()
    {
        yield return new WaitForSeconds(1f);

        Slam();

        yield return new WaitForSeconds(1f);

        Laugh();
        ShowName();
        ShowHearts();
    }

    IEnumerator DeathSequenceCoroutine()
    {
        yield return new WaitForSeconds(1f);

        Debug.Log("Die");
        ScreenShake[] shakes = GetComponents<ScreenShake>();
        // Needs at least two ScreenShake components; index 1 supplies both the shake and its
        // sound.
        shakes[1].Shake();
        audioSource.clip = shakes[1].soundEffect;
        audioSource.Play();
        Debug.Log(shakes[1].soundEffect);
        animator.SetBool("hurt", true);


        Debug.Log(thunderSpot.position);
        StartCoroutine(StartThunder());

        for (int i = heartCount - 1; i >= 0; --i)
        {
            // Slots still at -1 were never shown and are skipped.
            if (heart_ids[i] >= 0)
                hide_sprite(heart_ids[i]);
            float pitch = 1f / (i + 1) * 2f;
            // Same 1/(i+1) timing as the reveal, run backwards, with no wait after the last heart.
            if (i != 0)
                yield return new WaitForSeconds(0.5f * pitch);
        }

        animator.SetBool("hurt", false);
        animator.SetBool("dead", true);
        yield return new WaitForSeconds(1.5f);

        deathAnimationOver = true;

        // Blocks until another script sets startExplosion.
        yield return new WaitUntil(() => startExplosion);

        explosion.SetActive(true);
        bossName.text = "";
        yield return new WaitForSeconds(0.5f);

        spriteRenderer.enabled = false;
        yield return new WaitForSeconds(1f);

        Debug.Log("Destuction");
        Destroy(gameObject);
    }

    IEnumerator StartThunder()
    {
        yield return new WaitForSeconds(3);
        GameObject spawned = Instantiate(thunder, new Vector3(thunderSpot.position.x, thunderSpot.position.y, 0), Quaternion.identity);
        spawned.GetComponent<AudioSource>().Play();
    }

    public void StartIntro()
    {
        StartCoroutine(IntroSequenceCoroutine());
    }

    public void ApplyDamage(int hp)
    {
        // Only the first call has an effect; the hp value is not read.
        if (!dying)
        {
            Debug.Log("Hit !");
            StartCoroutine(DeathSequenceCoroutine());
            dying = true;
        }
    }

    void Start()
    {
        explosion.GetComponent<Animator>().speed = 0.5f;
        heart_ids = new int[heartCount];
        for (int i = 0; i < heartCount; ++i)
            heart_ids[i] = -1;
    }

    void Update()
    {
    }
}
