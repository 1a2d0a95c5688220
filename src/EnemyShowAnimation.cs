using UnityEngine;

public class EnemyShowAnimation : MonoBehaviour
{
    public string TriggerName = "Show";
    public Animator anim;
    public bool Flip;

    /// <summary>
    /// Fires the trigger once and then turns itself off, so it runs on the first frame after each
    /// activation.
    /// </summary>
    private void Update()
    {
        if (anim != null)
        {
            anim.SetTrigger(TriggerName);
        }

        // Unlike the trigger call, this step uses anim without a null check.
        if (Flip)
        {
            anim.transform.localScale = new Vector2(-anim.transform.localScale.x, anim.transform.localScale.y);
        }
        gameObject.SetActive(false);
    }
}
