/*
 * Tests enemy weapons in a loaded level: looping and sequenced guns, how shots fly, home, freeze,
 * split and leave impacts, the scanner with its rays, and particles that kill. Each test loads the
 * level and builds its objects with the Shot, Gun, Ray and Scanner helpers. It advances time with
 * Play or Frames, delivers Unity messages by name with Send, and then asserts on fired animator
 * triggers, positions and what is left under the level. Fire takes the last Projectile found under
 * the level as the shot just fired. Every test ends by checking that the host recorded no
 * exceptions.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class WeaponTests : EnemyStage
{
    /// <summary>
    /// Builds a shot with speed 60, an impact that lasts 0.5 seconds and an Animator for its hide
    /// animation. The optional callback changes it before it is returned, so each test states only
    /// what differs from these defaults.
    /// </summary>
    static Projectile Shot(Action<Projectile> set = null) => Asset(() =>
    {
        var p = New<Projectile>("Shot");
        p.Speed = 60f;
        p.ImpactPrefab = New<ProjectileImpactAnim>("Impact");
        p.ImpactPrefab.DestroyTime = 0.5f;
        p.HideAnimation = p.gameObject.AddComponent<Animator>();
        set?.Invoke(p);
        return p;
    });

    /// <summary>
    /// Places the gun at the player's position plus offset, firing the given shot. It runs one
    /// frame before returning, so callers get a gun that has already been updated once.
    /// </summary>
    EnemyGun Gun(Projectile shot, Vector3 offset, Action<EnemyGun> set = null)
    {
        EnemyGun gun = Place(() =>
        {
            var g = New<EnemyGun>("Gun");
            g.transform.position = Player.Get().transform.position + offset;
            g.spriteAnimator = g.gameObject.AddComponent<Animator>();
            g.ProjectilePrefab = shot;
            set?.Invoke(g);
            return g;
        });
        Frames(1);
        return gun;
    }

    /// <summary>
    /// Only active projectiles are found, because includeInactive is not passed.
    /// </summary>
    Projectile[] Shots => Level.GetComponentsInChildren<Projectile>();

    /// <summary>Fires the gun as its clip's animation event does and returns the new shot.</summary>
    Projectile Fire(EnemyGun gun)
    {
        // This relies on the new shot being listed last among the level's projectiles.
        Send(gun, "AnimEventFire");
        return Shots.Last();
    }

    /// <summary>
    /// Gives the direction travelled over the given number of frames as a unit vector, or zero if
    /// the shot did not move. The call advances the stage by those frames.
    /// </summary>
    static Vector2 Heading(Projectile p, int frames = 1)
    {
        Vector2 from = p.transform.position;
        Frames(frames);
        return ((Vector2)p.transform.position - from).normalized;
    }

    [Fact]
    public void GunFiresOnItsLoopAndItsShotFliesExpiresAndLeavesItsImpact()
    {
        LoadLevel();
        EnemyGun gun = Gun(Shot(p => { p.DestroyTime = 1f; p.ShowImpactOnHide = true; }), new Vector3(40f, 10f, 0f), g => g.LoopTime = 1f);
        // With LoopTime 1 nothing has fired at 0.9 seconds, and the Fire trigger has appeared by
        // 1.05 seconds.
        Play(0.9f);
        Assert.Empty(gun.spriteAnimator.FiredTriggers);
        Play(0.15f);
        Assert.Equal(new[] { "Fire" }, gun.spriteAnimator.FiredTriggers);
        // The trigger only starts the clip, so the shot is spawned by sending the animation event
        // by hand; it appears at the gun.
        Projectile shot = Fire(gun);
        Assert.Equal(gun.transform.position, shot.transform.position);
        Play(0.5f);
        // Speed 60 over 0.5 seconds gives 30 units along +x, because the gun has its default
        // scale.
        Assert.Equal(gun.transform.position.x + 30f, shot.transform.position.x, 2);
        Assert.Equal(gun.transform.position.y, shot.transform.position.y, 2);
        // After 1.02 seconds of flight the 1 second DestroyTime has passed. With ShowImpactOnHide
        // set, an impact is left at the shot's height.
        Play(0.52f);
        Assert.True(shot == null);
        ProjectileImpactAnim impact = Level.GetComponentInChildren<ProjectileImpactAnim>();
        Assert.Equal(gun.transform.position.y, impact.transform.position.y, 2);
        // The impact's 0.5 second DestroyTime removes it. The total played time is 2.67 seconds,
        // so the 1 second loop has fired twice.
        Play(0.6f);
        Assert.True(impact == null);
        Assert.Equal(2, gun.spriteAnimator.FiredTriggers.Count);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void SequencerFiresTheGunsOfItsIdInBurstsEachLoop()
    {
        LoadLevel();
        // Two child guns have ids 0 and 1. Only id 1 is in the sequence: it starts at 0.5 seconds
        // and fires 2 shots 0.25 seconds apart, in a 2 second loop.
        EnemyGunSequencer sequencer = Place(() =>
        {
            var s = New<EnemyGunSequencer>("Sequencer");
            s.SequenceLoopTime = 2f;
            s.GunSequences = new[] { new EnemyGunSequencer.GunSequence { GunId = 1, Time = 0.5f, BurstCount = 2, BurstDeltaTime = 0.25f } };
            for (int i = 0; i < 2; i++)
            {
                var g = New<EnemyGun>("Gun" + i, s);
                g.GunSequencerId = i;
                g.spriteAnimator = g.gameObject.AddComponent<Animator>();
            }
            return s;
        });
        EnemyGun[] guns = sequencer.GetComponentsInChildren<EnemyGun>();
        int[] Fired() => guns.Select(g => g.spriteAnimator.FiredTriggers.Count).ToArray();
        // Trace: nothing at 0.4 s, the first burst shot by 0.6 s, the second by 0.85 s, nothing
        // more through 1.85 s, and the next loop's first shot by 2.6 s.
        Play(0.4f);
        Assert.Equal(new[] { 0, 0 }, Fired());
        Play(0.2f);
        Assert.Equal(new[] { 0, 1 }, Fired());
        Play(0.25f);
        Assert.Equal(new[] { 0, 2 }, Fired());
        Play(1f);
        Assert.Equal(new[] { 0, 2 }, Fired());
        Play(0.75f);
        Assert.Equal(new[] { 0, 3 }, Fired());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void GunWatchingItsTriggerFiresOnlyWhileThePlayerIsInside()
    {
        LoadLevel();
        EnemyGun gun = Gun(Shot(), Vector3.zero, g => { g.LoopTime = 0.5f; g.ShootsOnlyIfPlayerVisible = true; });
        Collider2D body = BecomeForm(PlayerStates.Type.Robot);
        // A layer 0 solid entering the trigger does not enable firing, so 0.6 seconds against a
        // 0.5 second loop still leaves no trigger.
        Send(gun, "OnTriggerEnter2D", Solid(0));
        Play(0.6f);
        Assert.Empty(gun.spriteAnimator.FiredTriggers);
        // Once the player's body is inside, the next 0.5 second loop fires exactly once.
        Send(gun, "OnTriggerEnter2D", body);
        Play(0.5f);
        Assert.Single(gun.spriteAnimator.FiredTriggers);
        // After the body leaves, a full second passes with no further firing.
        Send(gun, "OnTriggerExit2D", body);
        Play(1f);
        Assert.Single(gun.spriteAnimator.FiredTriggers);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(-1f, 1f, 0f, false, -1f, 0f)]
    [InlineData(1f, 1f, 90f, false, 0f, -1f)]
    [InlineData(-1f, 1f, 90f, false, 0f, -1f)]
    [InlineData(1f, -1f, 0f, false, -1f, 0f)]
    [InlineData(1f, 1f, 0f, true, -0.6f, -0.8f)]
    public void ShotFliesAlongTheGunWithItsFlipOrAtThePlayer(float scaleX, float scaleY, float rotation, bool atPlayer, float x, float y)
    {
        LoadLevel();
        // Each shot's heading is measured over 10 frames. A -1 x scale sends it along -x. Rotation
        // 90 sends it along -y whether or not x is flipped. A -1 y scale alone also gives -x.
        // Aiming at the player from offset (30, 40) gives (-30, -40) / 50 = (-0.6, -0.8).
        Vector2 heading = Heading(Fire(Gun(Shot(p => { p.Rotation = rotation; p.FiringAtPlayer = atPlayer; }), new Vector3(30f, 40f, 0f),
            g => g.transform.localScale = new Vector3(scaleX, scaleY, 1f))), 10);
        Assert.Equal(x, heading.x, 3);
        Assert.Equal(y, heading.y, 3);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void HomingShotTurnsTowardThePlayer()
    {
        LoadLevel();
        // The gun sits 60 units straight above the player. With NavigationStrength 20 the first
        // frame still heads mostly along +x.
        EnemyGun gun = Gun(Shot(p => p.NavigationStrength = 20f), new Vector3(0f, 60f, 0f));
        Projectile shot = Fire(gun);
        Assert.True(Heading(shot).x > 0.9f);
        Frames(5);
        Vector2 toPlayer = ((Vector2)(Player.Get().transform.position - shot.transform.position)).normalized;
        // Heading advances one more frame itself; after five frames the shot's heading matches the
        // direction to the player to within a dot product of 0.99.
        Assert.True(Vector2.Dot(Heading(shot), toPlayer) > 0.99f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void FarShotWaitsFrozenUntilThePlayerComesNear()
    {
        LoadLevel();
        // The gun is 100 units from the player, beyond the 50 unit ActivationRadius, so the shot
        // stays where it spawned for 30 frames.
        EnemyGun gun = Gun(Shot(p => { p.ActivationRadius = 50f; p.TimeToStop = 0.5f; }), new Vector3(100f, 0f, 0f));
        Projectile shot = Fire(gun);
        Frames(30);
        Assert.Equal(gun.transform.position, shot.transform.position);
        // Putting the player on the gun brings it inside the radius, and movement starts from the
        // shot's current position.
        Player.Get().transform.position = gun.transform.position;
        Vector3 start = shot.transform.position;
        Play(0.5f);
        float eased = shot.transform.position.x - start.x;
        // During the 0.5 second TimeToStop the shot covers between 5 and 25 units, less than the
        // 30 that full speed would give.
        Assert.InRange(eased, 5f, 25f);
        Play(0.5f);
        // In the following 0.5 seconds it covers the full 30 units, within 0.5.
        Assert.Equal(30f, shot.transform.position.x - start.x - eased, 0.5f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ExpiredShotSplitsIntoFragmentsAcrossItsArc()
    {
        LoadLevel();
        Projectile fragment = Shot();
        // The fragment prefab is itself a default shot. Once the parent expires, only fragments
        // remain in Shots.
        EnemyGun gun = Gun(Shot(p =>
        {
            p.DestroyTime = 0.5f;
            p.ExplodeAfterDestroy = true;
            p.ExplosionProjectilePrefab = fragment;
            p.ExplosionFragments = 3;
            p.ExplosionArc = 90f;
        }), new Vector3(40f, 40f, 0f));
        Projectile shot = Fire(gun);
        Play(0.55f);
        Assert.True(shot == null);
        Projectile[] fragments = Shots;
        Assert.Equal(3, fragments.Length);
        Vector2[] from = fragments.Select(f => (Vector2)f.transform.position).ToArray();
        Frames(5);
        // The rounded angles are -45, -15 and 15 degrees: steps of 30 (90 / 3) starting at -45.
        float[] angles = fragments.Select((f, i) => Mathf.Round(Vector2.SignedAngle(Vector2.right, (Vector2)f.transform.position - from[i]))).ToArray();
        Assert.Equal(new[] { -45f, -15f, 15f }, angles);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(0, false, false, false, 1)]
    [InlineData(0, false, true, true, 0)]
    [InlineData(28, false, false, true, 0)]
    [InlineData(28, true, false, false, 0)]
    [InlineData(9, false, false, true, 0)]
    public void ShotLeavesItsImpactWhereItHitsUnlessItPassesWhatItHits(int layer, bool collideWithEdge, bool survivesWalls, bool survives, int impacts)
    {
        LoadLevel();
        // Cases: a layer 0 hit destroys the shot and leaves one impact. SurvivesWallCollision
        // keeps it alive with no impact. Layer 28 lets it pass unless CollideWithScreenEdge is
        // set, which destroys it with no impact. Layer 9 during a cutscene lets it pass.
        Projectile shot = Fire(Gun(Shot(p => { p.CollideWithScreenEdge = collideWithEdge; p.SurvivesWallCollision = survivesWalls; }), new Vector3(40f, 40f, 0f)));
        Player.Get().Cutscene = layer == 9;
        // Any impact must appear at the contact point (55, 12).
        Send(shot, "OnCollisionEnter2D", new Collision2D(Solid(layer), new ContactPoint2D { point = new Vector2(55f, 12f) }));
        Frames(1);
        Assert.Equal(survives, shot != null);
        ProjectileImpactAnim[] left = Level.GetComponentsInChildren<ProjectileImpactAnim>();
        Assert.Equal(impacts, left.Length);
        Assert.All(left, i => Assert.Equal(new Vector3(55f, 12f, 0f), i.transform.position));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ShotFallingInWaterSplashesAndGoes()
    {
        LoadLevel();
        Projectile shot = Fire(Gun(Shot(), new Vector3(40f, 40f, 0f)));
        // A layer 4 trigger named Water fires the hide animation's Show trigger, moves the shot to
        // layer 16 and leaves one impact. The shot is gone within 0.25 seconds.
        Send(shot, "OnTriggerEnter2D", Solid(4, "Water"));
        Assert.Equal(new[] { "Show" }, shot.HideAnimation.FiredTriggers);
        Assert.Equal(16, shot.gameObject.layer);
        Assert.Single(Level.GetComponentsInChildren<ProjectileImpactAnim>());
        Play(0.25f);
        Assert.True(shot == null);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Only the ray that can hit the player has an EnemyContact on its sprite object. Its box
    /// collider is a trigger that the sprite scales.
    /// </summary>
    static RayGunCollision Ray(bool hit) => Asset(() =>
    {
        var r = New<RayGunCollision>("Ray");
        r.CollideWithPlayer = hit;
        r.RaySprite = New<TiledSpriteCollision>("Sprite", r, 2);
        r.RaySprite.UpdateEveryFrame = true;
        r.RaySprite.ParentSprite = r.RaySprite.gameObject.AddComponent<SpriteRenderer>();
        r.RaySprite.ParentSprite.sprite = new Sprite { pivot = new Vector2(0.5f, 0f) };
        r.RaySprite.BoxColliderToScale = r.RaySprite.gameObject.AddComponent<BoxCollider2D>();
        r.RaySprite.BoxColliderToScale.isTrigger = true;
        if (hit) r.RaySprite.gameObject.AddComponent<EnemyContact>();
        r.HitObject = Obj("Spark", r);
        return r;
    });

    EnemyScanner Scanner()
    {
        // A separate prefab is built for the scanning ray and for the hitting ray.
        RayGunCollision scanRay = Ray(false), hitRay = Ray(true);
        return Place(() =>
        {
            var s = New<EnemyScanner>("Scanner");
            // The scanner sits 30 units right of and 40 units above the player.
            s.transform.position = Player.Get().transform.position + new Vector3(30f, 40f, 0f);
            // The scanner turns its rays by the direction's angle; their beam runs along up.
            s.transform.rotation = Quaternion.Euler(0f, 0f, -90f);
            s.RayGunScanningPrefab = scanRay;
            s.RayGunHitPrefab = hitRay;
            s.BodySpriteAnim = s.gameObject.AddComponent<Animator>();
            s.TargetAnimator = New<Animator>("Target", s);
            return s;
        });
    }

    [Fact]
    public void ScannerLocksOnThePlayerItSeesAndItsRayKills()
    {
        LoadLevel();
        EnemyScanner scanner = Scanner();
        Collider2D body = BecomeForm(PlayerStates.Type.Robot);
        Frames(1);
        // After one frame the scanner holds 8 active rays.
        Assert.Equal(8, scanner.GetComponentsInChildren<RayGunCollision>().Length);
        Assert.Equal(0, scanner.BodySpriteAnim.GetInteger("State"));
        // Within 0.5 seconds it sees the player: State goes from 0 to 1 and the target moves onto
        // the body.
        Play(0.5f);
        Assert.Equal(1, scanner.BodySpriteAnim.GetInteger("State"));
        Assert.True(body.transform.position == scanner.TargetAnimator.transform.position);
        // The last ray, counting inactive ones, is still inactive at lock-on.
        RayGunCollision ray = scanner.GetComponentsInChildren<RayGunCollision>(true).Last();
        Assert.False(ray.gameObject.activeSelf);
        Play(2f);
        // Two seconds later it is active with its hit object, and its collider overlaps the body.
        Assert.True(ray.gameObject.activeSelf && ray.HitObject.activeSelf);
        Assert.True(ray.RaySprite.BoxColliderToScale.bounds.Intersects(body.bounds));
        Assert.False(Killed);
        // Contact is delivered by hand, and only then is the player killed.
        Send(ray.RaySprite, "OnTriggerStay2D", body);
        Assert.True(Killed);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void RayAimedAtItsTargetStopsAtAWallOnTheWay()
    {
        LoadLevel();
        Vector3 at = Player.Get().transform.position + new Vector3(30f, 40f, 0f);
        RayGunCollision ray = Place(() => Ray(false));
        (ray.transform.position, ray.FireAtObject) = (at, Obj("Target", Level));
        ray.FireAtObject.transform.position = at + new Vector3(40f, 0f, 0f);
        // A layer 0 wall is placed 20 units along the path.
        Solid(0).transform.position = at + new Vector3(20f, 0f, 0f);
        Frames(1);
        // The hit point and the sprite's height both stop at 19.5 units, short of the wall's
        // position at 20.
        Assert.Equal(at.x + 19.5f, ray.HitObject.transform.position.x, 2);
        Assert.Equal(19.5f, ray.RaySprite.ParentSprite.size.y, 2);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void ScannerDoesNotSeeThePlayerBehindAWallOrWhileUnhittable(int why)
    {
        LoadLevel();
        EnemyScanner scanner = Scanner();
        BecomeForm(PlayerStates.Type.Robot);
        // Case 0 puts a layer 0 solid midway, at (15, 20) on the way to (30, 40). Cases 1 and 2
        // use a layer 5 solid and make the player protected from death or put it in a cutscene.
        Solid(why == 0 ? 0 : 5).transform.position = Player.Get().transform.position + new Vector3(15f, 20f, 0f);
        Player.Get().ProtectedFromDeath = why == 1;
        Player.Get().Cutscene = why == 2;
        // In every case State stays 0 and the target stays hidden after 0.5 seconds.
        Play(0.5f);
        Assert.Equal(0, scanner.BodySpriteAnim.GetInteger("State"));
        Assert.False(scanner.TargetAnimator.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(PlayerStates.Type.Robot)]
    [InlineData(PlayerStates.Type.Rocket)]
    [InlineData(PlayerStates.Type.Energy)]
    public void DeadlyParticlesKillThePlayerInEachForm(PlayerStates.Type form)
    {
        LoadLevel();
        KillingParticle particles = Place(() => New<ParticleSystem>("Sparks").gameObject.AddComponent<KillingParticle>());
        Collider2D body = BecomeForm(form);
        // Hitting a layer 9 solid does not kill, but hitting the player's body object does, in
        // each form.
        Send(particles, "OnParticleCollision", Solid(9).gameObject);
        Assert.False(Killed);
        Send(particles, "OnParticleCollision", body.gameObject);
        Assert.True(Killed);
        Assert.Empty(Host.Exceptions);
    }
}
