/*
 * Drives one wind point for all "Grass"-tagged objects. Start links each object's GrassInteractive
 * to this script and gives it a random sine-phase slot. FixedUpdate moves WindPos toward a
 * WindNext target that is re-rolled every UpdateFrequency seconds, and refreshes one sine value
 * per slot. Grass reads its bend through GetPhase, where WindPos's y acts as the wind's strength,
 * so each target varies both where and how hard it blows. Start must run before any GetPhase call,
 * because it allocates WindSinValues.
 */
using System;
using System.Linq;
using UnityEngine;

public class GrassWind : MonoBehaviour
{
    public float UpdateFrequency = 0.2f;
    public float WindSpeed = 1.0f;
    public float RandomIntensity = 100.0f;
    public float OutputWindFrequency = 10.0f;
    public float OutputWindStrength = 0.3f;
    public int WindPhasesCount = 5;
    public float SinPhasesShift = 0.2f;

    public GameObject WindPos;
    public GameObject WindNext;
    public GameObject WindPosMin;
    public GameObject WindPosMax;

    private float ActualFrequency;
    private float ActualSinPhase;

    private float[] WindSinValues;

    // Start is called before the first frame update
    void Start()
    {
        ResetPos();
        ActualFrequency = 0.0f;
        ActualSinPhase = 0.0f;

        GameObject[] grasses = GameObject.FindGameObjectsWithTag("Grass");
        // initialize wind
        WindSinValues = new float[WindPhasesCount];
        foreach (var go in grasses)
        {
            var interactive = go.GetComponent<GrassInteractive>();
            interactive.GrassWindScript = this;
            // The int overload of Range excludes its upper bound, so indices fall in
            // 0..WindPhasesCount-1, which matches the length of WindSinValues.
            interactive.PhaseShiftIndex = UnityEngine.Random.Range(0, WindPhasesCount);
        }
    }

    void ResetPos()
    {
        Vector2 pos = WindPos.transform.position;
        pos.x = WindPosMin.transform.position.x;
        WindPos.transform.position = pos;
    }

    void SetNextPos()
    {
        Vector2 pos = Vector2.zero;
        pos.x = UnityEngine.Random.Range(WindPosMin.transform.position.x, WindPosMax.transform.position.x);
        pos.y = UnityEngine.Random.Range(0, RandomIntensity);
        WindNext.transform.position = pos;
    }

    void FixedUpdate()
    {
        // frequency of new vector random position for move
        ActualFrequency += Time.fixedDeltaTime;
        if (ActualFrequency > UpdateFrequency)
        {
            // Subtracting instead of zeroing keeps the overshoot, so re-rolls stay on an average
            // cadence of UpdateFrequency seconds.
            ActualFrequency -= UpdateFrequency;
            SetNextPos();

        }

        // smooth lerping of wind pos from last
        WindPos.transform.position = Vector2.Lerp(WindPos.transform.position, WindNext.transform.position, Time.fixedDeltaTime * WindSpeed);


        // Check for wind position gone bout from scene
        if (WindPos.transform.position.x > WindPosMax.transform.position.x)
        {
            ResetPos();
            SetNextPos();
            ActualSinPhase = 0.0f;
        }
        if (WindPos.transform.position.x < WindPosMin.transform.position.x)
        {
            ResetPos();
            SetNextPos();
            ActualSinPhase = 0.0f;
        }

        //update wind values
        ActualSinPhase += Time.fixedDeltaTime;
        for (int i = 0; i < WindPhasesCount; i++)
        {
            // Slots differ only by i * SinPhasesShift. For example, phase 0, i 2, shift 0.2 and
            // frequency 10 give sin(4) * 0.3 ≈ -0.23, so values swing between -OutputWindStrength
            // and +OutputWindStrength.
            WindSinValues[i] = Mathf.Sin((ActualSinPhase + i * SinPhasesShift) * OutputWindFrequency) * OutputWindStrength;
        }
    }

    public float GetPhase(Vector2 pos, float strength, float radius, int phaseIndex)
    {
        // get distance in x axis - bend because of distance
        float xPhase = Mathf.Abs(WindPos.transform.position.x - pos.x);
        // Linear falloff: a distance of 0.5 with radius 2 gives 0.75, and anything at or beyond
        // radius gives 0.
        xPhase = 1.0f - (Mathf.Clamp(xPhase, 0.0f, radius) / radius);
        
        // get strength because of wind height
        xPhase *= Mathf.Clamp(WindPos.transform.position.y, 0, RandomIntensity) / RandomIntensity;
        
        // add additional wind
        xPhase *= WindSinValues[phaseIndex] * strength;
        // The result keeps the sine's sign, so grass bends both ways; phaseIndex must be below
        // WindPhasesCount.
        return xPhase;
    }
}
