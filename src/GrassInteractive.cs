using UnityEngine;

public class GrassInteractive : MonoBehaviour
{
    public Animator GrassAnimator;
    public float BendReturnSpeed = 1;
    public float BendSpeed = 5;
    float InteractionBend;
    float LastDirection;
    /// <summary>
    /// Counts the non-trigger colliders currently inside. The most recent entry sets the bend
    /// direction.
    /// </summary>
    int InContact;
    public int PhaseShiftIndex;

    public float SpringSpeed = 0.2f;
    public float SpringSpeedRandomFactor = 0.05f;
    public float SpringFrequency = 1f;
    public float SpringIntensity = 0.75f;
    float Spring;

    public float WindStrengthMin = 0.5f;
    public float WindStrengthMax = 1.0f;
    float WindStrength;
    public float OutputRadiusMin = 100;
    public float OutputRadiusMax = 300;
    float OutputRadius;

    public GrassWind GrassWindScript;

    void Start()
    {
        InteractionBend = 0;
        LastDirection = 1;
        Spring = 0;
        // The random offset is added once to the public field. For example, 0.2 ± 0.05 gives each
        // instance a fixed speed between 0.15 and 0.25.
        SpringSpeed += Random.Range(-SpringSpeedRandomFactor, SpringSpeedRandomFactor);
        WindStrength = Random.Range(WindStrengthMin, WindStrengthMax);
        OutputRadius = Random.Range(OutputRadiusMin, OutputRadiusMax);
    }

    void FixedUpdate()
    {
        if (InContact <= 0)
        {
            Spring -= SpringSpeed * Time.fixedDeltaTime;
            Spring = Mathf.Clamp(Spring, 0, 1);
            InteractionBend -= BendReturnSpeed * Time.fixedDeltaTime;
        }
        else
        {
            Spring = 0;
            InteractionBend += BendSpeed * Time.fixedDeltaTime;
        }
        InteractionBend = Mathf.Clamp(InteractionBend, 0, 1);

        // 0.5 is the rest value, and a full bend reaches 0 or 1 depending on LastDirection. For
        // example, bend 0.6 with direction -1 gives 0.2.
        float phase = 0.5f + InteractionBend / 2.0f * LastDirection;

        // Spring decays from 1 to 0, fading the oscillation into the bend value. With Spring 1,
        // frequency 1, direction 1 and intensity 0.75, the phase is cos(2π) * 0.75 + 0.5 = 1.25
        // before the final clamp.
        phase = Mathf.Lerp(phase, Mathf.Cos(Spring * SpringFrequency * 2 * Mathf.PI) * LastDirection * SpringIntensity + 0.5f, Spring);
        
        if (GrassWindScript != null)
        {
            // The wind is weighted by whatever the spring intensity leaves over. The default 0.75
            // scales the wind by 0.25.
            float intensity = 1 - SpringIntensity;
            phase += GrassWindScript.GetPhase(transform.position, WindStrength, OutputRadius, PhaseShiftIndex) * intensity;
        }

        phase = Mathf.Clamp(phase, 0, 1);

        GrassAnimator.SetFloat("State", phase);
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.isTrigger)
        {
            return;
        }
        // Gives +1 when the body is left of the grass and -1 when it is right of it.
        LastDirection = Mathf.Sign(transform.position.x - col.transform.position.x);
        Helper.Log("Grass exit parent: " + col.gameObject.name);
        InContact++;
    }

    void OnTriggerExit2D(Collider2D col)
    {
        if (col.isTrigger)
        {
            return;
        }
        InContact--;
        // The last body's release starts the spring-back oscillation at full strength.
        if (InContact <= 0)
        {
            InContact = 0;
            Spring = 1.0f;
        }
    }
}
