using UnityEngine;



/// <summary>
/// Plays Show and Hide on the animator as layer 9 enters and leaves, with ProtectionTime between
/// switches.
/// </summary>
public class TriggerEnterExitAnim : MonoBehaviour
{
    public Animator AnimatorToLaunch;
    bool InContact;
    bool Enable;
    float ActualTime;

    public float ProtectionTime = 0.2f;
    // Start is called before the first frame update
    void Start()
    {
        Enable = false;
        InContact = false;
        ActualTime = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // Countdown to zero; no state change happens until it reaches zero, which debounces rapid
        // enter/exit flicker.
        ActualTime -= Time.deltaTime;
        if (ActualTime < 0)
        {
            ActualTime = 0;
        }
        
        if (!Enable &&                  // Wwe are off
            InContact &&                // we are in contact
            ActualTime == 0)            // we are safe
        {                               
            AnimatorToLaunch.SetTrigger("Show");
            ActualTime = ProtectionTime;

            Enable = true;
        }
        // Checked after the Show block, but ActualTime was just reset there, so both cannot fire
        // in one frame.
        if (Enable &&                   // We are on
            !InContact &&               // we exited contac
            ActualTime == 0)            // we are safe
        {
            AnimatorToLaunch.SetTrigger("Hide");
            ActualTime = ProtectionTime;

            Enable = false;
        }
    }

    public void KillingAnim()
    {
        AnimatorToLaunch.SetTrigger("Kill");
        // Kill also starts the protection window, delaying the next Show or Hide by
        // ProtectionTime.
        ActualTime = ProtectionTime;
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.layer != (int)PhysicsLayer.PLAYER) return;
        
        InContact = true;
    }

    void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.layer != (int)PhysicsLayer.PLAYER) return;

        InContact = false;
    }
}
