using UnityEngine;

/// <summary>
/// Sums the screen distance the game window moves, in pixels.
/// </summary>
public class WindowMovementMonitor : MonoBehaviour
{
    private Vector2Int lastPos;
    public Vector2Int delta;
    public float movementAccumulator;
    public float ignoreTimer = 1.0f;
    // Start is called before the first frame update
    void Start()
    {
        lastPos = WinUtils.GameViewPosition();
        delta = Vector2Int.zero;
    }

    public float FetchAccumulator()
    {
        return movementAccumulator;
    }

    // Update is called once per frame
    void Update()
    {
        Vector2Int wPos = WinUtils.GameViewPosition();
        delta = wPos - lastPos;

        lastPos = wPos;

        // During the first ignoreTimer seconds delta reads zero, and so nothing is added.
        if (ignoreTimer > 0.0f)
        {
            ignoreTimer -= Time.deltaTime;
            delta = Vector2Int.zero;
        }
        movementAccumulator += delta.magnitude;
    }
}
