/*
 * Cycles an Animator float from 0 to 1 every LoopTime seconds, restarting from RelativeTimeShift
 * each time the component is enabled.
 */
using UnityEngine;

public class AnimatorVariableLoop : MonoBehaviour
{
    public Animator AnimatorToSet;
    public string AnimFloatName = "Phase";
    public float LoopTime = 1;
    public float RelativeTimeShift = 0;
    private float ActualTime;

    void OnEnable()
    {
        ActualTime = RelativeTimeShift;
    }

    void Update()
    {
        if (AnimatorToSet == null)
        {
            return;
        }

        ActualTime += Time.deltaTime / LoopTime;
        if (ActualTime > 1)
        {
            // Subtracting one keeps the overshoot, so 1.03 becomes 0.03.
            ActualTime--;
        }
        AnimatorToSet.SetFloat(AnimFloatName, ActualTime);
    }
}
