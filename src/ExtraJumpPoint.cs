using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExtraJumpPoint : MonoBehaviour
{
    public TriggerOutput JumpingTrigger;
    float ActualTime;
    bool Enabled;
    bool Enabling;
    public Animator SpriteAnimation;

    void Start()
    {
        if (Player.Get().AbilityExtraJump)
        {
            Enabling = false;
            Enabled = true;
            // Enabled is set before the delayed sequence, so the point can be used before its
            // enable animation plays.
            StartCoroutine(StartSequence(2.0f));
        }
        else
        {
            Enabled = false;
        }
    }

    public IEnumerator StartSequence(float delay)
    {
        yield return new WaitForSeconds(delay);

        Enabled = true;
        SpriteAnimation.SetTrigger("Enable");
    }

    public IEnumerator EnableJumpingPoint()
    {
        yield return new WaitForSeconds(0.2f);
        Enabled = true;
        Enabling = false;
        Player.Get().SetExtraJump(false, 0);
    }

    void Update()
    {
        if (!Player.Get().AbilityExtraJump)
        {
            return;
        }

        ActualTime -= Time.deltaTime;

        if (ActualTime > 0)
        {
            Player.Get().SetExtraJump(true, ActualTime);
        }

        if (ActualTime < 0)
        {
            ActualTime = 0;
        }

        // Enabling prevents a second rearm coroutine from starting while the 0.2 s wait is
        // running.
        if (ActualTime == 0 && !Enabled && !Enabling)
        {
            Enabling = true;
            SpriteAnimation.SetTrigger("Enable");
            StartCoroutine(EnableJumpingPoint());
        }
        else if (JumpingTrigger.TriggerState == 1 && Enabled)
        {
            SpriteAnimation.SetTrigger("Enter");
            ActualTime = Player.Get().ExtraJumpEnableTime;
            Enabled = false;
            Player.Get().SetExtraJump(true, ActualTime);
        }
    }
}
