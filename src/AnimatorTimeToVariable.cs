using UnityEngine;

//Script used to set Animator variable value after time
//It is used for charge charge shoot animation for example,
//to simalate trigger push timeout
public class AnimatorTimeToVariable : MonoBehaviour
{
    public Animator AnimatorToSet;
    public string AnimFloatName;
    public float TimeToLaunch;
    public GameObject LaunchedObject;
    public TriggerContactUniversal TriggerToCheckBeforeLaunch;
    private float ActualTime;

    void OnEnable()
    {
        ActualTime = 0;
    }

    void Update()
    {
        if (AnimatorToSet != null)
        {
            // Runs 0 to 1 over TimeToLaunch, read before this frame's time is added. It can pass 1
            // while waiting for contact.
            AnimatorToSet.SetFloat(AnimFloatName, ActualTime / TimeToLaunch);
        }

        ActualTime += Time.deltaTime;
        if (ActualTime >= TimeToLaunch)
        {
            // After the time is up it keeps waiting for trigger contact, then launches and
            // disables itself, so it fires once per enable.
            if (TriggerToCheckBeforeLaunch == null || TriggerToCheckBeforeLaunch.InContact > 0)
            {
                if (LaunchedObject != null)
                {
                    LaunchedObject.SetActive(true);
                }
                this.enabled = false;
            }
        }
    }
}
