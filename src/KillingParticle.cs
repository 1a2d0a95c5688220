/*
 * Reacts to particle collisions by killing the player in whatever form is active. For the robot
 * form it calls Player.KillPlayer. For the rocket form it uses the PlayerRocket on the hit
 * collider's parent. For the energy form it uses PlayerEnergyForm on an "Energy"-tagged debris
 * body. The robot and energy kills receive EnemyKillType and this emitter's position.
 */
using System.Collections.Generic;
using UnityEngine;

public class KillingParticle : MonoBehaviour
{
    public ParticleSystem PartSystem;
    public List<ParticleCollisionEvent> CollisionEvents;

    public PlayerStates.Kill EnemyKillType = PlayerStates.Kill.Contact;
    public float Damage = -1;

    // Start is called before the first frame update
    void Start()
    {
        PartSystem = GetComponent<ParticleSystem>();
        CollisionEvents = new List<ParticleCollisionEvent>();
    }

    void OnParticleCollision(GameObject other)
    {
        // Objects without a Rigidbody2D are ignored.
        Rigidbody2D col = other.GetComponent<Rigidbody2D>();
        if (col)
        {
            if (col.gameObject.layer == (int)PhysicsLayer.PLAYER && PlayerStates.Instance.ActualForm == PlayerStates.Type.Robot)
            {
                Player.Get().KillPlayer(EnemyKillType, transform.position);
            }
            else if (col.gameObject.layer == (int)PhysicsLayer.PLAYER && PlayerStates.Instance.ActualForm == PlayerStates.Type.Rocket)
            {
                Debug.Log("Player Ship - OUCH!");
                // This needs the hit body to sit under a parent that holds the PlayerRocket.
                col.gameObject.transform.parent.GetComponent<PlayerRocket>().KillShip();
            }
            else if (col.gameObject.layer == (int)PhysicsLayer.PLAYERDEBRIS && col.gameObject.tag == "Energy" && PlayerStates.Instance.ActualForm == PlayerStates.Type.Energy)
            {
                Helper.Log("hit Energy Player");
                col.GetComponent<PlayerEnergyForm>().KillEnergyForm(EnemyKillType, transform.position);
            }
        }
    }
}
