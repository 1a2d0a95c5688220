/*
 * Drives an Animator float each frame from a TriggerEnter's elapsed time, as an on/off value in
 * Switch mode or as a ramp from MinValue to MaxValue in Time mode.
 */
using UnityEngine;

public class AnimatorTriggerControl : MonoBehaviour
{
    public enum ControlType { Switch, Time };
    public ControlType Behaviour;
    public TriggerEnter Trigger;
    public Animator AnimToControl;
    public string AnimatorPropertyName = "Speed";
    public float MaxValue = 1;
    public float MinValue;

    private void SetProp(float value)
    {
        AnimToControl.SetFloat(AnimatorPropertyName, value);
    }

    void Update()
    {
        if (AnimToControl == null)
        {
            return;
        }
        // Without a Trigger the parameter stays at 1.
        float mainValue = 1;
        if (Trigger != null)
        {
            switch (Behaviour)
            {
                case ControlType.Switch:
                    // Only a time strictly between 0 and the timeout gives 1; exactly 0 gives 0.
                    if (Trigger.ActualTime > 0 && Trigger.ActualTime < Trigger.TriggerTimeOut)
                    {
                        mainValue = 1;
                    }
                    else
                    {
                        mainValue = 0;
                    }
                    break;
                case ControlType.Time:
                    if (Trigger.ActualTime < Trigger.TriggerTimeOut)
                    {
                        // Example: MinValue 0, MaxValue 1, timeout 2 and ActualTime 0.5 give 0.25.
                        mainValue = Mathf.Lerp(MinValue, MaxValue, Trigger.ActualTime / Trigger.TriggerTimeOut);
                    }
                    else
                    {
                        // At or past the timeout the value drops to 0 rather than holding
                        // MaxValue.
                        mainValue = 0;
                    }
                    break;
            }
        }
        SetProp(mainValue);
    }
}
