using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The arrow keys hint: fades its Image in and away.
/// </summary>
public class KeyboardArrows : MonoBehaviour
{
    public float fadeDuration = 0.5f;
    Image image;

    void Awake()
    {
        image = GetComponent<Image>();
    }

    public void FadeIn()
    {
        StartCoroutine(Fade(1f));
    }

    public void FadeAway()
    {
        StartCoroutine(Fade(0f));
    }

    IEnumerator Fade(float alpha)
    {
        Color color = image.color;
        float start = color.a;
        for (float t = 0; t < fadeDuration; t += Time.deltaTime)
        {
            color.a = Mathf.Lerp(start, alpha, t / fadeDuration);
            image.color = color;
            yield return null;
        }

        color.a = alpha;
        image.color = color;
    }
}
