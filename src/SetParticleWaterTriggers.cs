/*
 * At start, passes this object's ParticleSystem to the level definition to set its triggers.
 */
using UnityEngine;

public class SetParticleWaterTriggers : MonoBehaviour
{
    private void Start()
    {
        ParticleSystem ParticlesObject = GetComponent<ParticleSystem>();
        Player.Get().LevelDefinitionScript.SetParticleTriggers(ParticlesObject);
    }
}
