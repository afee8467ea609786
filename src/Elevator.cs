using UnityEngine;

/// <summary>
/// A platform going back and forth between its two stops, only while powered.
/// </summary>
public class Elevator : MonoBehaviour
{
    public bool powered = false;
    public Transform bottomStop;
    public Transform topStop;
    public float speed = 2f;

    bool goingUp = true;

    void Update()
    {
        if (!powered)
            return;

        Vector3 target = goingUp ? topStop.position : bottomStop.position;
        transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
        if (transform.position == target)
            goingUp = !goingUp;
    }
}
