/*
 * Turns a group of child danger zones on or off, either all at once or one after another with
 * delays. Awake gathers every TimedAnimTwoStates below this object and hides them immediately.
 * Show and Hide first stop any staggered sequence still running, so only one coroutine drives the
 * zones at a time. They then either set every zone directly or start ShowDangerWithDelays. When
 * HideTime is positive, a staggered pass ends by hiding every zone at once after that wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FinalBossDangerZones : MonoBehaviour
{
    public TimedAnimTwoStates[] DangerZones;
    public float InitialDelay=0.1f;
    public float DelayBetweenShownObjects=0.1f;
    public float HideTime;
    public GameObject ShowObjectWhenEnabled;
    private void Awake()
    {
        DangerZones = GetComponentsInChildren<TimedAnimTwoStates>();
        Hide(true);
    }
    /// <summary>
    /// Handle of the staggered sequence that is running, kept so a later Show or Hide can stop it;
    /// it is null when none runs.
    /// </summary>
    IEnumerator coroutineShow;
    public void Hide(bool immediate =false)
    {
        if (DangerZones == null)
        {
            return;
        }
        if (coroutineShow!=null)
        {
            StopCoroutine(coroutineShow);
            coroutineShow = null;
        }
        if (immediate)
        {

                for (int j = 0; j < DangerZones.Length; j++)
                {
                    DangerZones[j].VisibleForEnergy = false;
                }
           
        }
        else
        {
            coroutineShow=ShowDangerWithDelays(false);
            StartCoroutine(coroutineShow);
        }

    }
    public void Show(bool immediate = false)
    {
        if (DangerZones == null)
        {
            return;
        }
        // Show activates this extra object, but Hide never touches it.
        if (ShowObjectWhenEnabled!=null)
        {
            ShowObjectWhenEnabled.SetActive(true);
        }
        if (coroutineShow!=null)
            {
            StopCoroutine(coroutineShow);
            coroutineShow = null;
            }
        if (immediate)
        {

            for (int j = 0; j < DangerZones.Length; j++)
            {
                DangerZones[j].VisibleForEnergy = true;
            }

        }
        else
        {
            coroutineShow=ShowDangerWithDelays(true);
            StartCoroutine(coroutineShow);
        }

    }
    public IEnumerator ShowDangerWithDelays(bool show)
    {
        yield return new WaitForSeconds(InitialDelay);
        // Example: with the default delays of 0.1 s and four zones, the zones change at 0.1, 0.2,
        // 0.3 and 0.4 s after the call.
        for (int i = 0; i < DangerZones.Length; i++)
        {
            DangerZones[i].VisibleForEnergy = show;
            yield return new WaitForSeconds(DelayBetweenShownObjects);
        }
        if (HideTime > 0)
        {
            yield return new WaitForSeconds(HideTime);
            // Hide(true) also clears coroutineShow while it switches every zone off.
            Hide(true);
        }
        coroutineShow = null;
    }

}
