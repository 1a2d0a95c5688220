/*
 * When enabled, optionally shows an object, sets an animator trigger and integer parameter, then
 * deactivates itself so re-enabling fires it again.
 */
using UnityEngine;

public class PlayAnimationTrigger : MonoBehaviour
{
    public Animator AnimatorToPlay;
    public string TriggerName;
    public string IntName;
    public int IntValue;
    public GameObject ObjectToShow;
    void OnEnable()
    {
        // Without an animator nothing happens and the object stays active.
        if (AnimatorToPlay == null)
        {
            return;
        }
        
        if (ObjectToShow != null)
        {
            ObjectToShow.SetActive(true);
        }

        if (TriggerName != "")
        {
            AnimatorToPlay.SetTrigger(TriggerName);
        }
        if(IntName!="")
        {
            AnimatorToPlay.SetInteger(IntName, IntValue);
        }

        gameObject.SetActive(false);

    }
}
