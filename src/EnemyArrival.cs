/*
 * Slides native overlay sprites across the desktop from an origin to a destination in the scene,
 * then swaps each for an in-scene prefab. Start creates each overlay from its texture's pixels and
 * places it at the origin's desktop position. When the Player enters the trigger, Enable records
 * the start time, and Update moves every unfinished sprite with SmoothStep over its own duration.
 * At the end it hides the overlay, instantiates the prefab at the destination and marks the entry
 * finished. Finished reports whether all entries are done.
 */
using System.Linq;
using System.Runtime.InteropServices;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

public class EnemyArrival : MonoBehaviour
{
    [System.Serializable]
    public class SpriteInstance
    {
        public GameObject prefab;
        public Texture2D tex;
        public Transform origin;
        public Transform destination; /* position where the overlay sprite will end (ie: where the sprite will be) */
        public Vector2 scale = new Vector2(1f, 1f);
        
        public float duration = 1f;

        [System.NonSerialized]
        public GameObject instance;

        /// <summary>
        /// Id returned by create_sprite_mem; position holds the interpolated desktop coordinates
        /// once Update runs.
        /// </summary>
        internal int sprite_id;
        internal Vector3 position;

        [System.NonSerialized]
        public bool finished;
    }

    public SpriteInstance[] sprites;

    [DllImport("SI28DLL")] public static extern int create_sprite(string path);
    [DllImport("SI28DLL")] public static extern int create_sprite_mem(System.IntPtr data, int width, int height, int flip_x, int flip_y);
    [DllImport("SI28DLL")] public static extern int sprite_width(int sprite);
    [DllImport("SI28DLL")] public static extern void sprites_update();
    [DllImport("SI28DLL")] public static extern void move_sprite(int sprite, int x, int y);
    [DllImport("SI28DLL")] public static extern void scale_sprite(int sprite, float x, float y);
    [DllImport("SI28DLL")] public static extern void show_sprite(int sprite);
    [DllImport("SI28DLL")] public static extern void hide_sprite(int sprite);

    /// <summary>
    /// This field hides the inherited Behaviour.enabled property, so Update keeps being called and
    /// only this flag gates the motion.
    /// </summary>
    bool enabled = false;
    float startTime;

    unsafe void Start()
    {
        foreach (var sprite in sprites)
        {
            /* load the sprites by copying their texture to a deduced memory buffer */
            var ptr = NativeArrayUnsafeUtility.GetUnsafePtr(sprite.tex.GetPixelData<Color32>(0));
            // The last argument, 1, flips the image vertically.
            sprite.sprite_id = create_sprite_mem((System.IntPtr)ptr, sprite.tex.width, sprite.tex.height, 0, 1);
            sprite.position = sprite.origin.position;
            sprite.finished = false;

            Vector2Int win_origin = WinUtils.ScreenToDesktop(Camera.main.WorldToScreenPoint(sprite.origin.position));

            scale_sprite(sprite.sprite_id, sprite.scale.x, sprite.scale.y);
            move_sprite(sprite.sprite_id, win_origin.x, win_origin.y);
        }
    }

    void Update()
    {
        if (!enabled)
            return;
        
        foreach (var sprite in sprites)
        {
            if (sprite.finished)
                continue;

            // All sprites share startTime but divide by their own duration, so a 0.5 s entry
            // finishes before a 1 s one; SmoothStep clamps t, so overshooting holds the sprite at
            // the destination.
            float t = (Time.time - startTime) / sprite.duration;
            // Both ends are reprojected every frame, so camera movement during the slide is
            // followed.
            Vector2 origin = Camera.main.WorldToScreenPoint(sprite.origin.position);
            Vector2 destination = Camera.main.WorldToScreenPoint(sprite.destination.position);

            /* The SmoothStep(x, y, t) function goes from x to y when increasing t. It's our way to transport the sprite to the destination! */
            sprite.position = new Vector3(
                Mathf.SmoothStep(WinUtils.ScreenToDesktop(origin).x, WinUtils.ScreenToDesktop(destination).x, t),
                Mathf.SmoothStep(WinUtils.ScreenToDesktop(origin).y, WinUtils.ScreenToDesktop(destination).y, t),
                0f
            );

            /* a sprite's X,Y position are at the upper-left corner. Let's manage that for the centering */
            scale_sprite(sprite.sprite_id, sprite.scale.x, sprite.scale.y);
            // Example: a 64-pixel-wide texture at scale 0.5 is drawn 32 pixels left of the
            // interpolated point, with y reduced by 40.
            move_sprite(sprite.sprite_id, (int)(sprite.position.x - sprite.tex.width * sprite.scale.x), (int)(sprite.position.y - 40f));
            
            if (t >= 1f) /* animation done */
            {
                hide_sprite(sprite.sprite_id);
                
                if (sprite.prefab)
                {
                    /* Careful to instantiate the prefab with its position considered+centered */
                    Sprite prefabSprite = sprite.prefab.GetComponent<SpriteRenderer>().sprite;
                    Debug.Log(prefabSprite.bounds.extents);
                    // Shifts the prefab by the sprite's half-width to the left and half-height up
                    // from the destination.
                    Vector3 startPos = sprite.destination.position + new Vector3(-prefabSprite.bounds.extents.x, prefabSprite.bounds.extents.y);
                    startPos.z = 0f;
                    sprite.instance = Instantiate(sprite.prefab, startPos, Quaternion.identity);
                }

                sprite.finished = true;
            }
        }
    }

    public bool Finished()
    {
        // An empty sprites array counts as finished.
        return sprites.All(x => x.finished);
    }

    public void Enable()
    {
        startTime = Time.time;
        enabled = true;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            Enable();
        }
    }
}
