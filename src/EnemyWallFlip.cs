using UnityEngine;

public class EnemyWallFlip : MonoBehaviour
{
    public TriggerContactUniversal Trigger;
    public Rigidbody2D RB;
    public bool AllowFlip = true;
    public bool PerformWhileContact;
    public bool ResetVelocity;

    private void FixedUpdate()
    {
        if (!Trigger.Initialized)
        {
            return;
        }

        bool perform = false;

        // PerformWhileContact acts while the count is positive; otherwise the component acts while
        // the count is zero or less. Either way it acts on every fixed step the condition holds,
        // so the scale keeps toggling for as long as it persists.
        if (PerformWhileContact && Trigger.InContact > 0)
        {
            perform = true;
        }
        else if (!PerformWhileContact && Trigger.InContact <= 0)
        {
            perform = true;
        }

        if (perform)
        {
            if (AllowFlip)
            {
                var vec = RB.transform.localScale;
                vec.x = -vec.x;
                RB.transform.localScale = vec;
            }

            if (ResetVelocity)
            {
                var vec = RB.velocity;
                vec.x = 0;
                RB.velocity = vec;
            }
        }
    }
}
