using UnityEngine;

/// <summary>
/// Moves a kinematic body with its own velocity: gravity is added every physics step, x follows
/// targetVelocity, and the body stops at solid (non-trigger) colliders. Standing on one makes it
/// grounded. While the body is dynamic or not simulated, the physics engine (or nothing) moves it.
/// </summary>
public class KinematicObject : MonoBehaviour
{
    public float gravityModifier = 1f;
    public float minGroundNormalY = 0.65f;
    public Vector2 velocity;

    public bool IsGrounded { get; private set; }

    protected Vector2 targetVelocity;
    protected Rigidbody2D body;
    /// <summary>
    /// The solid collider stood on after the last physics step.
    /// </summary>
    protected Collider2D ground;
    protected const float minMoveDistance = 0.001f;
    protected const float shellRadius = 0.01f;

    RaycastHit2D[] hitBuffer = new RaycastHit2D[16];

    protected virtual void OnEnable()
    {
        body = GetComponent<Rigidbody2D>();
        body.isKinematic = true;
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
        targetVelocity = Vector2.zero;
        ComputeVelocity();
    }

    protected virtual void ComputeVelocity()
    {
    }

    protected virtual void FixedUpdate()
    {
        if (!body.isKinematic || !body.simulated)
            return;

        velocity += gravityModifier * Physics2D.gravity * Time.deltaTime;
        velocity.x = targetVelocity.x;

        IsGrounded = false;
        ground = null;
        Vector2 deltaPosition = velocity * Time.deltaTime;
        PerformMovement(new Vector2(deltaPosition.x, 0), false);
        PerformMovement(new Vector2(0, deltaPosition.y), true);
    }

    void PerformMovement(Vector2 move, bool yMovement)
    {
        float distance = move.magnitude;
        if (distance < minMoveDistance)
            return;

        int count = body.Cast(move, hitBuffer, distance + shellRadius);
        for (int i = 0; i < count; i++)
        {
            Vector2 normal = hitBuffer[i].normal;
            if (yMovement && normal.y > minGroundNormalY)
            {
                IsGrounded = true;
                ground = hitBuffer[i].collider;
            }
            // A hit along y, floor or ceiling, stops the vertical speed.
            if (yMovement)
                velocity.y = 0;
            distance = Mathf.Min(distance, hitBuffer[i].distance - shellRadius);
        }
        transform.position += (Vector3)(move.normalized * Mathf.Max(distance, 0));
    }
}
