/*
 * Turns off emission on this object's ParticleSystem once the linked DestructibleProp's
 * ActualLives drops to zero or below; without a ParticleSystem on the same object it does nothing.
 */
using UnityEngine;

public class ParticleEmissionOnDestructibleProp : MonoBehaviour {

    public DestructibleProp DestructiblePropObject;

    ParticleSystem PS;

    //---------------------------------------------
    //  Voids.

    private void Awake() {
        PS = GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        if (PS == null)
            return;

        if (DestructiblePropObject.ActualLives <= 0) {
            var em = PS.emission;
            em.enabled = false;
        }
    }

}
