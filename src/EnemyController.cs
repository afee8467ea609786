/*
 * Controls an enemy built on KinematicObject. Update advances a clock and, while think is set,
 * runs a state machine: it patrols on a timed cycle, chases once the player is in front and within
 * sightDistance, and attacks on a timer while close and in front. The state sets move, and
 * ComputeVelocity turns that into targetVelocity and sprite facing. Damage, crushing and death are
 * handled here, and the GameObject is destroyed only in DeathAnimEnd.
 */
using UnityEngine;
using System.Collections;

public class EnemyController : KinematicObject
{
	public float maxSpeed = 7;
	public float attackDelay = 2f;
    public int health = 1;

    internal Animator animator;
    internal Collider2D collider2d;
    internal AudioSource audioSource;
    internal SpriteRenderer spriteRenderer;

    internal GameObject serge;
    public Vector2 move;

    public Transform DeathFx;
    public GameObject fireball;

    public GameObject exclamationBox;

    public AudioClip lightHitClip;
    public AudioClip deathClip;

    public bool hit = false;
    public bool dead = false;

	public bool think = false;
	
	/* Set to "true" in the scenario to make it idle */
	public bool immobile = false;

	public float sightDistance = 20f;

	public float attackDistance = 1f;
	
	/// <summary>
	/// Think only moves between Chasing and Attacking once it leaves Patrolling.
	/// </summary>
	public State state = State.Patrolling;

	public enum State
	{
		Idle,
		Patrolling,
		Chasing,
		Attacking
	}

	public enum Emotion
	{
		Neutral,
		Surprised
	}
	
	float time;
	
	float attackTimer; /* count for timing the next attack */

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        collider2d = GetComponent<Collider2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
    }

    protected override void Start ()
    {
        base.Start();
        serge = GameObject.Find("Player"); /* Find the player character */
        // Starting at attackDelay makes the first attack wait a full delay, counted down from the
        // first chasing frame.
        attackTimer = attackDelay;
    }

    protected override void Update ()
    {
		time += Time.deltaTime;
        base.Update();
		
		if (think == true)
		{
			Think();
		}
    }
	
	float SergeDistance()
	{
		return Vector3.Distance(transform.position, serge.transform.position);
	}
	
	bool SergeInFront()
	{
		// flipX true means facing right, so the player is in front when on the side the sprite
		// faces and within 2 units vertically.
		return (transform.position.x < serge.transform.position.x == GetComponent<SpriteRenderer>().flipX) && (Mathf.Abs(serge.transform.position.y - transform.position.y) < 2f);
	}
	
	bool SergeInSight()
	{ /* ne prend pas en compte les obstacles (seulement la distance + la position) */
		float d = SergeDistance();
		RaycastHit2D x = Physics2D.Raycast(transform.position,
										   serge.transform.position - transform.position);
		
		Debug.DrawRay(transform.position, serge.transform.position - transform.position);
		return SergeInFront() && (d < sightDistance);
	}
	
	void MoveTowardsSerge()
	{
		// Inside a 2-unit horizontal gap move.x keeps its previous value; e.g. enemy at x 0 and
		// player at x 5 give 0.75 to the right.
		if (transform.position.x - serge.transform.position.x < -2f)
		{
			move.x = 0.75f;
		}
		else if (transform.position.x - serge.transform.position.x > 2f)
		{
			move.x = -0.75f;
		}
	}
	
	void Attack()
	{
		animator.SetTrigger("Attack");
	}

void MeleeHit()
	{
		// Deals 1 damage only if the player is still within attackDistance when this runs.
		if (SergeDistance() < attackDistance)
			serge.GetComponent<PlayerController>().ApplyDamage(1);
	}

	void MagicCast()
	{
		// Facing right, the fireball spawns 1 unit right with its Fireball speed negated;
		// otherwise it spawns 1 unit left unchanged.
		if (spriteRenderer.flipX)
		{
			var f = Instantiate(fireball, transform.position + 1f * Vector3.right, Quaternion.identity).GetComponent<Fireball>();
			f.speed *= -1f;
		}
		else
			Instantiate(fireball, transform.position + -1f * Vector3.right, Quaternion.identity);
	}
	
	void Think() /* AI */
	{
		switch (state)
		{			
			case State.Idle:
				break;
				
			case State.Patrolling:
				// Example: time in (0,4] gives phase 1 (stop), (4,8] phase 2 (left), (8,12] phase
				// 3 (stop), (12,16] phase 0 (right), a 16-second cycle; time counts from the first
				// Update, not from when think was set.
				int phase = Mathf.CeilToInt(time / 4f) % 4;

				if (immobile == false)
				{
					if (phase == 0)
						move.x = 0.5f;
					else if (phase == 1)
						move.x = 0;
					else if (phase == 2)
						move.x = -0.5f;
					else if (phase == 3)
						move.x = 0;
				}
				else
					move.x = 0;

				if (SergeInSight())
				{
					SetEmotion(Emotion.Surprised);
					state = State.Chasing;
				}

				break;
				
			case State.Chasing:
				// The timer also runs down while chasing, so an attack can fire on the first
				// Attacking frame.
				attackTimer = attackTimer - Time.deltaTime;
				
				if (immobile == false)
					MoveTowardsSerge(); /* Serge too far... chase him! */
	
				if (SergeDistance() < attackDistance && SergeInFront())
				{
					state = State.Attacking;
				}
				break;
			
			case State.Attacking:
				attackTimer = attackTimer - Time.deltaTime;
				move.x = 0;
				
				if (attackTimer <= 0f)
				{
					Attack();
					attackTimer = attackDelay;
				}

				if (SergeDistance() >= attackDistance || !SergeInFront())
				{
					state = State.Chasing;
				}
				break;
		}
	}

	void DeathAnimEnd(string message)
	{
		Debug.Log("End of le dead");
		Destroy(gameObject);
	}

	public void SetEmotion(Emotion em)
	{
		if (em == Emotion.Surprised)
		{
			exclamationBox.SetActive(true);
			StartCoroutine(ShakeExclamation());
		}
		else if (em == Emotion.Neutral)
		{
			exclamationBox.SetActive(false);
		}
	}

	public void Die()
	{
        dead = true;
        if (deathClip && audioSource)
        {
            audioSource.clip = deathClip;
            audioSource.Play();
        }

        Debug.Log("Ouch!");
        animator.SetBool("dead", true);
        Instantiate(DeathFx, transform.position, transform.rotation);
	}

    public void ApplyDamage(int hp)
    {
        hit = true;
        // Non-positive damage only plays the light hit sound and leaves health unchanged; hit is
        // set either way.
        if (hp <= 0)
        {
            audioSource.clip = lightHitClip;
            audioSource.Play();
            return;
        }
		
		health -= hp;
        // A dead enemy dies only once.
        if (dead)
            return;
        // Example: health 3 and hp 1 leave 2 and trigger Hurt; health 1 and hp 1 reach 0 and call
        // Die.
        if (health <= 0)
            Die();
        else
            animator.SetTrigger("Hurt");
    }

    public void EnableAttack()
    {
        StartCoroutine(AttackLoop());
    }

    IEnumerator AttackLoop()
    {
        // Runs until the object is destroyed; each EnableAttack call starts another loop and so
        // another fireball stream.
        while (true)
        {
            Instantiate(fireball, transform.position + -1f * Vector3.right, Quaternion.identity);
            yield return new WaitForSeconds(attackDelay);
        }
    }

    void Crush(PlayerController player)
    {
        if (dead)
            return;
        
        player.BounceOffEnemy();
        Die();
    }

    protected override void ComputeVelocity()
    {
        // Between -shellRadius and shellRadius the facing is left unchanged.
        if (move.x < -shellRadius) /* small margin of error to prevent flicking */
            spriteRenderer.flipX = false;
        else if (move.x > shellRadius)
            spriteRenderer.flipX = true;

        animator.SetBool("grounded", IsGrounded);
        // Example: a horizontal speed of 3.5 with maxSpeed 7 gives 0.5.
        animator.SetFloat("velocityX", Mathf.Abs(velocity.x) / maxSpeed);

        targetVelocity = move * maxSpeed;
    }

    IEnumerator ShakeExclamation()
    {
        Vector3 base_pos = exclamationBox.transform.localPosition;

        /* play exclamation sound */
        float counter = 0f;
        
        if (exclamationBox.GetComponent<AudioSource>())
            exclamationBox.GetComponent<AudioSource>().Play();

        while (true)
        {
            counter += Time.deltaTime;

            if (counter >= 1f)
                break;

            // Damped horizontal wobble: amplitude 0.5·e^(-6t) falls to about 0.025 after half a
            // second.
            exclamationBox.transform.localPosition = base_pos + new Vector3(
                0.5f * Mathf.Sin(64f * counter) * Mathf.Exp(-6f * counter),
                0f,
                0f
            );
            yield return null;
        }
        
        // Hides the box after one second.
        SetEmotion(Emotion.Neutral);
    }

}
