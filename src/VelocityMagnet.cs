/*
 * Bends a Rigidbody2D's path toward the nearest object tagged Magnet and caps its speed. Each
 * Update finds that magnet, and within DistanceLimitForActivatingMagnet turns the velocity
 * direction toward it while keeping the speed. Outside that range, only the cap applies.
 */
using UnityEngine;

public class VelocityMagnet : MonoBehaviour
{
    public float VelocityLimit = 200;
    public float DistanceLimitForActivatingMagnet = 150;
    Vector2 CurrentVelocity = Vector2.zero;
    GameObject[] Magnets;

    Rigidbody2D Rb;
    public float MagnetIntensity = 0.2f;
    // Start is called before the first frame update
    void Start()
    {
        Rb = GetComponent<Rigidbody2D>();
    }

    GameObject GetClosestMagnet()
    {
        GameObject ClosestMagnet = null;
        float MinimalDist = float.PositiveInfinity;

        // The tag search runs on every call, so magnets added or removed at run time are included;
        // with none, null is returned.
        Magnets = GameObject.FindGameObjectsWithTag("Magnet");

        for (int i = 0; i < Magnets.Length; i++)
        {
            Vector2 directionToTarget = Magnets[i].transform.position - transform.position;
            if (directionToTarget.magnitude < MinimalDist)
            {
                MinimalDist = directionToTarget.magnitude;
                ClosestMagnet = Magnets[i];
            }

        }

        return ClosestMagnet;
    }

    // Update is called once per frame
    void Update()
    {
        GameObject Closest = GetClosestMagnet();
        if (Closest != null)
        {
            Vector2 directionToTarget = Closest.transform.position - transform.position;
            if (directionToTarget.magnitude <= DistanceLimitForActivatingMagnet)
            {
                Vector2 directionToTargetNormalized = directionToTarget.normalized;

                Vector2 actualvelocity = Rb.velocity.normalized;
                // The steering weight rises from 0 at the range edge to 1 at the magnet. At half
                // the default 150 range it is 0.5, so with MagnetIntensity 0.2 and a 0.02 s frame
                // the direction moves 0.002 of the way toward the target.
                float LerpingForce = Mathf.Lerp(1, 0, directionToTarget.magnitude / DistanceLimitForActivatingMagnet);
                actualvelocity = Vector2.Lerp(actualvelocity, directionToTargetNormalized, Time.deltaTime * LerpingForce * MagnetIntensity);

                LerpingForce = Mathf.Lerp(0.8f, 1, directionToTarget.magnitude / DistanceLimitForActivatingMagnet);
                actualvelocity = actualvelocity.normalized * Rb.velocity.magnitude;
                // Caps speed so that speed times this frame's deltaTime does not exceed the
                // distance to the magnet; 3 units away at 0.02 s gives at most 150.
                if (actualvelocity.magnitude > directionToTarget.magnitude / Time.deltaTime)
                {
                    actualvelocity = actualvelocity.normalized * directionToTarget.magnitude / Time.deltaTime;
                }

                Rb.velocity = actualvelocity;
            }
        }

        // A VelocityLimit of zero or less turns the cap off.
        if (VelocityLimit > 0)
        {
            if (Rb.velocity.magnitude > VelocityLimit)
            {
                Rb.velocity = Rb.velocity.normalized * VelocityLimit;
            }
        }
    }
}
