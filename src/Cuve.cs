/*
 * Runs a desktop mini-game in which three vial images become native sprites outside the game
 * window, fly out to fixed desktop positions, and are dropped one at a time onto this object's box
 * collider. SpawnVials creates the sprites, and ResetVials shows them and starts the fly-out
 * coroutine, which makes them collectable only when it ends. Update maps each active sprite's
 * desktop rectangle into world space; on overlap it hides the sprite and calls InsertVial. Every
 * second insertion starts EnemySpawnAnimation, which closes the machine and then either brings the
 * vials back or removes them. DoorOpen picks what to spawn from the pair of vials that was used,
 * and the third distinct pair spawns sergePrefab with control disabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

public class Cuve : MonoBehaviour
{
    /// <summary>
    /// Source images for the vials; index i here matches sprites[i] and inactive[i], which are
    /// fixed at three entries while the loops run over vials.Length.
    /// </summary>
    public Texture2D[] vials = new Texture2D[3];
    /// <summary>
    /// Native sprite handles returned by create_sprite_mem, one per vial.
    /// </summary>
    int[] sprites = new int[3];
    /// <summary>
    /// True while a vial can't be collected: during the fly-out, after it was inserted, and once
    /// the vials are removed. Update skips these.
    /// </summary>
    bool[] inactive = new bool[3];
    /// <summary>
    /// Counts insertions; even values fire HalfFill and odd values fire FullFill, so every second
    /// vial starts a spawn.
    /// </summary>
    int counter = 0;
    int spawnCounter = 0;
    public bool sergeSpawned = false;
    public Transform spawnPos;
    public GameObject enemy1Prefab, enemy2Prefab, sergePrefab;
    /// <summary>
    /// Set from the second insertion until EnemySpawnAnimation finishes, so overlaps are ignored
    /// while the machine works.
    /// </summary>
    bool generating = false;
    int sprite1, sprite2, sprite3;

    /// <summary>
    /// Distinct vial-index pairs seen so far; a pair's position in this list decides which prefab
    /// DoorOpen spawns.
    /// </summary>
    List<System.Tuple<int, int>> combinations = new List<System.Tuple<int, int>>();

    [DllImport("SI28DLL")]
    public static extern int create_sprite_mem(System.IntPtr data, int width, int height, int flip_x, int flip_y);
    [DllImport("SI28DLL")]
    public extern static int create_windowed_sprite(System.IntPtr data, int width, int height, int flip_x, int flip_y);

    [DllImport("SI28DLL")]
    public static extern int sprite_width(int sprite);

    [DllImport("SI28DLL")]
    public static extern void sprites_update();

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
    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < inactive.Length; i++)
        {
            inactive[i] = true;
        }
    }

    /// <summary>
    /// Lets OnTriggerEnter2D start the vials only once.
    /// </summary>
    private bool triggered;

    /// <summary>
    /// Returns at once after the final spawn. Otherwise each call creates three new native sprites
    /// at half scale and stores their handles over any earlier ones.
    /// </summary>
    public unsafe void SpawnVials()
    {
        if (sergeSpawned)
        {
            return;
        }

        for (int i = 0; i < vials.Length; i++)
        {
            // The pointer refers to the texture's own mip-0 pixel buffer, read as 4-byte Color32
            // values, and is passed together with the texture's width and height.
            var _ptr = new System.IntPtr(vials[i].GetPixelData<Color32>(0).GetUnsafePtr());
            sprites[i] = create_sprite_mem(_ptr, vials[i].width, vials[i].height, 0, 1);
            scale_sprite(sprites[i], 0.5f, 0.5f);
        }


        ResetVials();
    }

    /// <summary>
    /// Marks every vial inactive first so Update can't collect one mid-flight, then shows them and
    /// lets VialResetAnimation reactivate them.
    /// </summary>
    private void ResetVials()
    {
        for (int i = 0; i < vials.Length; i++)
        {
            inactive[i] = true;
            show_sprite(sprites[i]);
        }

        StartCoroutine(VialResetAnimation());
    }

    private IEnumerator VialResetAnimation()
    {
        Vector2Int desktop = WinUtils.DesktopSize();
        Vector2Int desktopCenter = desktop / 2;

        // Moves each vial 200 times, about 8 ms apart, from the desktop center toward its target
        // with SmoothStep easing; t only reaches 199/200, so the last step stops just short of the
        // target.
        for (int j = 0; j < 200; j++)
        {
            yield return new WaitForSeconds(0.008f);
            for (int i = 0; i < vials.Length; i++)
            {
                Vector2Int finalPos = new Vector2Int();
                // Targets are fractions of the desktop: vial 0 at 10%/20%, vial 1 at 90%/20%, vial
                // 2 at 50%/80%. On a 1920x1080 desktop that gives (192,216), (1728,216) and
                // (960,864), starting from (960,540).
                if (i == 0)
                {
                    finalPos.x = (int)(desktop.x * 0.1f);
                    finalPos.y = (int)(desktop.y * 0.2f);
                }
                else if (i == 1)
                {
                    finalPos.x = (int)(desktop.x * 0.9f);
                    finalPos.y = (int)(desktop.y * 0.2f);
                }
                else if (i == 2)
                {
                    finalPos.x = (int)(desktop.x * 0.5f);
                    finalPos.y = (int)(desktop.y * 0.8f);
                }

                float t = j / 200f;

                move_sprite(sprites[i],
                    (int)Mathf.SmoothStep(desktopCenter.x, finalPos.x, t),
                    (int)Mathf.SmoothStep(desktopCenter.y, finalPos.y, t)
                );
            }
        }

        // Vials can be picked up only after the whole animation has run.
        for (int i = 0; i < vials.Length; i++)
        {
            inactive[i] = false;
        }

    }


    // Update is called once per frame
    void Update()
    {
        // Once the final spawn has happened, no vial is tracked any more.
        if (sergeSpawned) { return; }


        // The collider box is rebuilt in world space each frame: its size is used unchanged and
        // centered on the transformed offset.
        BoxCollider2D boxCollider = (BoxCollider2D)gameObject.GetComponent<Collider2D>();
        Vector2 boxSize = boxCollider.size;
        Vector3 globalCenter = transform.TransformPoint(boxCollider.offset);

        Rect cuveRect = new Rect(0, 0, boxSize.x, boxSize.y);
        cuveRect.center = new Vector2(globalCenter.x, globalCenter.y);


        for (int i = 0; i < vials.Length; i++)
        {
            if (inactive[i])
            {
                continue;
            }

            int x = 0, y = 0, w = 0, h = 0;
            // sprite_rect fills in the sprite's desktop rectangle, and both corners go through
            // desktop, then screen, then world coordinates.
            sprite_rect(sprites[i], ref x, ref y, ref w, ref h);
            Vector2 screenUpLeft = WinUtils.DesktopToScreen(new Vector2Int(x, y));
            Vector3 worldUpLeft = Camera.main.ScreenToWorldPoint(new Vector3(screenUpLeft.x, screenUpLeft.y, 0));
            worldUpLeft.z = 0;
            Vector2 screenDownRight = WinUtils.DesktopToScreen(new Vector2Int(x + w, y + h));
            Vector3 worldDownRight = Camera.main.ScreenToWorldPoint(new Vector3(screenDownRight.x, screenDownRight.y, 0));
            worldDownRight.z = 0;
            // Desktop y grows downward while world y grows upward, so the height comes out
            // negative and is flipped, from the bottom edge, to build a valid Rect.
            Rect vialRect = new Rect(worldUpLeft, worldDownRight - worldUpLeft);
            vialRect.y = worldDownRight.y;
            vialRect.height = -(vialRect.height);

            // While generating is set, overlaps are ignored, so a vial held over the machine stays
            // active and can be inserted once the spawn sequence ends.
            if (!generating && cuveRect.Overlaps(vialRect))
            {
                // must disable
                hide_sprite(sprites[i]);
                inactive[i] = true;

                // disappear animation
                InsertVial();
            }
        }
    }

    /// <summary>
    /// Takes the first stored pair whose two vials are both inactive; otherwise it records the
    /// first and last inactive indices as a new pair. Example: inactive [true,false,true] gives
    /// pair (0,2). If that is the first pair, it spawns enemy1Prefab; a second new pair spawns
    /// enemy2Prefab and a third spawns sergePrefab.
    /// </summary>
    private void DoorOpen()
    {
        int combinationToBeUsed = -1;
        for (int i = 0; i < combinations.Count; i++)
        {
            if (inactive[combinations[i].Item1] == true && inactive[combinations[i].Item2] == true)
            {
                combinationToBeUsed = i;
                break;
            }
        }

        if (combinationToBeUsed == -1)
        {
            combinationToBeUsed = combinations.Count; // has not been used yet
            combinations.Add(new System.Tuple<int, int>(
                inactive.ToList().IndexOf(true),
                inactive.ToList().LastIndexOf(true)
            ));
        }

        // spawnCounter is reset from the pair's index on each call, so reusing a pair spawns the
        // same prefab again.
        spawnCounter = combinationToBeUsed;
        if (spawnCounter % 3 == 0)
        {
            Instantiate(enemy1Prefab, spawnPos.position, Quaternion.identity);
        }
        else if (spawnCounter % 3 == 1)
        {
            Instantiate(enemy2Prefab, spawnPos.position, Quaternion.identity);
        }
        else
        {
            // Setting sergeSpawned stops Update, makes SpawnVials return early, and is the flag
            // Level2Sequencer waits for.
            PlayerController serge = Instantiate(sergePrefab, spawnPos.position, Quaternion.identity).GetComponent<PlayerController>();
            serge.controlEnabled = false;
            sergeSpawned = true;

            RemoveVials();
        }
        spawnCounter++;
    }

    private void RemoveVials()
    {
        for (int i = 0; i < vials.Length; i++)
        {
            inactive[i] = true;
            hide_sprite(sprites[i]);
        }
    }

    /// <summary>
    /// After 2 s it fires Close and waits 1 s more. It restores the vials for another round while
    /// fewer than three pairs are stored, removes them otherwise, and then clears generating.
    /// </summary>
    private IEnumerator EnemySpawnAnimation()
    {
        yield return new WaitForSeconds(2f);
        GetComponent<Animator>().SetTrigger("Close");
        yield return new WaitForSeconds(1f);

        if (combinations.Count < 3)
        {
            ResetVials();
        }
        else
        {
            RemoveVials();
        }

        generating = false;
    }

    private void InsertVial()
    {
        if (counter % 2 == 0)
        {
            GetComponent<Animator>().SetTrigger("HalfFill");
        }
        else if ((counter % 2) == 1)
        {
            GetComponent<Animator>().SetTrigger("FullFill");
            generating = true;
            StartCoroutine(EnemySpawnAnimation());
        }
        counter++;
    }

    /// <summary>
    /// Only a collider tagged Player starts the vials, and only the first time.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag != "Player") { return; }
        if (triggered) { return; }
        triggered = true;

        SpawnVials();
    }
}
