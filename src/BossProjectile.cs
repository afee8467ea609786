using UnityEngine;

/// <summary>
/// Flies along y at speed. The boss's shots (negative speed) hurt the player when they reach the game
/// window's hitbox; the cannon's shots (positive speed) hit the boss sprite.
/// </summary>
public class BossProjectile : MonoBehaviour
{
    public float speed = 30f;

    void Update()
    {
        transform.Translate(0f, speed * Time.deltaTime, 0f);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        BossSprite boss = FindObjectOfType<BossSprite>();
        if (!boss)
            return;

        if (speed < 0 && other.gameObject == boss.windowHitbox)
        {
            FindObjectOfType<PlayerController>().ApplyDamage(1);
            Destroy(gameObject);
        }
        else if (speed > 0 && other.gameObject == boss.sprite)
        {
            boss.Hit();
            Destroy(gameObject);
        }
    }
}
