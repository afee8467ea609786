using System.Collections;
using UnityEngine;

/// <summary>
/// Shakes its target (the main camera unless one is set) by random offsets for duration, then puts
/// it back where it was. soundEffect is played by the callers.
/// </summary>
public class ScreenShake : MonoBehaviour
{
    public Transform target;
    public float duration = 0.5f;
    public float magnitude = 0.3f;
    public AudioClip soundEffect;

    public void Shake()
    {
        StartCoroutine(ShakeCoroutine());
    }

    IEnumerator ShakeCoroutine()
    {
        Transform shaken = target ? target : Camera.main.transform;
        Vector3 basePos = shaken.localPosition;

        for (float t = 0; t < duration; t += Time.deltaTime)
        {
            shaken.localPosition = basePos + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f) * magnitude;
            yield return null;
        }

        shaken.localPosition = basePos;
    }
}
