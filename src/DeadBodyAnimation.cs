/*
 * A ragdoll death body: Explode turns off its animator, pushes every rigidbody away from the blast
 * position and schedules the object's destruction. FixedUpdate limits spin and speed so the pieces
 * do not fly off too fast.
 */
using UnityEngine;

public class DeadBodyAnimation : MonoBehaviour
{
    public Rigidbody2D[] RigidBodies;
    public Animator RbAnimator;
    public Transform ExplosionPosition;
    public GameObject HitByContactParticle;

    public AudioSource[] DeadSounds;

    /// <summary>
    /// Turns the hit particle on or off.
    /// </summary>
    public void HitByContact(bool showHit) {
        HitByContactParticle.SetActive(showHit);
    }

    public void Explode(Vector3 pos, float destroyTime)
    {
        MusicJukebox.Get().PlaySound(DeadSounds, transform.position);
        
        Destroy(gameObject, destroyTime);
        
        // Turns off the animator so it stops driving the body parts and the physics forces take
        // over.
        RbAnimator.enabled = false;
        for (int i = 0; i < RigidBodies.Length; i++)
        {
            // Each force point is jittered by up to 0.5 units and raised by 16, which gives an
            // upward push and some spin. A body at (10, 0) blasted from the origin is pushed at
            // about (10, 16) with force (300, 480).
            Vector3 pivot = RigidBodies[i].transform.position;
            pivot.x += UnityEngine.Random.Range(-0.5f, 0.5f);
            pivot.y += UnityEngine.Random.Range(-0.5f, 0.5f);
            pivot.y += 16f;
            RigidBodies[i].AddForceAtPosition((pivot - pos) * 30, pivot);
        }
    }

    /// <summary>
    /// Caps spin at 400 in either direction and speed at 150, keeping the direction of travel.
    /// </summary>
    void FixedUpdate()
    {
        for (int i = 0; i < RigidBodies.Length; i++)
        {
            if (RigidBodies[i].angularVelocity > 400f) {
                RigidBodies[i].angularVelocity = 400f;
            } else if (RigidBodies[i].angularVelocity < -400f) {
                RigidBodies[i].angularVelocity = -400f;
            }
            
            if (RigidBodies[i].velocity.magnitude>150f) {
                RigidBodies[i].velocity = RigidBodies[i].velocity.normalized*150f;
            }
        }
    }
}
