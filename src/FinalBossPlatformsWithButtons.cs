/*
 * Moves a platform by activating one of two MoveToPosition objects, one to hide it and one to show
 * it, and reports a pressed button when the trigger's state is 1.
 */
using UnityEngine;

public class FinalBossPlatformsWithButtons : MonoBehaviour
{
    public MoveToPosition HideScript;
    public MoveToPosition ShowScript;
    public TriggerOutput ButtonTrigger;
    public void Hide()
    {
        HideScript.gameObject.SetActive(true);
    }
    public void Show()
    {
        ShowScript.gameObject.SetActive(true);
    }
    public bool IsButtonPressed()
    {
        if (ButtonTrigger.TriggerState==1)
        {
            return (true);
        }
        return (false);
    }
}
