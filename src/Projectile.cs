/*
 * Moves a fired shot in a straight line or a homing curve, with optional gravity, lifetime and
 * activation radius. Init sets position and velocity from a gun transform. With a Rigidbody2D,
 * FixedUpdate moves the body; otherwise Update moves the transform. Update also ramps
 * TimeMultiplier between 0 and 1 to start or freeze the shot by its distance to the player, and
 * hides it when its time runs out. Hide can spawn a fan of fragment projectiles, pass hits to
 * destructibles and show an impact before destroying the shot.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
    #region variables
    Vector3 SpeedVector;
    public float Speed;
    public float Rotation;
    public Vector3 GravityVector;
    public bool SpriteFollowingTrajectory = true;
    public float DestroyTime;
    public bool SurvivesWallCollision;
    public float NavigationStrength;
    public bool DeactivateWhenAway = true;
    public bool FiringAtPlayer;
    public Animator HideAnimation;
    public bool ExplodeAfterHit;
    public bool ExplodeAfterDestroy;
    public bool ShowImpactOnHide;
    public bool ExplosionInheritRotation;
    public float ExplosionArc;
    public float ExplosionRotation;
    public int ExplosionFragments;

    public Projectile ExplosionProjectilePrefab;

    bool Hidden;
    public bool CollideWithScreenEdge;
    public ProjectileImpactAnim ImpactPrefab;
    float ActualTime;
    float ActualTimeUnscaled;
    public bool UseUnscaledTimeForDestroy;
    public float ActivationRadius;

    public float NonRBRotationSpeedAroundGun;
    Vector3 ActualGravity = Vector3.zero;

    bool Activated;
    public float TimeToStop;


    /// <summary>
    /// Speed scale from 0 to 1; at 0, movement and the scaled lifetime clock stop.
    /// </summary>
    float TimeMultiplier;

    public AudioSource[] FireSounds;
    public EnemyContact Contact;
    public Animator AnimToSetSpeed;

    Rigidbody2D RB;

    /// <summary>
    /// Spawn position, used as the centre of the orbit in Update.
    /// </summary>
    public Vector3 InitialPos;
    #endregion

    #region MonoBehaviour
    public void Awake()
    {
        Activated = false;

        RB = gameObject.GetComponent<Rigidbody2D>();

        // Awake initialises from the shot's own transform; spawners then call Init again with the
        // gun's transform, which replaces position and direction.
        Init(transform);


    }

    #endregion

    public void Init(Transform gunTransform)
    {
        transform.position = gunTransform.position;
        MusicJukebox.Get().PlaySound(FireSounds, transform.position);

        // Aimed shots head straight at the player; others take the gun's right axis, mirrored by
        // its x scale and turned by Rotation.
        if (FiringAtPlayer)
        {
            SpeedVector = Player.Get().transform.position - transform.position;
            SpeedVector.Normalize();

        }
        else
        {
            SpeedVector = gunTransform.right;

            int factor = 0;
            SpeedVector.x *= gunTransform.lossyScale.x;
            if (gunTransform.lossyScale.y < 0f)
            {
                factor = 1;
            }
            // Rotating about -forward turns clockwise for positive angles, and a negative y scale
            // adds 180 degrees. Example: Rotation 30 with x scale -1 gives an angle of -30 on the
            // mirrored axis.
            SpeedVector = Quaternion.AngleAxis(this.Rotation * gunTransform.lossyScale.x + 180 * factor, -Vector3.forward) * SpeedVector;
        }

     
        SpeedVector *= Speed;

        RotateMissile(0f);

        // Outside a positive ActivationRadius the shot starts frozen and not activated; Update
        // ramps it in once the player comes close.
        if (ActivationRadius > 0f && (Player.Get().transform.position - transform.position).magnitude > ActivationRadius)
        {
            TimeMultiplier = 0f;
        }
        else
        {
            TimeMultiplier = 1f;
            Activated = true;
        }
        
        InitialPos = this.transform.position;
    }

    
    /// <summary>
    /// Turns the direction toward the player by time × NavigationStrength of the angle, then
    /// restores the length to Speed; with NavigationStrength 0 the direction never changes. Called
    /// with time 0, it sets the sprite rotation directly on the transform.
    /// </summary>
    private void RotateMissile(float time)
    {
        Vector3 speedNormalized = SpeedVector.normalized;
        Vector3 playerDirection = Player.Get().transform.position - transform.position;
        Vector3 newDirection = Vector3.Slerp(speedNormalized, playerDirection.normalized, time * NavigationStrength);

        this.SpeedVector = newDirection.normalized * Speed;

        if (SpriteFollowingTrajectory)
        {
            if (!RB||time==0f)
            {
                transform.rotation = Helper.Get2DRotationFromVector(-SpeedVector);
            }
            else
            {
                RB.MoveRotation(Helper.Get2DRotationFromVector(-SpeedVector));
            }
        }
    }

    void FixedUpdate()
    {
        // Only shots with a Rigidbody2D move here; a shot with no speed and no gravity yet is left
        // alone.
        if (!RB || (SpeedVector == Vector3.zero && ActualGravity == Vector3.zero)) return;
        Vector3 shotSpeed = SpeedVector * Time.fixedDeltaTime * TimeMultiplier + ActualGravity * Time.fixedDeltaTime;
        RB.MovePosition(transform.position + shotSpeed);
        RotateMissile(Time.deltaTime * TimeMultiplier);
    }

    void Update()
    {
        if (Time.deltaTime == 0f) return;


        // Beyond the radius, an activated shot with DeactivateWhenAway off keeps speeding up;
        // otherwise it slows down. Inside the radius it ramps up and becomes activated. Example:
        // TimeToStop 0.5 takes it from 0 to full speed in 0.5 s.
        if (ActivationRadius > 0f && (Player.Get().transform.position - transform.position).magnitude > ActivationRadius)
        {
            if (Activated && !DeactivateWhenAway)
            {
                TimeMultiplier += Time.deltaTime / TimeToStop;
                
            }
            else
            {
                TimeMultiplier -= Time.deltaTime / TimeToStop;
            }
        }
        else
        {
            TimeMultiplier += Time.deltaTime / TimeToStop;
            Activated = true;
        }
        

        if (TimeMultiplier < 0f) TimeMultiplier = 0f;
        if (TimeMultiplier > 1f) TimeMultiplier = 1f;

        ActualTime += Time.deltaTime * TimeMultiplier;
        ActualTimeUnscaled += Time.deltaTime;
        // Gravity accumulates into a velocity, so the fall speeds up over time.
        ActualGravity += GravityVector * Time.deltaTime;


        if (AnimToSetSpeed != null && DestroyTime > 0f)
        {
            // The animation's Speed parameter rises from 0 to 1 over the shot's lifetime.
            AnimToSetSpeed.SetFloat("Speed", Mathf.Lerp(0f, 1f, ActualTime / DestroyTime));
        }

        float timeToUse;
        if (UseUnscaledTimeForDestroy)
        {
            timeToUse = ActualTimeUnscaled;
        }
        else
        {
            timeToUse = ActualTime;
        }
        // Hidden keeps the shot from being hidden twice.
        if (DestroyTime > 0f && timeToUse >= DestroyTime)
        {
            if (!Hidden)
            {
                Hide(ExplodeAfterDestroy,null);
            }
        }

		// Rigidbody shots are moved in FixedUpdate, so the transform path below serves only shots
		// without one.
		if (RB)
		{
			return;
		}

        transform.localPosition += SpeedVector * Time.deltaTime * TimeMultiplier + ActualGravity * Time.deltaTime;
        RotateMissile(Time.deltaTime * TimeMultiplier);
        if (NonRBRotationSpeedAroundGun > 0f)
        {
            // Once 10 units from its spawn point, the shot also orbits that point.
            if ((transform.position - InitialPos).magnitude > 10f)
            {
                transform.RotateAround(InitialPos, Vector3.forward, NonRBRotationSpeedAroundGun * Time.deltaTime);
            }
        }

    }

    /// <summary>
    /// Fragments fan out across ExplosionArc, starting at ExplosionRotation minus half the arc.
    /// Example: arc 90, 3 fragments and rotation 0 give steps of 30 and angles -45, -15 and 15. The
    /// shot's own rotation serves as the gun direction for each fragment and is restored
    /// afterwards.
    /// </summary>
    private void Hide(bool explode, GameObject go)
    {
        if (explode && ExplosionProjectilePrefab != null)
        {
            Vector3 localAngle = transform.eulerAngles;
            float baseRotation = ExplosionRotation;
            float angleBetweenProjectiles = ExplosionArc / ExplosionFragments;
            baseRotation -= ExplosionArc / 2f;
            if (ExplosionInheritRotation)
            {
                baseRotation += localAngle.z;
            }
            for (int i = 0; i < ExplosionFragments; i++)
            {
                transform.eulerAngles = new Vector3(0f, 0f, baseRotation + i * angleBetweenProjectiles);
                Projectile proj = Instantiate<Projectile>(ExplosionProjectilePrefab, Player.Get().LevelDefinitionScript.transform);
                proj.Init(transform);
            }
            transform.eulerAngles = localAngle;
        }

        // Only hits on moving ground or destructibles are passed to the contact.
        if (Contact != null && Contact.DestroyingProps && go!=null)
        {
            if (go.layer == (int)PhysicsLayer.MOVINGGROUND || go.layer == (int)PhysicsLayer.DESTRUCTIBLES)
            {
                Contact.HitDestructible(go);
            }
        }

        if (ShowImpactOnHide)
        {
            ShowImpact(transform.position);
        }
        Destroy(this.gameObject);
    }

    private void ShowImpact(Vector3 pos)
    {
        ProjectileImpactAnim imp = Instantiate<ProjectileImpactAnim>(this.ImpactPrefab,Player.Get().LevelDefinitionScript.transform);
        imp.transform.position = pos;
        imp.InitImpact();
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        // Anything whose parent is tagged Player is ignored.
        Transform parent = col.transform.parent;
        if (parent != null)
        {
            if (parent.tag == "Player") return;
        }

        // Water plays the hide animation, moves the shot to layer 16 and destroys it after 0.2 s.
        if (col.gameObject.tag == "Water")
        {
            ShowImpact(transform.position);
            HideAnimation.SetTrigger("Show");
            Hidden = true;
            gameObject.layer = 16;
            Destroy(this.gameObject, 0.2f);
        }


    }

    void OnCollisionEnter2D(Collision2D col)
    {
        // Ignored here: hidden shots, the player during a cutscene, and layer 28 unless
        // CollideWithScreenEdge is set. In that case layer 28 destroys the shot with no impact.
        if (Hidden || ((Player.Get().Cutscene && col.gameObject.layer == (int)PhysicsLayer.PLAYER) ||  (col.gameObject.layer == 28 && !CollideWithScreenEdge))) return;
        if (col.gameObject.layer == 28 && CollideWithScreenEdge)
        {
            Destroy(this.gameObject);
            return;
        }
        if (!SurvivesWallCollision)
        {
            // Hide shows the impact itself when ShowImpactOnHide is set.
            if (!ShowImpactOnHide)
            {
                ShowImpact(col.GetContact(0).point);
            }
            
            // Shots with SurvivesWallCollision set keep flying after any other collision.
            Hide(ExplodeAfterHit,col.gameObject);
        }
    }
}
