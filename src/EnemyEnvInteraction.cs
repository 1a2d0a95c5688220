/*
 * Takes an enemy out of physics while it was spawned overlapping something, by moving it to layer
 * 1. FixedUpdate restores its original layer once the envelope trigger reports no contact.
 * InitSpawn sets that state and hands the spawn delay to ShowWithDelay. JumpAway fires a jump
 * animation and configures the EnemyJumpAway script.
 */
using UnityEngine;

public class EnemyEnvInteraction : MonoBehaviour
{
    public TriggerContactUniversal EnvelopeTrigger;
    public bool SpawnedInContact = false;
    public ShowWithDelay EnemyLogic;
    public GameObject HideLogic;
    public Animator JumpAwayAnimator;
    public string JumpTriggerName = "Jump";
    public EnemyJumpAway JumpScript;
    public TriggerContactUniversal TriggerToCheckWhenJumpingAway;
    public float JumpAwayDestroyTime = 5;
    public float JumpAwayForce = 100;
    public float DashAwayForce = 100;

    /// <summary>
    /// The layer is captured in Awake before any switch, and restored by EnablePhysics(true).
    /// </summary>
    private int InitialLayer;

    // Start is called before the first frame update
    void Awake()
    {
        this.InitialLayer = this.gameObject.layer;
        if (SpawnedInContact == false)
        {
            EnablePhysics(true);
        }
        else
        {
            EnablePhysics(false);
        }
    }

    public void InitSpawn(float delay)
    {
        SpawnedInContact = true;
        EnablePhysics(false);
        if(EnemyLogic != null)
        {
            EnemyLogic.Delay = delay;
        }
    }

    public void JumpAway()
    {
        if(JumpAwayAnimator != null)
        {
            JumpAwayAnimator.SetTrigger(JumpTriggerName);
        }

        if(HideLogic != null)
        {
            HideLogic.SetActive(true);
        }

        JumpScript.SetToFrontLayer = true;
        JumpScript.TimeToDestroy = JumpAwayDestroyTime;
        JumpScript.JumpForce = JumpAwayForce;
        JumpScript.DashForce = DashAwayForce;
    }

    void FixedUpdate()
    {
        if(EnvelopeTrigger.Initialized == false)
        {
            return;
        }

        // Each physics tick the enemy is reparented to whatever the jump-away trigger reports as
        // Parent, so it moves along with that object.
        if(TriggerToCheckWhenJumpingAway.Parent != null)
        {
            this.transform.parent = TriggerToCheckWhenJumpingAway.Parent.transform;
        }


        // Physics is re-enabled only once, on the first tick with no contact; after that
        // SpawnedInContact stays false.
        if (SpawnedInContact && ContactCheck() == false)
        {
            SpawnedInContact = false;
            EnablePhysics(true);
        }
    }

    private void EnablePhysics(bool enable)
    {
        if (enable == false)
        {
            this.gameObject.layer = 1;
        }
        else
        {
            this.gameObject.layer = this.InitialLayer;
        }
    }

    private bool ContactCheck()
    {
        if (EnvelopeTrigger.InContact > 0)
        {
            return true;
        }

        return false;
    }
}
