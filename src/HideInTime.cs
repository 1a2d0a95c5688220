/*
 * Each time the object is enabled, it waits HideTime seconds of scaled time, then destroys or
 * deactivates itself. Deactivating stops the coroutine, so re-enabling restarts the wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HideInTime : MonoBehaviour
{
    public float HideTime;
    public bool DestroyInsteadOfHide;

    private void OnEnable()
    {
        StartCoroutine(DelayedHide());
    }

    IEnumerator DelayedHide()
    {
        yield return new WaitForSeconds(HideTime);
        if (DestroyInsteadOfHide)
        {
            Destroy(this.gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
