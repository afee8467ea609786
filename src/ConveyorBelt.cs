using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves anything that touches its trigger along local x at speed units per second.
/// </summary>
public class ConveyorBelt : MonoBehaviour
{    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        foreach (GameObject o in objectsOnBelt)
            o.transform.Translate(speed * Time.deltaTime, 0.0f, 0.0f);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        objectsOnBelt.Add(other.gameObject);
    }

    // Also sent when the object is disabled or destroyed.
    void OnTriggerExit2D(Collider2D other)
    {
        objectsOnBelt.Remove(other.gameObject);
    }

    public float speed = 1.0f;
    readonly List<GameObject> objectsOnBelt = new List<GameObject>();
}
