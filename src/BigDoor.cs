using UnityEngine;

public class BigDoor : MonoBehaviour
{
    /// <summary>
    /// Plays the opening and frees the way.
    /// </summary>
    public void Open()
    {
        GetComponent<Animator>().SetTrigger("Open");
        GetComponent<Collider2D>().enabled = false;
    }
}
