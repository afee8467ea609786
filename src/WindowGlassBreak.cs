/*
 * Runs the transition into the sliding puzzle. StartSequence zooms the painting to the screen
 * centre, then shakes the screen and shows breaking glass with sound. It then spawns the puzzle
 * windows through splitter, swaps the glass for the grid and sets over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WindowGlassBreak : MonoBehaviour
{
    public GameObject glass;
    public float zoomDuration = 1.0f;
    public bool over = false;

    public ScreenSplitter splitter;
    public GameObject grid;

    public GameObject painting;
    public float targetScale;
    
    private bool triggered = false;
    
    

    Vector3 worldScreenCenter;
    void Start()
    {
        // Screen centre in world space with z cleared, so the painting moves in the z = 0 plane.
        worldScreenCenter = Camera.main.ScreenToWorldPoint(new Vector2(Screen.width/2,Screen.height/2));
        worldScreenCenter.z = 0;
    }
    
    IEnumerator ZoomAnimation()
    {
        Vector2 basePos = painting.transform.position;
        Vector2 targetPos = worldScreenCenter;
        // Scale is read from x alone and applied uniformly.
        float basescale = painting.transform.localScale.x;
        for(float elapsed = 0; elapsed < zoomDuration; elapsed += Time.deltaTime)
        {
            float t = elapsed/zoomDuration;
            // Cosine ease-in-out: t = 0.25 gives about 0.146, and t = 0.5 gives 0.5.
            t = -(Mathf.Cos(Mathf.PI * t) - 1) / 2;
            painting.transform.position = Vector2.Lerp(basePos, targetPos, t);
            float scale = Mathf.Lerp(basescale, targetScale, t);
            painting.transform.localScale = new Vector3(scale,scale,scale);
            yield return null;
        }
        // Yielding the enumerator runs the glass break inside this coroutine, after the zoom has
        // finished.
        yield return GlassBreakAnim();
        
    }

    // Update is called once per frame
    void Update()
    {

    }

    IEnumerator GlassBreakAnim()
    {
        GetComponent<ScreenShake>().Shake();
        yield return new WaitForSeconds(1.0f);
        GetComponent<ScreenShake>().Shake();
        glass.SetActive(true);
        GetComponent<AudioSource>().Play();
        // The puzzle windows appear only after two one-second waits, each paired with a shake or a
        // sound.
        yield return new WaitForSeconds(1.0f);
        GetComponent<AudioSource>().Play();
        splitter.SpawnWindows();

        glass.SetActive(false);
        grid.SetActive(true);
        over = true;
    }

    public void StartSequence()
    {
        StartCoroutine(ZoomAnimation());
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if(triggered)
            return;
        // Latches on the first contact from an object tagged Player.
        if(other.gameObject.tag == "Player")
        {
            triggered = true;
        }
        
    }
}
