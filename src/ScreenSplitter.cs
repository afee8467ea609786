/*
 * Turns the game screen into a 3×3 sliding puzzle made of native windows. Start wraps a
 * screen-sized native shared bitmap as a Color32 array, which OnPostRender fills each frame by GPU
 * readback. SpawnWindows creates nine windowed sub-sprites, each showing one tile of that bitmap,
 * and starts the sequencer. The sequencer scrambles the tiles by basePermutation, then swaps the
 * hidden piece 0 with a neighbour on arrow input. idPos and posId map piece ids to cells and back,
 * while moves counts animations in flight and holds off input and the win check until it returns
 * to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

public class ScreenSplitter : MonoBehaviour
{
    public GameObject grid;
    public GameObject painting;

    public RenderTexture rendertexture;

    /// <summary>
    /// over is set when the win animation ends, inPosition once the scramble has settled, and
    /// firstMove on the first swap.
    /// </summary>
    public bool over = false;
    public bool inPosition = false;
    public bool firstMove  = false;

    int width;
    int height;

    Texture2D tex;
    int moves;

	[DllImport("SI28DLL")]
	public static extern int create_shared_bitmap(int width, int height);
    
    [DllImport("SI28DLL")]
	public static extern int create_subsprite(int shared_bitmap, int width, int height, bool windowed);
    
    [DllImport("SI28DLL")]
	public static extern System.IntPtr shared_bitmap_ptr(int id);

	[DllImport("SI28DLL")]
	public static extern void set_window_flags(int sprite, bool movable, bool resizable, bool closable);

	[DllImport("SI28DLL")]
	public static extern void update_shared_bitmap(int id, System.IntPtr pixel_ptr, int width, int height, int flip_x, int flip_y);

	[DllImport("SI28DLL")]
	public static extern int create_sprite_mem(System.IntPtr data, int width, int height, int flip_x, int flip_y);

	[DllImport("SI28DLL")]
	public static extern int create_windowed_sprite(System.IntPtr data, int width, int height, int flip_x, int flip_y);

	[DllImport("SI28DLL")]
	public static extern void move_sprite(int sprite, int x, int y);

	[DllImport("SI28DLL")]
	public static extern void scale_sprite(int sprite, float x, float y);

	[DllImport("SI28DLL")]
	public static extern void show_sprite(int sprite);

	[DllImport("SI28DLL")]
	public static extern void hide_window(int sprite);

	[DllImport("SI28DLL")]
	public static extern void sprite_rect(int sprite, ref int x, ref int y, ref int w, ref int h);

	[DllImport("SI28DLL")]
	public static extern void set_tex_rect(int sprite, int x, int y, int w, int h);

    [DllImport("SI28DLL")]
    public static extern void set_sprite_movable(int sprite, bool status);

    [DllImport("SI28DLL")]
	public static extern void set_master_window(System.IntPtr hwnd);

    public float moveDuration = 0.25f;
    /// <summary>
    /// Read in MoveTaquin as 9 minus each entry, so it must hold 1 to 9 once each. The entry 9
    /// marks the cell where the hidden piece 0 starts.
    /// </summary>
    public int[] basePermutation = new int[]{5,2,6,1,4,8,7,3,9};
    int[] spriteIds = new int[9];
    /// <summary>
    /// idPos gives a piece's cell and posId gives the piece in a cell, both indexed as [x, y].
    /// </summary>
    Vector2Int[] idPos = new Vector2Int[9];
    int[,] posId = new int[3,3];

    int bitmapID;

    bool windowsSpawned = false;
    public bool won = false;

    float counter = 0.0f;

    private void Start()
    {
        width = Screen.width;
        height = Screen.height;

        tex = new Texture2D(width, height, TextureFormat.BGRA32, false);

        System.IntPtr hwnd = WinUtils.FindWindow(null, "OutsideTheBox");

		set_master_window(hwnd);

		bitmapID = create_shared_bitmap(width, height);
		unsafe
        {
            void *rawTexturePointer = shared_bitmap_ptr(bitmapID).ToPointer();
            
            slice = NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<Color32>(
                rawTexturePointer,
                width * height,
                Allocator.None
            );
        }
	}

    public void SpawnWindows()
    {
        // Piece i starts at column (8-i)%3, row (8-i)/3 and shows that tile of the bitmap. So id 8
        // covers cell (0,0) and id 0 covers cell (2,2).
        for(int i = 0; i < 9; i++){
			spriteIds[i] = create_subsprite(bitmapID, width, height, true);
            scale_sprite(spriteIds[i], 1.0f/3, 1.0f/3);

            move_sprite(spriteIds[i], 50 + width/3*((8-i)%3), 50 + (height/3)*((8-i)/3));
            set_tex_rect(spriteIds[i], (width/3)*((8-i)%3), (height/3)*((8-i)/3), width/3, height/3);

            set_window_flags(spriteIds[i], false, false, false);
            
        }
        windowsSpawned = true;

        StartCoroutine(TaquinSequencer());
    }

    IEnumerator TaquinSequencer()
    {
        // The scramble is animated, so input starts only after one moveDuration.
        MoveTaquin();
        yield return new WaitForSeconds(moveDuration);
        inPosition = true;

        while(won == false)
        {
            yield return new WaitForEndOfFrame();
            // Input is read only when no piece is moving, so a held key moves one piece per
            // finished animation.
            if(moves <= 0)
            {
                var p = idPos[0];
                // Pushing left slides the piece to the right of the gap into it. Right, up and
                // down mirror this. A press toward an edge with no neighbour does nothing.
                if(Input.GetAxis("Horizontal")<-0.1f)
                {
                    
                    if(p.x < 2)
                        SwapPieces(0, posId[p.x+1,p.y]);
                }else if(Input.GetAxis("Horizontal")>0.1f)
                {
                    if(p.x > 0)
                        SwapPieces(0, posId[p.x-1,p.y]);
                }else if(Input.GetAxis("Vertical") > 0.1f)
                {
                    if(p.y < 2)
                        SwapPieces(0, posId[p.x,p.y+1]);
                }else if(Input.GetAxis("Vertical") < -0.1f)
                {
                    if(p.y > 0)
                        SwapPieces(0, posId[p.x,p.y-1]);
                }
            }
        }
        
    }

    void MoveTaquin()
    {
        for(int x = 0; x < 3; x++)
        {
            for(int y = 0; y < 3; y++)
            {
                // Row-major cell index. For cell 0 this also hides sprite 0, the gap piece.
                int i = y*3+x;
                if(i == 0)
                {
                    hide_window(spriteIds[i]);
                }

                // With the default permutation, cells 0 to 8 receive ids 4, 7, 3, 8, 5, 1, 2, 6,
                // 0, which puts the gap at (2,2).
                i = 9- basePermutation[i];

                Vector2Int p = new Vector2Int(x, y);
                StartCoroutine(MovePiece(i, p));
                idPos[i] = p;
                posId[p.x, p.y] = i;
            }
        }
    }

    public void SwapPieces(int id1, int id2)
    {
        firstMove = true;
        GetComponent<AudioSource>().Play();
        // The increment and decrement cancel out. The two MovePiece coroutines raise the count
        // themselves before their first yield and keep it up while they glide.
        moves++;
        StartCoroutine(MovePiece(id1, idPos[id2]));
        StartCoroutine(MovePiece(id2, idPos[id1]));
        (idPos[id2], idPos[id1]) = (idPos[id1], idPos[id2]);
        posId[idPos[id1].x, idPos[id1].y] = id1;
        posId[idPos[id2].x, idPos[id2].y] = id2;
        moves--;
    }

    public IEnumerator MovePiece(int id, Vector2 to, bool randomize = false)
    {
        // Stays above zero for the whole glide, which keeps input and Solved waiting.
        moves++;
        if(randomize)
        {
            // Jitter is in cell units: up to a quarter cell back or half a cell forward.
            to.x += UnityEngine.Random.Range(-0.25f, 0.5f);
            to.y += UnityEngine.Random.Range(-0.25f, 0.5f);
        }
        int origin_x = 0;
        int origin_y = 0;
        int origin_w = 0;
        int origin_h = 0;
        // Starts from the window's current native position rather than from its last grid cell.
        sprite_rect(spriteIds[id], ref origin_x, ref origin_y, ref origin_w, ref origin_h);
        
        // Destinations are relative to the game window position plus a fixed (11, 35) pixel
        // offset.
        Vector2 grabOffset = WinUtils.WindowPos() + new Vector2(11, 35);

        Vector2 origin_pos = new Vector2(origin_x, origin_y);
        // Converts cell coordinates to pixels. On a 1280×720 screen, cell (1,2) lands at (426,
        // 480) past grabOffset.
        Vector2 dest = new Vector2((width/3)*to.x, (height/3)*to.y) + grabOffset;
        int iters = 50;
        for(int i = 0; i < iters; i++)
        {
            // A sine ease over 50 steps of moveDuration/50 seconds each.
            Vector2 f = Vector2.Lerp(origin_pos, dest, EasingFunction.EaseInOutSine(0, 1, (float)i/iters));
            
            move_sprite(spriteIds[id], (int)f.x, (int)f.y);
            yield return new WaitForSeconds(moveDuration/iters);
        }
        moves--;
    }

    bool Solved()
    {
        if(moves > 0)
            return false;
        for(int y = 0; y < 3; y++)
        {
            for(int x =0; x < 3;x++)
            {
                int value = y*3+x+1;
                // Cell (x,y) must hold id 8 − 3y − x, from 8 at (0,0) down to the gap 0 at (2,2),
                // matching the layout from SpawnWindows.
                if(value != 9 - posId[x,y])
                    return false;
            }
        }
        return true;
    }

    IEnumerator SolvedAnimation()
    {
        for(int i =0; i < 9; i++)   //Move pieces out a bit
        {
            // Each piece moves 5.5% of its offset from the centre cell (1,1) further out. The
            // corner at (0,0) goes to (−0.055, −0.055).
            Vector2 p = idPos[i] - new Vector2(1,1);
            StartCoroutine(MovePiece(i, idPos[i] + (p*0.055f)));
        }

        // Waits for the slower 2-second moves set in Update before hiding every window.
        yield return new WaitForSeconds(moveDuration);

        for(int i = 0; i < 9; i++)
        {
            hide_window(spriteIds[i]);
        }
        grid.SetActive(false);
        painting.SetActive(false);
        over = true;
    }

    void Update()
    {
        if(!windowsSpawned)
            return;

        counter += Time.deltaTime;
        // won latches, so the victory animation starts only once.
        if(Solved() && won == false)
        {
            won = true;
            Debug.Log("Victory!");
            // Also slows every later MovePiece, including the spread-out moves in SolvedAnimation.
            moveDuration = 2.0f;
            StartCoroutine(SolvedAnimation());
        }
    }

    NativeArray<Color32> slice;

    private void OnPostRender() {
        var targetTexture = rendertexture;
        if(!targetTexture)
            targetTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 32);
        
        ScreenCapture.CaptureScreenshotIntoRenderTexture(targetTexture);
        AsyncGPUReadback.RequestIntoNativeArray(ref slice, targetTexture, 0, TextureFormat.BGRA32);
    	if(!rendertexture)
        {
            RenderTexture.ReleaseTemporary(targetTexture);
        }
    }

    void LateUpdate()
    {
    }
}
