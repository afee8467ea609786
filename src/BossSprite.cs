/*
 * Runs a boss fight once Trigger is called. Two coroutines then glide the sprite to its battle
 * position and fire projectiles on a jittered timer. Update animates rotation and bobbing, and it
 * moves the stage from fight to sped-up fight to dying to exploded. It also keeps a cannon and a
 * window hitbox following the player's position on the desktop. Hits flash the sprite red and
 * shake a reference object, whose local offset is added to the sprite position. The shared clock t
 * drives attacks, stage changes and the death animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;

public class BossSprite : MonoBehaviour
{
    /// <summary>
    /// Multiplies both the intro spin taken from introCurve and the later sway rotation.
    /// </summary>
    public float speedScale = 1.0f;
    public AnimationCurve introCurve;
    public float moveDuration = 1.0f;
    public float ySinSpeed = 0.5f;
    public float attackPeriod = 1.5f;
    public float deathDuration = 5.0f;
    public float timeUntilSpeedup = 15.0f;
    public float timeUntilFirstAttack = 5.0f;
    public float redTintDuration = 1.0f;
    /// <summary>
    /// Die runs only on the hit that brings this exactly to zero.
    /// </summary>
    public int health = 6;

    public Transform battlePos;
    public GameObject shakeReference;
    public GameObject projectile;
    public GameObject sprite;
    public GameObject windowHitbox;
    public Camera playerCam;
    public Camera desktopCam;

    public CannonMonitor cannonMonitor;
    /// <summary>
    /// Latched so the cannon is activated once, on the first frame after cannonMonitor reports that
    /// the file was dropped in.
    /// </summary>
    bool cannonSpawned = false;

    public GameObject cannon;
    public GameObject explosions;
    public bool dead = false;
    bool triggered = false;

    /// <summary>
    /// 0 is the fight, 1 the sped-up fight after timeUntilSpeedup, 2 the dying spin and 3 exploded.
    /// Firing and the sway only run below 2.
    /// </summary>
    public int bossStage = 0;

    /// <summary>
    /// Seconds since Trigger, counted in Update. Die resets it, so the death spin and deathDuration
    /// count from the killing hit.
    /// </summary>
    float t = 0.0f;
    /// <summary>
    /// Seconds of red tint left. Hit sets it to redTintDuration and Update counts it down to zero.
    /// </summary>
    float spriteTintCounter = 0.0f;
    /// <summary>
    /// Anchor position before the sway and shake offsets are added. MoveToPosition and the sway
    /// code both rewrite it.
    /// </summary>
    Vector2 basePos;

    public void Trigger()
    {
        // Update does nothing until this is set.
        triggered = true;
        sprite.SetActive(true);
        StartCoroutine(MoveToPosition());
        StartCoroutine(AttackLoop());
    }

    public int Stage() 
    {
        return bossStage;
    }

    void Start()
    {
        // Seeds the anchor with the placed position, so the sprite stays put until Trigger starts
        // the glide.
        basePos = sprite.transform.position;
    }

    IEnumerator MoveToPosition(){
        Vector2 origin = sprite.transform.position;
        Vector2 dest = battlePos.position;
        // Glides basePos in 200 steps of moveDuration/200 seconds. With moveDuration 1 that is 5
        // ms per step, so each step still waits at least one frame.
        int iters = 200;
        for(int i =0; i < iters; i++)
        {
            Vector2 p = Vector2.Lerp(origin, dest, (float)i/iters);
            basePos = p;
            yield return new WaitForSeconds(moveDuration/iters);
        }
    }

    [DllImport("SI28DLL")]
    public static extern void toggle_desktop();

    public void Hit()
    {
        health--;
        if(health <= 0)
        {
            // Once health is below zero, further hits do nothing and Die is not called again.
            if(health == 0)
                Die();
            
        } else {
            spriteTintCounter = redTintDuration;
            // The shake offset is zeroed before shaking, so the effect starts from rest.
            shakeReference.transform.localPosition = Vector2.zero;
            GetComponent<ScreenShake>().Shake();
            Debug.Log("Ouch you fucker!\n");
        }
    }
    void Die()
    {
        // Stage 2 stops attacks and the sway in Update. Resetting t restarts the clock for the
        // death spin.
        bossStage = 2;
        t = 0.0f;
        shakeReference.transform.localPosition = Vector2.zero;
        // Sets a longer shake duration, which stays on the ScreenShake component for the death
        // sequence.
        GetComponent<ScreenShake>().duration = 2.0f;
        GetComponent<ScreenShake>().Shake();
    }
    void Explode()
    {
        // Hides the sprite at once and destroys it a second later. Setting dead makes Update
        // return early from then on.
        bossStage = 3;
        sprite.GetComponent<SpriteRenderer>().enabled = false;
        explosions.SetActive(true);
        cannon.SetActive(false);
        Object.Destroy(sprite, 1.0f);
        dead = true;
    }

    IEnumerator AttackLoop(){
        while(true){
            // Checked each period, so no shot is fired before timeUntilFirstAttack seconds after
            // Trigger, and none after Die. The loop itself keeps running.
            if(bossStage < 2 && t >= timeUntilFirstAttack)
            {
                Fire();
            }
            // With attackPeriod 1.5, each wait lies between 1.25 and 1.75 s. After StartStage1 the
            // base period is 1.2 s.
            float rand = Random.Range(-0.25f, 0.25f);
            yield return new WaitForSeconds(attackPeriod+rand);
        }
    }
    void Fire()
    {
        GameObject p = Instantiate(projectile, sprite.transform.position, Quaternion.identity);
        p.SetActive(true);
        p.GetComponent<BossProjectile>().speed = -30;
    }

    void SpawnCannon()
    {
        cannon.SetActive(true);
    }

    void StartStage1()
    {
        toggle_desktop();
        cannonMonitor.SendToDesktop();
        bossStage = 1;
        // Doubling ySinSpeed halves the period of the vertical sway. attackPeriod shrinks by 20%.
        ySinSpeed *= 2;
        attackPeriod *= 0.8f;
    }

    public float DeskNormalizedY()
    {
        // Returns 0 with the sprite at the desktop's top edge and 1 at its bottom. With top 18,
        // bottom -18 and sprite y 0 it gives 0.5.
        float topSide = desktopCam.ScreenToWorldPoint(new Vector3(0,WinUtils.DesktopSize().y)).y;
        float bottomSide = desktopCam.ScreenToWorldPoint(new Vector3(0,0)).y;

        float height = topSide - bottomSide;

        return (topSide - sprite.transform.position.y) / height;
    }

    void Update()
    {
        if(dead)
            return;
        if(!triggered)
            return;
        if(!cannonSpawned)
        {
            if(cannonMonitor.droppedIn)
            {
                SpawnCannon();
                cannonSpawned = true;
            }
        }
        
        // The countdown is clamped at zero, so the tint lerp factor never goes negative.
        spriteTintCounter -= Time.deltaTime;
        if(spriteTintCounter < 0)
        {
            spriteTintCounter = 0;
        }

        t += Time.deltaTime;

        if(bossStage < 2)
        {
            sprite.GetComponent<SpriteRenderer>().color = Color.Lerp(Color.white, Color.red, spriteTintCounter/redTintDuration);
            // introCurve.length is the curve's key count and is compared with t in seconds, so a
            // 3-key curve gives a 3-second intro. During the intro the sprite spins by the curve
            // value times speedScale degrees per second.
            if(t < introCurve.length)
            {
                float intro = introCurve.Evaluate(t);
                intro *= speedScale;
                sprite.transform.Rotate(0,0,intro*Time.deltaTime);
                sprite.transform.position = basePos + (Vector2)shakeReference.transform.localPosition;
            } else {
                // After the intro the anchor sways ±10 units about battlePos. A faster ±0.75 bob
                // at frequency 2, a matching small rotation and the shake offset are added on top.
                basePos.y = battlePos.position.y + Mathf.Sin((t-introCurve.length)*ySinSpeed) * 10.0f;
                sprite.transform.Rotate(0,0,0.2f * speedScale* -(Mathf.Sin((t-introCurve.length)*2.0f) )* Time.deltaTime);
                sprite.transform.position = basePos + new Vector2(0,0.75f*(Mathf.Sin((t-introCurve.length)*2.0f))) + (Vector2)shakeReference.transform.localPosition;
        }
        } else if(bossStage == 2){
            // The spin per frame grows with t and is not scaled by deltaTime. At t = 1 it is 2
            // degrees, at t = 4 both terms give 8, and beyond that t^1.5 dominates.
            sprite.transform.Rotate(0,0,Mathf.Max(2.0f*t, 1.0f*t*Mathf.Sqrt(t)));
            // Fully red after 3 seconds; the lerp clamps after that.
            sprite.GetComponent<SpriteRenderer>().color = Color.Lerp(Color.white, Color.red, t/3);
            if(t >= deathDuration)
            {
                Explode();
            }
        }

        // Allowed only from stage 0, so this switch happens once. t is not reset here.
        if(bossStage == 0 && t >= timeUntilSpeedup)
        {
            StartStage1();
        }

        // Converts the player's world position to game-window screen pixels, then to desktop
        // pixels.
        Vector2 playerPos = playerCam.WorldToScreenPoint(FindObjectOfType<PlayerController>().transform.position);
        playerPos = WinUtils.ScreenToDesktop(playerPos);
        
        // Mirrors y within the desktop height to match desktopCam's bottom-up screen space before
        // converting to world units.
        playerPos.y = WinUtils.DesktopSize().y - playerPos.y;

        cannon.transform.position = (Vector2)desktopCam.ScreenToWorldPoint(playerPos) + new Vector2(4,-2);

        Rect dims = WinUtils.WindowRect("OutsideTheBox");

        // Converts the game window's width and height to desktop-camera world units. The hitbox is
        // scaled to 80% by 70% of them.
        float scaleX = desktopCam.ScreenToWorldPoint(new Vector3(dims.x+dims.width,0)).x - desktopCam.ScreenToWorldPoint(new Vector3(dims.x,0)).x;
        float scaleY = desktopCam.ScreenToWorldPoint(new Vector3(0,dims.y+dims.height)).y - desktopCam.ScreenToWorldPoint(new Vector3(0,dims.y)).y;
        
        playerPos += new Vector2(10,20);
        float x = scaleX * 0.8f;
        float y = scaleY * 0.7f;
        // Net pixel offset from the player is +10 minus 10% of the window width in x, and +20 plus
        // 5% of the window height in y. For a 1280×720 window that gives −118 and +56.
        playerPos -= new Vector2(dims.width * 0.1f, -dims.height * 0.05f);
        
        var pos = (Vector2)desktopCam.ScreenToWorldPoint(playerPos);

        windowHitbox.transform.position = pos;
        windowHitbox.transform.localScale = new Vector3(x, y, 1.0f);
    }

    void OnGUI() {
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if(triggered)
            return;
        if(other.gameObject.tag == "Player")
        {
        }
    }
}
