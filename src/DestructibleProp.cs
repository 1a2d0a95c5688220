/*
 * Models a breakable prop with a life pool. RemoveLives subtracts damage, ignores repeat hits
 * inside a short protective window, updates an optional health bar and calls DestroyProp when
 * lives reach zero. DestroyProp spawns explosions, releases and flings the debris rigidbodies,
 * shakes the camera, notifies an optional enemies counter and then hides or destroys the prop.
 * Each LateUpdate compares remaining lives to the maximum to switch on destruction phases, resets
 * the hit guard and registers the prop with the counter once its activation delay has run out.
 */
using UnityEngine;
using static PlayerStates;

public class DestructibleProp : MonoBehaviour
{
    public GameObject ExplosionPrefab = null;
    public GameObject DebrisExplosionPrefab = null;
    public GameObject[] ExplosionPositions;
    public float DebrisSpeed = 20;

    public bool CanBeTriggered = true;
    public bool DestroyInsteadOfHide = false;
    public GameObject ObjectToHideAfterExplosion = null;

    public Rigidbody2D[] Debris;

    public float ShakePower;
    public bool Rumble = false;

    public float Lives = 1;
    /// <summary>
    /// Set to Lives in Awake; a Damage of -1 drops it straight to zero.
    /// </summary>
    public float ActualLives = 0;

    public float HealthBarShift = 0;
    private HealthBar HPBarInstance;
    public bool ShowHealthBar = false;

    public float ExplosionTime = 5;

    [System.Serializable]
    public class DestructionPhase
    {
        [HideInInspector]
        public bool Shown = false;
        /// <summary>
        /// Fraction of Lives at or below which the phase applies, compared against ActualLives /
        /// Lives.
        /// </summary>
        public float livesPercentage;
        public ObjectToShowSetup[] ObjectsToShow;
    }

    public DestructionPhase[] DestructionPhases;

    public float ProtectiveTime = 0.1f;
    private float ActualProtectiveTime = 0;
    /// <summary>
    /// Set by each accepted hit; while it is true, RemoveLives ignores further damage.
    /// </summary>
    private bool GotHit = false;

    public float CouterActivateTime = 0.5f;
    private bool Counted = false;

    public SwitchEnemiesCounter EnemiesCounter;

    
    [System.Serializable]
    public class ObjectToShowSetup
    {
        public GameObject ObjectsToShow;
        public bool Show;
    }

    private void ShowExplosion()
    {
        for(int i = 0; i < ExplosionPositions.Length; i++)
        {
            if(this.ExplosionPrefab != null && ExplosionPositions[i] != null)
            {
                GameObject OBJ = Instantiate(this.ExplosionPrefab, ExplosionPositions[i].transform.position, Quaternion.identity, Player.Get().LevelDefinitionScript.transform);
                Destroy(OBJ, this.ExplosionTime);
            }
        }

    }

    private void ShowDebris(bool show)
    {
        for(int i = 0; i < Debris.Length; i++)
        {
            Debris[i].gameObject.SetActive(show);
        }
    }

    private void DebrisExplosion(Vector3 sourcePos)
    {
        for (int i = 0; i < Debris.Length; i++)
        {
            Vector3 DirectionVector = Debris[i].transform.position;
            DirectionVector.x += Random.Range(-0.5f, 0.5f);
            // Example: debris at (0, 0) with the hit source at (10, 0) gives a target near (0, 16)
            // and, with DebrisSpeed 20, a force near (-200, 320), pushing it away from the source
            // and upward.
            DirectionVector.y += Random.Range(-0.5f, 0.5f) + 16; // very crude way of making sure prop debris don't go downwards
            Debris[i].AddForceAtPosition((DirectionVector - sourcePos) * DebrisSpeed, DirectionVector);
            
            GameObject OBJ = Instantiate(DebrisExplosionPrefab, Debris[i].transform.position, Quaternion.identity, Debris[i].transform);
            Destroy(Debris[i].gameObject, 5);
        }
    }

    private void Awake()
    {
        ShowDebris(false);
        ActualLives = Lives;
    }
    
    private void LateUpdate()
    {
        // Example: Lives 10 and ActualLives 4 give 0.4, so phases at 0.75 and 0.5 both apply in
        // the same frame, while a phase at 0.25 waits.
        ShowPhases(ActualLives / Lives);

        // The timer runs continuously, not from the moment of the hit, so GotHit is cleared at the
        // next period boundary, anywhere up to ProtectiveTime after the hit.
        ActualProtectiveTime += Time.deltaTime;
        if (ActualProtectiveTime >= ProtectiveTime)
        {
            ActualProtectiveTime = 0;
            GotHit = false;
        }


        if (EnemiesCounter == null)
        {
            return;
        }
        // Until the delay runs out, StartCounter is called every frame; then AddEnemy is called
        // exactly once, and Counted stops both branches.
        if(CouterActivateTime <= 0 && !Counted)
        {
            Counted = true;
            EnemiesCounter.AddEnemy();
        }
        else if (!Counted)
        {
            EnemiesCounter.StartCounter();
            CouterActivateTime -= Time.deltaTime;
        }

    }

    private void ShowPhases(float percentage)
    {
        for (int i = 0; i < DestructionPhases.Length; i++)
        {
            if(DestructionPhases[i].Shown == false)
            {
                // A phase is applied once, when its threshold is first passed.
                if(percentage <= DestructionPhases[i].livesPercentage)
                {
                    for (int j = 0; j < DestructionPhases[i].ObjectsToShow.Length; j++)
                    {
                        DestructionPhases[i].ObjectsToShow[j].ObjectsToShow.SetActive(DestructionPhases[i].ObjectsToShow[j].Show);
                    }
                    DestructionPhases[i].Shown = true;
                }
            }
        }
    }

    private void DisplayLives()
    {
        if (ShowHealthBar == false)
        {
            return;
        }
        float clampedLives = ActualLives;
        clampedLives = Mathf.Clamp(clampedLives, 0, Lives);

        // The bar is created on the first hit that leaves lives above zero, so a first hit that
        // destroys the prop never creates one.
        if (HPBarInstance == null && clampedLives > 0)
        {
            HPBarInstance = Instantiate(Main.Get().HealthBarEnemyPrefab, Player.Get().LevelDefinitionScript.transform);
            HPBarInstance.Init(Lives, this.gameObject, this.HealthBarShift);
        }

        if (HPBarInstance == null)
        {
            return;
        }

        HPBarInstance.SetLives(ActualLives);

    }

    public bool RemoveLives(Vector3 sourcePos, float Damage)
    {
        if(GotHit)
        {
            return false;
        }
        if(this.gameObject.activeInHierarchy == false)
        {
            return false;
        }
        // A prop that has exploded stays destroyed, even while this object is still active.
        if (ActualLives <= 0)
        {
            return false;
        }

        // A Damage of -1 destroys the prop in one hit regardless of Lives.
        if (Damage == -1)
        {
            ActualLives = 0;
        }
        else
        {
            ActualLives -= Damage;
        }

        GotHit = true;

        DisplayLives();

        if (ActualLives <= 0)
        {
            DestroyProp(sourcePos);
            // True only for the hit that destroys the prop; EnemyContact relies on this to play
            // its hit sounds.
            return true;
        }
        return false;
    }

    public void DestroyProp(Vector3 sourcePos)
    {
        if (CanBeTriggered)
        {
            // The player is unparented first, so hiding or destroying the prop does not take the
            // player with it.
            if (Player.Get().transform.parent == this.transform)
            {
                Player.Get().transform.parent = null;
            }

            this.ShowExplosion();
            this.ShowDebris(true);

            this.DebrisExplosion(sourcePos);

            Camera.main.GetComponent<CameraMovement>().ShakeCamera(ShakePower, Rumble, true);

            if(EnemiesCounter != null)
            {
                EnemiesCounter.RemoveEnemy();
            }


            // ObjectToHideAfterExplosion, when set, is the object hidden or destroyed in place of
            // this object.
            if (DestroyInsteadOfHide)
            {
                if (ObjectToHideAfterExplosion == null)
                {
                    Destroy(this.gameObject);
                }
                else
                {
                    Destroy(this.ObjectToHideAfterExplosion);
                }
            }
            else
            {
                if (ObjectToHideAfterExplosion == null)
                {
                    this.gameObject.SetActive(false);
                }
                else
                {
                    this.ObjectToHideAfterExplosion.SetActive(false);
                }
            }
        }
    }
}
