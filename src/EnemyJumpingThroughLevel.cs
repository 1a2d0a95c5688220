using UnityEngine;

public class EnemyJumpingThroughLevel : MonoBehaviour
{
    public float StabilizeTime = 0.2f;
    public float LimitVelocityToStabilize = 0.1f;
    public float HorizontalSpeed = 10;

    private float ActualStabilizeTime;
    public Rigidbody2D RB;
    public Vector2 ActualVelocity;

    private void Start()
    {
    }

    private void FixedUpdate()
    {
        if (RB == null)
        {
            return;
        }

        var vel = RB.velocity;
        ActualVelocity = RB.velocity;
        // Zero horizontal velocity counts as moving left, so a stopped body starts moving at
        // -HorizontalSpeed.
        if (vel.x > 0)
        {
            vel.x = HorizontalSpeed;
        }
        else
        {
            vel.x = -HorizontalSpeed;
        }
        if (Mathf.Abs(vel.y) < LimitVelocityToStabilize)
        {
            ActualStabilizeTime += Time.fixedDeltaTime;

            // With the defaults, vel.y is zeroed after roughly 0.2 s of consecutive near-still
            // steps. Any larger vertical speed resets the timer.
            if (ActualStabilizeTime >= StabilizeTime)
            {
                vel.y = 0;
                ActualStabilizeTime = 0;
            }
        }
        else
        {
            ActualStabilizeTime = 0;
        }

        RB.velocity = vel;
    }
}
