using UnityEngine;

/// <summary>
/// Turns triggered on when the player enters, and stays so.
/// </summary>
public class SensorTrigger : MonoBehaviour
{
    public bool triggered = false;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag == "Player")
            triggered = true;
    }
}
