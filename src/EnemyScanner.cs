using UnityEngine;

public class EnemyScanner : MonoBehaviour
{
    public RayGunCollision RayGunScanningPrefab;
    public RayGunCollision RayGunHitPrefab;
    RayGunCollision RayGunHitInstance;
    RayGunCollision[] RayGunScanningInstances;

    public Animator TargetAnimator;
    public int NumberOfScanningLines = 8;
    public float SpreadInactive = 60;
    public float SpreadActive = 10;
    /// <summary>
    /// Kept between 0 and MaxClampTime. Above 1 the Lerp calls clamp, so the aim and spread are
    /// already fully locked, and the extra range only times the marker and the hit beam.
    /// </summary>
    public float ActualSpreadStrength;
    public Vector2 DisabledVector = Vector2.down;

    public Animator BodySpriteAnim;

    private void Start()
    {
        // The array is sized once here, and Update indexes it up to NumberOfScanningLines, so that
        // count must not grow after Start.
        RayGunScanningInstances = new RayGunCollision[NumberOfScanningLines];

        for (int i = 0; i < NumberOfScanningLines; i++)
        {
            RayGunScanningInstances[i] = Instantiate(RayGunScanningPrefab, transform);
        }

        if (RayGunHitPrefab != null)
        {
            RayGunHitInstance = Instantiate(RayGunHitPrefab, transform);
            RayGunHitInstance.gameObject.SetActive(false);
        }
        ActualSpreadStrength = 0;
    }

    public float NavigationSpeed = 4.0f;
    public float DisableSpeed = 10.0f;
    public float MaxClampTime = 8.0f;
    public float MaxLoopClampTime = 0.1f;

    private void Update()
    {
        var aimDirection = (Vector2)(Player.Get().transform.position - transform.position);
        var playerVisible = Helper.IsPlayerVisible(transform.position);
        if (playerVisible)
        {
            ActualSpreadStrength += Time.deltaTime * NavigationSpeed;
        }
        else
        {
            // Above 1 the value falls at DisableSpeed, so losing sight drops quickly out of the
            // locked range. Below 1 it eases down at NavigationSpeed.
            if (ActualSpreadStrength > 1)
            {
                ActualSpreadStrength -= Time.deltaTime * DisableSpeed;
            }
            else
            {
                ActualSpreadStrength -= Time.deltaTime * NavigationSpeed;
            }
        }
        ActualSpreadStrength = Mathf.Clamp(ActualSpreadStrength, 0, MaxClampTime);
        
        if (ActualSpreadStrength < 0.3f)
        {
            BodySpriteAnim.SetInteger("State", 0);
        }
        else
        {
            BodySpriteAnim.SetInteger("State", 1);
        }


        // Once the ceiling is reached, the value is pulled just below it so it doesn't stick at
        // the clamp. With the defaults it drops to 7.9, which still passes the hit-beam test
        // below.
        if (ActualSpreadStrength == MaxClampTime)
        {
            ActualSpreadStrength = MaxClampTime - MaxLoopClampTime;
        }
        // Vector2.Lerp clamps its factor to 0..1. At strength 0.5 the aim is the midpoint of the
        // two unit vectors, and from 1 upward it points straight at the player.
        aimDirection = Vector2.Lerp(DisabledVector.normalized, aimDirection.normalized, ActualSpreadStrength);
        var spread = Mathf.Lerp(SpreadInactive, SpreadActive, ActualSpreadStrength);

        for (int i = 0; i < NumberOfScanningLines; i++)
        {
            // Fans the lines evenly around aimDirection. With 8 lines and a spread of 60 the step is
            // 7.5 degrees, giving offsets from -26.25 to +26.25.
            RayGunScanningInstances[i].transform.localRotation = 
                Helper.Get2DRotationFromVector(aimDirection, 0) * 
                Quaternion.Euler(Vector3.forward * spread / NumberOfScanningLines * (i - (NumberOfScanningLines - 1) / 2.0f));
        }

        if (TargetAnimator != null)
        {
            if (ActualSpreadStrength > 1 & playerVisible)
            {
                TargetAnimator.gameObject.SetActive(true);
                // Phase runs from 0 at strength 1 to 1 at MaxClampTime. With the defaults,
                // strength 4.5 gives 3.5 / 7 = 0.5.
                TargetAnimator.SetFloat("Phase", (ActualSpreadStrength - 1) / (MaxClampTime - 1));
                TargetAnimator.transform.position = Player.Get().transform.position;
            }
            else
            {
                TargetAnimator.gameObject.SetActive(false);
            }
        }

        if (RayGunHitInstance != null)
        {
            // Between 1 and the ceiling neither branch runs, so the hit beam keeps its previous
            // state. Once on, it stays on until the strength falls below 1.
            if (ActualSpreadStrength >= (MaxClampTime - MaxLoopClampTime))
            {
                RayGunHitInstance.gameObject.SetActive(true);
            }
            else if (ActualSpreadStrength < 1)
            {
                RayGunHitInstance.gameObject.SetActive(false);
            }
            RayGunHitInstance.transform.localRotation =
                Helper.Get2DRotationFromVector(aimDirection, 0);
        }
    }
}
