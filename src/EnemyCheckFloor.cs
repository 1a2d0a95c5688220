/*
 * Tracks whether an enemy stands on something by the contact count of a trigger, and toggles
 * visuals to match. It shows an impact object on landing, a floored object after DelayAfterContact
 * seconds of contact, and a falling object while airborne and not moving upward.
 */
using UnityEngine;

using static Helper;

public class EnemyCheckFloor : MonoBehaviour
{
    public TriggerContactUniversal Trigger;

    public float DelayAfterContact = 0.1f;
    public bool Floored = true;

    public GameObject ObjectToShowWhenFloored;
    public GameObject ObjectToShowWhenFalling;
    public GameObject ObjectToShowOnImpact;

    public Rigidbody2D VelocityCheckRB;

    private float ActualTime;

    // Update is called once per frame
    private void Update()
    {
        if(Trigger.Initialized == false)
        {
            return;
        }

        if(Trigger.InContact > 0 && Floored == false)
        {
            Floored = true;
            SetActive(ObjectToShowOnImpact, true);
        }

        if(Trigger.InContact <= 0 && Floored == true)
        {
            Floored = false;
        }

        if(Floored)
        {
            ActualTime += Time.deltaTime;
            SetActive(ObjectToShowWhenFalling, false);
            if(ActualTime >= DelayAfterContact)
            {
                SetActive(ObjectToShowWhenFloored, true);
                return;
            }
        }
        else if(VelocityCheckRB == null || VelocityCheckRB.velocity.y <= 0)
        {
            // Reached only when the enemy is not floored and not rising, or has no
            // VelocityCheckRB; while it rises nothing changes, so the visuals and the timer stay
            // as they were.
            ActualTime = 0;
            SetActive(ObjectToShowWhenFloored, false);
            SetActive(ObjectToShowWhenFalling, true);
        }
    }

    public void SetFloored(bool floored)
    {
        Floored = floored;
    }
}
