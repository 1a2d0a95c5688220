/*
 * Fires projectiles on a fixed loop or on demand. Update counts time and calls Fire every LoopTime
 * seconds. Fire only sets the animator trigger; AnimEventFire is what spawns the Projectile under
 * the level object and initializes it. InContact counts player colliders inside this trigger, so
 * ShootsOnlyIfPlayerVisible can hold fire while the player is outside it.
 */
using UnityEngine;

public class EnemyGun : MonoBehaviour
{
    public Projectile ProjectilePrefab;
    public float LoopTime = 0;
    public float InitialTimeShift = 0;
    public bool CanShootOutsideScreen = true;
    public Vector3 OverwriteGravity = Vector3.zero;
    public string FireTriggerName = "Fire";
    public Animator spriteAnimator;
    public Transform FiringPlace;
    public int GunSequencerId;

    private float actualTime = 0;
    private int InContact = 0;
    public bool ShootsOnlyIfPlayerVisible;
    public float OverwriteSpeed;

    private void Init()
    {
        this.InContact = 0;
        // Example: LoopTime 2 with InitialTimeShift 1.5 fires the first shot about 0.5 seconds
        // after Start.
        actualTime = InitialTimeShift;
        if(FiringPlace == null)
        {
            FiringPlace = this.transform;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        Init();
    }

    public void Fire()
    {
        if(InContact > 0 || !this.ShootsOnlyIfPlayerVisible)
        {
            spriteAnimator.SetTrigger(FireTriggerName);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(LoopTime == 0)
        {
            return;
        }
        actualTime += Time.deltaTime;
        if(actualTime > LoopTime)
        {
            // Subtracting instead of zeroing keeps the overshoot, so shots do not drift: 1.99 plus
            // a 0.03 frame gives 2.02, which leaves 0.02.
            actualTime -= LoopTime;
            this.Fire();
        }
    }

    //AnimEvents
    public void AnimEventFire()
    {
        // With CanShootOutsideScreen off, nothing spawns while the gun is more than 500 units from
        // the main camera.
        if((Camera.main.transform.position - this.transform.position).magnitude > 500 && !CanShootOutsideScreen)
        {
            return;
        }

        if(Player.Get().LevelDefinitionScript == null || ProjectilePrefab == null)
        {
            return;
        }

        Projectile ProjectileInstance = Instantiate(this.ProjectilePrefab, Player.Get().LevelDefinitionScript.transform);
        if(OverwriteSpeed != 0)
        {
            ProjectileInstance.Speed = OverwriteSpeed;
        }
        if (OverwriteGravity != Vector3.zero)
        {
            ProjectileInstance.GravityVector = OverwriteGravity;
        }
        ProjectileInstance.Init(FiringPlace.transform);
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.layer == (int)PhysicsLayer.PLAYER)
        {
            this.InContact++;
        }
    }

    private void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.layer == (int)PhysicsLayer.PLAYER)
        {
            this.InContact--;
        }
    }
}
