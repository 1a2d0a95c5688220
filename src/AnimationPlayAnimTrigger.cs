/*
 * Fires a named trigger, "Show" by default, on another Animator, and does nothing while none is
 * assigned.
 */
using UnityEngine;

public class AnimationPlayAnimTrigger : MonoBehaviour
{
    public Animator AnimatorWithTrigger;

    public void SetTriggerForAnotherAnimator(string trigger = "Show")
    {
        if (AnimatorWithTrigger == null)
        {
            return;
        }
        AnimatorWithTrigger.SetTrigger(trigger);
    }
}
