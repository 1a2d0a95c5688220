/*
 * Tracks a lever's on/off state and drives its animator. SwitchLever flips the state and plays the
 * moving transition. SetLever sets the state directly and jumps to the matching resting pose.
 */
using UnityEngine;
using UnityEngine.Events;

public class LeverController : MonoBehaviour
{
    public bool IsActive = true;
    public bool ActualSwitch = false;

    public Animator LeverAnimator;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void ShowAnimation(bool show)
    {
        // true fires "SwitchOn"/"SwitchOff" for an animated flip; false fires "On"/"Off" for the
        // resting pose.
        if (show)
        {
            if (ActualSwitch)
            {
                LeverAnimator.SetTrigger("SwitchOn");
            }
            else
            {
                LeverAnimator.SetTrigger("SwitchOff");
            }
        }
        else
        {
            if (ActualSwitch)
            {
                LeverAnimator.SetTrigger("On");
            }
            else
            {
                LeverAnimator.SetTrigger("Off");
            }
        }
    }

    public void SwitchLever()
    {
        ActualSwitch = !ActualSwitch;
        ShowAnimation(true);
    }

    public void SetLever(bool state)
    {
        ActualSwitch = state;
        ShowAnimation(false);
    }

}
