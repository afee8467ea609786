/*
 * Moves the Windows system cursor for a yes/no choice. Click records the first choice and freezes
 * the cursor at its current screen position, and Update puts it back there every frame while it is
 * locked. MoveCursor unlocks the cursor and builds a pixel offset from the two buttons' anchored
 * positions. A coroutine then eases the cursor along that offset over moveDuration seconds. On the
 * way it clears the UI selection, then selects the target button, and it finally sets moved.
 */
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CursorMover : MonoBehaviour
{
    public RectTransform yesButton;
    public RectTransform noButton;
    /// <summary>
    /// Set by the first Click and never cleared here, so every later Click returns early.
    /// </summary>
    public bool clicked = false;
    public bool whichButtonClicked = false;
    public bool moved = false;
    public float moveDuration = 2.0f;

    private Vector2Int basePos;
    private Vector2Int targetPos;
    /// <summary>
    /// Screen position in pixels, taken by LockCursor and re-applied by Update for as long as
    /// cursorlocked is true.
    /// </summary>
    private Vector2Int lockedPos;
    private float counter = 0;
    private bool cursorlocked = false;

    [DllImport("user32.dll")]
    public static extern bool GetCursorPos(ref WinUtils.Win32Point point);

    [DllImport("user32.dll")]
    public static extern bool SetCursorPos(int x, int y);
    // Start is called before the first frame update
    void Start()
    {

    }

    public void LockCursor()
    {
        WinUtils.Win32Point cPos = new WinUtils.Win32Point();
        GetCursorPos(ref cPos);
        lockedPos = new Vector2Int(cPos.x, cPos.y);
        Debug.Log("State : " + whichButtonClicked);
        cursorlocked = true;
    }

    public void UnlockCursor()
    {
        cursorlocked = false;
    }

    public void Click(bool button)
    {
        if (clicked)
        {
            return;
        }

        clicked = true;
        whichButtonClicked = button;
        LockCursor();
    }

    public void MoveCursor(bool direction)
    {
        // direction is yes or no button to move cursor towards;
        moved = false;
        // Unlocking first stops Update from pulling the cursor back to lockedPos while the
        // coroutine moves it.
        cursorlocked = false;
        // Example: yes at (200,0) and no at (-200,0) gives (400,0), and direction true turns it
        // into (-400,0). The value is then applied to screen pixels unscaled.
        Vector2 offset = yesButton.anchoredPosition - noButton.anchoredPosition;
        if (direction)
        {
            offset = -offset;
        }

        WinUtils.Win32Point cPos = new WinUtils.Win32Point();
        GetCursorPos(ref cPos);

        basePos = new Vector2Int(cPos.x, cPos.y);
        // Each component is cast to int, so it is truncated toward zero; for example, 12.7 becomes
        // 12.
        targetPos = basePos + new Vector2Int((int)offset.x, (int)offset.y);
        StartCoroutine(CursorAnimation(direction));
    }

    // Update is called once per frame
    void Update()
    {
        counter += Time.deltaTime;
        if (cursorlocked)
        {
            SetCursorPos(lockedPos.x, lockedPos.y);
        }
    }

    IEnumerator CursorAnimation(bool direction)
    {
        Button targetButton;
        if (!direction)
        {
            targetButton = noButton.GetComponent<Button>();
        }
        else
        {
            targetButton = yesButton.GetComponent<Button>();
        }

        int iterations = 200;
        for (int i = 0; i < iterations; i++)
        {
            float fr = (float)i / iterations;
            // Cosine ease-in-out, so movement is slow at both ends: 0 maps to 0, 0.5 to 0.5, and
            // values near 1 to near 1. Because i stops at 199, fr stays below 1.
            fr = -(Mathf.Cos(Mathf.PI * fr) - 1) / 2;
            Vector2 cp = Vector2.Lerp(basePos, targetPos, fr);
            SetCursorPos((int)cp.x, (int)cp.y);
            // With 200 iterations the selection is cleared at step 50 and the target button is
            // selected at step 150.
            if (i == iterations / 4)
            {
                GameObject.Find("EventSystem").GetComponent<EventSystem>().SetSelectedGameObject(null);
            }

            if (i == iterations * 3 / 4)
            {
                targetButton.Select();
            }

            // There are 200 waits of moveDuration/200 each, which is 10 ms apiece at the 2 s
            // default. Each wait lasts at least one frame, so the whole move can run longer than
            // moveDuration.
            yield return new WaitForSeconds(moveDuration / iterations);
        }

        moved = true;
    }
}
