/*
 * Makes an enemy hurt the player and props through its triggers. Entering a moving-ground or
 * destructible collider can damage a DestructibleProp and, with CollidingWithProps, blow up this
 * enemy's object. Staying in contact with a solid player collider kills the player in robot form,
 * destroys the ship in rocket form or kills the energy form, while non-energy player debris can
 * damage props. Hit sounds are collected into WasHit and played at most once per frame in
 * LateUpdate.
 */
using UnityEngine;

using static PlayerStates;

public class EnemyContact : MonoBehaviour
{
    public bool KillingRobot = true;
    public bool KillingEnergy = false;
    public bool DestroyingProps = false;
    public bool CollidingWithProps = false;
    /// <summary>
    /// Passed to DestructibleProp.RemoveLives, where -1 destroys the prop in one hit.
    /// </summary>
    public float Damage = -1;
    public Kill EnemyKillType = Kill.Contact;
    public AudioSource[] HitSounds;


    public Animator KillingAnimator;
    public TriggerEnterExitAnim KillingTriggerEnterExit;

    public GameObject DestroyObjectAfterHit;

    public GameObject ExplosionPrefab;
    public float ExplosionTime = 5;
    public bool ExplodingWithPlayer = false;

    /// <summary>
    /// Set when a prop hit destroyed the prop, possibly from several triggers in one frame, and
    /// cleared once LateUpdate has played the sound.
    /// </summary>
    private bool WasHit = false;

    private void LateUpdate()
    {
        if(WasHit)
        {
            MusicJukebox.Get().PlaySound(HitSounds, this.transform.position);
        }

        WasHit = false;
    }

    public void HitDestructible(GameObject go)
    {
        DestructibleProp DestructibleScipt = go.GetComponent<DestructibleProp>();
        if (DestructibleScipt != null)
        {
            // The |= keeps the flag set if another hit in the same frame already set it.
            WasHit |= DestructibleScipt.RemoveLives(transform.position, Damage);

            // Once a prop is touched, DestroyObjectAfterHit is destroyed whether or not the hit
            // did damage, with an optional explosion.
            if (DestroyObjectAfterHit != null)
            {
                Destroy(this.DestroyObjectAfterHit);

                if (this.ExplosionPrefab != null)
                {
                    GameObject OBJ = Instantiate(this.ExplosionPrefab, this.transform.position, Quaternion.identity, Player.Get().LevelDefinitionScript.transform);
                    Destroy(OBJ, this.ExplosionTime);
                }
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.layer == (int)PhysicsLayer.MOVINGGROUND || col.gameObject.layer == (int)PhysicsLayer.DESTRUCTIBLES)
        {
            if (DestroyingProps && col.gameObject != null)
            {
                this.HitDestructible(col.gameObject);
            }
        }

        // This block is separate from the damage check above, so one entry can both damage the
        // prop and make this enemy explode on it.
        if (col.gameObject.layer == (int)PhysicsLayer.MOVINGGROUND || col.gameObject.layer == (int)PhysicsLayer.DESTRUCTIBLES)
        {
            if (CollidingWithProps)
            {
                if (this.ExplosionPrefab != null)
                {
                    GameObject OBJ = Instantiate(this.ExplosionPrefab, this.transform.position, Quaternion.identity, Player.Get().LevelDefinitionScript.transform);
                    Destroy(OBJ, this.ExplosionTime);
                }

                if (DestroyObjectAfterHit != null)
                {
                    Destroy(this.DestroyObjectAfterHit);
                }
            }
        }
    }

    private void ShowKillingAnim()
    {
        if (KillingAnimator != null)
        {
            KillingAnimator.SetTrigger("Kill");
        }
        if (KillingTriggerEnterExit != null)
        {
            KillingTriggerEnterExit.KillingAnim();
        }
    }

    private void OnTriggerStay2D(Collider2D col)
    {
        // Player colliders that are triggers are ignored; only solid ones cause a kill.
        if (col.gameObject.layer == (int)PhysicsLayer.PLAYER && PlayerStates.Instance.ActualForm == Type.Robot && KillingRobot && !col.isTrigger)
        {
            if(ExplodingWithPlayer)
            {
                if (this.ExplosionPrefab != null)
                {
                    GameObject OBJ = Instantiate(this.ExplosionPrefab, this.transform.position, Quaternion.identity, Player.Get().LevelDefinitionScript.transform);
                    Destroy(OBJ, this.ExplosionTime);
                }
                if (DestroyObjectAfterHit != null)
                {
                    Destroy(this.DestroyObjectAfterHit);
                }
            }

            this.ShowKillingAnim();
            Player.Get().KillPlayer(EnemyKillType, this.transform.position);

            return;
        }
        else
        if (col.gameObject.layer == (int)PhysicsLayer.PLAYER && PlayerStates.Instance.ActualForm == Type.Rocket && KillingRobot && !col.isTrigger)
        {
            Debug.Log("Player Ship - OUCH!");
            this.ShowKillingAnim();
            // The ship script is looked up on the parent of the touching collider. It is spared
            // while the player is ProtectedFromDeath, though the kill animation and explosion
            // still play.
            PlayerRocket Rocket = col.gameObject.transform.parent.GetComponent<PlayerRocket>();
            if (Rocket != null && !Player.Get().ProtectedFromDeath)
            {
                Rocket.KillShip();
            }

            if (this.ExplosionPrefab != null)
            {
                GameObject OBJ = Instantiate(this.ExplosionPrefab, this.transform.position, Quaternion.identity, Player.Get().LevelDefinitionScript.transform);
                Destroy(OBJ, this.ExplosionTime);
            }

            if (DestroyObjectAfterHit != null)
            {
                Destroy(this.DestroyObjectAfterHit);
            }

            return;
        }
        else
        if (col.gameObject.layer == (int)PhysicsLayer.PLAYERDEBRIS && col.gameObject.tag == "Energy" && PlayerStates.Instance.ActualForm == Type.Energy && KillingEnergy && !col.isTrigger)
        {
            this.ShowKillingAnim();
            PlayerEnergyForm Energy = col.GetComponent<PlayerEnergyForm>();
            if (Energy != null && !Player.Get().ProtectedFromDeath)
            {
                Energy.KillEnergyForm(EnemyKillType, this.transform.position);
                return;
            }
        }else
        if (col.gameObject.layer == (int)PhysicsLayer.PLAYERDEBRIS && col.gameObject.tag != "Energy" && DestroyingProps && KillingEnergy && !col.isTrigger)
        {
            // With both DestroyingProps and KillingEnergy set, other player debris damages props
            // through HitDestructible and is not killed.
            this.HitDestructible(col.gameObject);
        }
    }
}
