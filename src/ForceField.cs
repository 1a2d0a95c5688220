using TMPro;
using UnityEngine;

public class ForceField : MonoBehaviour
{
    public enum Impact
    {
        None,
        Floating,
        Zeroing,
        InitialImpuls
    }

    public Vector2 TrampolineStrength;
    public bool Continuous;
    public float VanishStrength;
    public Impact ImpactBehavior;
    public int Priority;

    public GameObject ImpactObject;
    public float ImpactObjectDestroyTime;

    private void OnTriggerEnter2D(Collider2D col)
    {
        // Trigger colliders on the player layer are ignored, so only the player's solid collider
        // counts.
        if (col.gameObject.layer == (int)PhysicsLayer.PLAYER && !col.isTrigger && !Continuous)
        {
            Player.Get().AddForce(TrampolineStrength, VanishStrength, ImpactBehavior, Priority);
        }

        if (ImpactObject != null)
        {
            if (col.gameObject.layer == (int)PhysicsLayer.PLAYER && !col.isTrigger)
            {
                Destroy(Instantiate(ImpactObject, transform), ImpactObjectDestroyTime);
            }
        }
    }

    private void OnTriggerStay2D(Collider2D col)
    {
        if (col.gameObject.layer == (int)PhysicsLayer.PLAYER && !col.isTrigger && Continuous)
        {
            Player.Get().AddForce(TrampolineStrength, VanishStrength, ImpactBehavior, Priority);
        }

    }
}
