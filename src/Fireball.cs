using UnityEngine;

/// <summary>
/// Flies along x at speed (its sign is the direction) and hurts the first object with the target tag
/// it touches: "Player" for the enemies' shots, "Enemy" for the player's spells.
/// </summary>
public class Fireball : MonoBehaviour
{
    public float speed = 10f;
    public int damage = 1;
    public string targetTag = "Player";

    void Update()
    {
        transform.Translate(speed * Time.deltaTime, 0f, 0f);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag != targetTag)
            return;

        other.gameObject.SendMessage("ApplyDamage", damage);
        Destroy(gameObject);
    }
}
