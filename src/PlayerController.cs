using UnityEngine;

/// <summary>
/// Serge (and the princess): input or scripted movement, jump, spells, health and emotion.
/// </summary>
public class PlayerController : KinematicObject
{
    public float maxSpeed = 7;
    public float jumpTakeOffSpeed = 7;

    public int maxHealth = 3;
    public int health = 3;

    /* With control off, move follows moveCommand (the scripted walks) */
    public bool controlEnabled = true;
    public bool magicEnabled = true;
    /* With control on, move keeps what a script set instead of following the axis */
    public bool noMovementInput = false;
    public bool forceLeft = false;

    public Vector2 move;
    public Vector2 moveCommand;

    public float spellDamageScale = 1f;
    /// <summary>
    /// One prefab per SpellType, each carrying a Fireball.
    /// </summary>
    public GameObject[] spellPrefabs = new GameObject[2];
    public GameObject exclamationBox;

    internal SpriteRenderer spriteRenderer;
    SpellType currentSpell = SpellType.Fireball;
    bool jump;

    public enum Emotion
    {
        Neutral,
        Surprised
    }

    public enum SpellType
    {
        Fireball,
        Thunderbolt
    }

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    protected override void Update()
    {
        if (controlEnabled)
        {
            if (!noMovementInput)
            {
                move.x = Input.GetAxis("Horizontal");
                if (IsGrounded && Input.GetButtonDown("Jump"))
                    jump = true;
            }

            if (magicEnabled && Input.GetButtonDown("Fire1"))
                CastSpell();
        }
        else
        {
            move = moveCommand;
        }

        base.Update();
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // Landing on an enemy from above crushes it.
        if (IsGrounded && ground.GetComponent<EnemyController>())
            ground.gameObject.SendMessage("Crush", this);
    }

    protected override void ComputeVelocity()
    {
        if (jump)
        {
            velocity.y = jumpTakeOffSpeed;
            jump = false;
        }

        if (move.x < -0.01f || forceLeft)
            spriteRenderer.flipX = true;
        else if (move.x > 0.01f)
            spriteRenderer.flipX = false;

        targetVelocity = move * maxSpeed;
    }

    void CastSpell()
    {
        // The spell leaves one unit ahead and flies the way the player faces.
        float direction = spriteRenderer.flipX ? -1f : 1f;
        Fireball spell = Instantiate(spellPrefabs[(int)currentSpell], transform.position + direction * Vector3.right, Quaternion.identity).GetComponent<Fireball>();
        spell.speed = direction * Mathf.Abs(spell.speed);
        spell.damage = (int)(spell.damage * spellDamageScale);
    }

    public void setCurrentSpell(SpellType spell)
    {
        currentSpell = spell;
    }

    public void SetEmotion(Emotion em)
    {
        exclamationBox.SetActive(em == Emotion.Surprised);
    }

    public void ApplyDamage(int hp)
    {
        health = Mathf.Max(health - hp, 0);
        if (health == 0)
            controlEnabled = false;
    }

    public void BounceOffEnemy()
    {
        velocity.y = jumpTakeOffSpeed;
    }
}
