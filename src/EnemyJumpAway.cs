/*
 * Launches an enemy with an upward and backward impulse when Jump is called, optionally moves it
 * to another layer, and schedules its destruction. InitJump starts a cooldown that FixedUpdate
 * counts down. The remaining time is public, so other code can wait for it to run out.
 */
using UnityEngine;

public class EnemyJumpAway : MonoBehaviour
{
    public EnemyEnvInteraction Enemy;
    public float JumpForce = 200;
    public float DashForce = 100;
    public bool SetToFrontLayer = true;
    public float TimeToDestroy;
    public float CanJumpAgainDelay = 1.0f;
    /// <summary>
    /// Counts down in fixed steps and can end slightly below zero, so callers should test for &lt;=
    /// 0 rather than == 0.
    /// </summary>
    public float CanJumpAgainActualDelay;

    private void FixedUpdate()
    {
        if(CanJumpAgainActualDelay > 0)
        {
            CanJumpAgainActualDelay -= Time.fixedDeltaTime;
        }
    }

    public void InitJump()
    {
        CanJumpAgainActualDelay = CanJumpAgainDelay;
    }

    public void Jump()
    {
        var rb = Enemy.GetComponent<Rigidbody2D>();
        // The impulse goes up by JumpForce and sideways against the enemy's facing. For example, a
        // localScale.x of 2 gives sign 1, so the dash pushes left by DashForce.
        rb.AddForce(Vector2.up * JumpForce - Vector2.right * Mathf.Sign(rb.transform.localScale.x) * DashForce, ForceMode2D.Impulse);

        if (SetToFrontLayer)
        {
            Enemy.gameObject.layer = 1;
            gameObject.layer = 0;
            foreach (Transform childObj in transform)
            {
                childObj.gameObject.layer = 0;
            }
        }

        // A negative TimeToDestroy keeps the enemy. Zero destroys it at the end of the current
        // frame.
        if (TimeToDestroy >= 0)
        {
            Destroy(Enemy.gameObject, TimeToDestroy);
        }
    }
}
