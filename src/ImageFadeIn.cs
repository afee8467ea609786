using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades an Image from transparent to opaque: Start zeroes its alpha and starts a coroutine that
/// waits secondsToWait, raises alpha each frame over animationLength seconds, then sets it to
/// exactly 1.
/// </summary>
public class ImageFadeIn : MonoBehaviour
{
    public int secondsToWait;
    public int animationLength;
    Image image;

    public void Start()
    {
        image = GetComponent<Image>();
        Color color = image.color;
        color.a = 0;
        image.color = color;
        StartCoroutine(FadeIn());
    }

    IEnumerator FadeIn()
    {
        yield return new WaitForSeconds(secondsToWait);
        // Alpha rises linearly, e.g. 0.5 one second into a 2-second fade, and ends at 1.
        for (float i = 0; i <= animationLength; i += Time.deltaTime)
        {
            Color color = image.color;
            color.a = i / animationLength;
            image.color = color;
            yield return null;
        }
        // The loop stops once i would pass animationLength, so its last alpha can be below 1.
        Color final = image.color;
        final.a = 1;
        image.color = final;
    }
}
