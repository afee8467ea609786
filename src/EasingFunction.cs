using UnityEngine;

public static class EasingFunction
{
    /// <summary>
    /// Sine ease-in-out from start to end as value goes from 0 to 1.
    /// </summary>
    public static float EaseInOutSine(float start, float end, float value)
    {
        end -= start;
        return -end * 0.5f * (Mathf.Cos(Mathf.PI * value) - 1) + start;
    }
}
