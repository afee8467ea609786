using UnityEngine;

/// <summary>
/// Puts its obstacle in the player's way when triggered by the level's script.
/// </summary>
public class WindowObstacle : MonoBehaviour
{
    public GameObject obstacle;

    public void ManualTrigger()
    {
        obstacle.SetActive(true);
    }
}
