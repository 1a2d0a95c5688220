/*
 * Stores a received value in TriggerState for other components to poll, and turns on up to two
 * objects whose configured value matches. It also fires an animator trigger on every listed
 * animator.
 */
using UnityEngine;


public class TriggerOutput : MonoBehaviour
{
    public Animator[] TriggerAnimator;
    public string[] AnimTriggerNames;

    public int TriggerState;

    public GameObject ObjectToShow;
    public int TriggerValueToShowObject;

    public GameObject ObjectBToShow;
    public int TriggerValueToShowObjectB;

    public void SetTrigger(int newValue)
    {
        if (TriggerValueToShowObject == newValue && ObjectToShow!= null)
        {
            ObjectToShow.SetActive(true);
        }
        if (TriggerValueToShowObjectB == newValue && ObjectBToShow != null)
        {
            ObjectBToShow.SetActive(true);
        }
        TriggerState = newValue;

        for (int a = 0; a< TriggerAnimator.Length; a++)
        {
            // newValue indexes AnimTriggerNames, so it must be within that array's range.
            TriggerAnimator[a].SetTrigger(AnimTriggerNames[newValue]);
        }
    }
}
