using UnityEngine;

public class FadeScreen : MonoBehaviour
{
    bool IsShown;
    public Animator FadeScreenAnimator;
    public GameObject FadeCentral;
    Transform Where;

    private void LateUpdate()
    {
        if (Where != null)
        {
            var where = Where.position;
            where.z = 0;
            transform.position = where;
        }

        var wheres = Camera.main.transform.position;
        wheres.z = 0;
        FadeCentral.transform.position = wheres;
    }

    public bool Fading()
    {
        return IsShown;
    }

    public void Show(bool fade, Transform where, bool immediate = false)
    {
        // A request that matches the current state returns early, so it fires no trigger and
        // doesn't change the followed transform.
        if (IsShown == fade)
        {
            return;
        }


        var wheres = where.position;
        wheres.z = 0;
        transform.position = wheres;
        Where = where;

        // immediate selects a separate pair of triggers, Shown and Hidden, instead of Show and
        // Hide.
        if (immediate)
        {
            if (fade)
            {
                FadeScreenAnimator.SetTrigger("Shown");
            }
            else
            {
                FadeScreenAnimator.SetTrigger("Hidden");
            }
        }
        else
        {
            if (fade)
            {
                FadeScreenAnimator.SetTrigger("Show");
            }
            else
            {
                FadeScreenAnimator.SetTrigger("Hide");
            }
        }

        IsShown = fade;
    }
}
