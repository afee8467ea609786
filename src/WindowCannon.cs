/*
 * Lets the player fire fireballs from a cannon after walking into it. Once a collider tagged
 * Player enters its trigger, each Fire1 press spawns a copy of the fireball template above
 * cannonPos. A shot needs the boss to be past stage 0 and alive, monitor.droppedIn to be set, and
 * the cooldown to have run out. The DllImport declarations bind native sprite functions from
 * SI28DLL, and Frame pairs a texture with how long it is shown.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;


public class WindowCannon : MonoBehaviour
{
    [System.Serializable]
    public class Frame
    {
        public Texture2D tex;
        public float duration;
    }

    [DllImport("SI28DLL")]
    public static extern int create_sprite_mem(System.IntPtr data, int width, int height, int flip_x, int flip_y);

    [DllImport("SI28DLL")]
    public static extern void set_sprite_frame(int sprite, int idx, float duration, System.IntPtr data, int width, int height, int flip_x, int flip_y);

    [DllImport("SI28DLL")]
	public static extern int sprite_width(int sprite);

    [DllImport("SI28DLL")]
    public static extern void sprites_update();

    [DllImport("SI28DLL")]
    public static extern void set_sprite_movable(int sprite, bool status);

    [DllImport("SI28DLL")]
	public static extern void move_sprite(int sprite, int x, int y);

    [DllImport("SI28DLL")]
	public static extern void scale_sprite(int sprite, float x, float y);

    [DllImport("SI28DLL")]
    public static extern void show_sprite(int sprite);
    
    [DllImport("SI28DLL")]
	public static extern void hide_sprite(int sprite);

    [DllImport("SI28DLL")]
    public static extern void sprite_rect(int sprite, ref int x, ref int y, ref int w, ref int h);
    public float scale = 1.0f;
    public float speed = 10.0f;
    public float cooldown = 1.0f;
    /// <summary>
    /// Latches on the first player contact and is never reset here.
    /// </summary>
    private bool triggered = false;
    private float cooldownCounter = 0.0f;
    public Frame[] frames;
    public BossSprite boss;
    public Transform cannonPos;
    public GameObject fireball;
    public CannonMonitor monitor;
    void Start()
    {
    }

    void Update()
    {
        if (!triggered)
        {
            return;
        }
        // This return also skips the countdown, so any cooldown left over is kept until the boss
        // reaches stage 1 or later.
        if (boss.Stage() < 1 || boss.dead)
        {
            return;
        }

        // Counts down in seconds and clamps at 0. For example, with cooldown 1 at 60 fps, about 60
        // frames pass between shots.
        cooldownCounter -= Time.deltaTime;
        if (cooldownCounter < 0)
        {
            cooldownCounter = 0;
        }

        if (monitor.droppedIn && cooldownCounter <= 0 && Input.GetButtonDown("Fire1"))
        {

            Vector2 pos = cannonPos.transform.position;
            // The spawn point is raised by 40% of the fireball sprite's height; a size.y of 2 puts
            // it 0.8 units above cannonPos.
            GameObject obj = Instantiate(fireball, pos + new Vector2(0, fireball.GetComponent<SpriteRenderer>().size.y*0.4f), Quaternion.identity);
            // A clone copies its template's active state, so this makes the new fireball run even
            // if the template object is kept inactive.
            obj.SetActive(true);

            cooldownCounter = cooldown;
        }
    }

    /// <summary>
    /// Only the first contact from a Player-tagged collider matters; every later one returns early.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        if (triggered)
        {
            return;
        }

        if (other.gameObject.tag == "Player")
        {
            triggered = true;
        }
    }
}
