/*
 * Exercises the rocket shooter stage end to end. RocketStageTest builds the stage into the loaded
 * level: an intro, a flight sequence that stays off until the intro ends and carries a ship
 * prefab, and a two-enemy squadron whose reward is a screw. Skip then holds Return past the intro
 * and returns the spawned ship. Each test loads "LevelRocket" with that builder and advances time.
 * It drives keys or simulated contacts, then asserts on player, camera, HUD, save and scene state.
 * Every test ends by asserting that Host recorded no exceptions.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Shared stage builder and helpers; derived tests call RocketStage inside their Load callback and
/// Skip once the level runs.
/// </summary>
public abstract class RocketStageTest : StageTest
{
    /// <summary>LevelRocket's stage as its scene holds it: the intro, the flight (off until the intro ends) with the ship prefab, and a squadron of two whose last enemy drops a screw.</summary>
    protected static Squadron RocketStage(GameObject level)
    {
        // The intro brings the robot in itself, without the teleport.
        level.GetComponent<LevelDefinition>().ShowIntroTeleportAnimation = false;
        // Flight and squadrons are built as loose objects and only parented under the level at the
        // end. The intro receives them as references rather than finding them in its own subtree.
        Sequence_Rocket flight = new GameObject("Flight").AddComponent<Sequence_Rocket>();
        flight.ScrollingPosition = Add<Rigidbody2D>(flight.gameObject, "Scroll");
        // The screen collider on layer 25 rides on the scrolling body; tests later hand it to
        // Touch on the squadron to start the attack.
        Add<BoxCollider2D>(flight.ScrollingPosition.gameObject, "Screen", layer: 25);
        flight.ShipStartPosition = GameBuilder.Child(flight.gameObject, "ShipStart");
        flight.ScrollingSpeed = 60f;
        flight.RocketPrefab = Ship();
        // The flight starts inactive; the intro switches it on, and Skip reads RocketInstance from
        // it afterwards.
        flight.gameObject.SetActive(false);
        var squadrons = new GameObject("Squadrons");
        Squadron squadron = Add<Squadron>(squadrons, "Squadron", 300f);
        // Two enemies: the reward test shoots enemies[0] and enemies[1] and expects the screw only
        // after the second.
        squadron.NumberOfEnemies = 2;
        squadron.EnemyPrefab = Enemy();
        // The squadron holds the screw's GameObject, not the component. The first test expects
        // that object inactive until the last enemy dies, then moved to that enemy's body and
        // reparented to the level.
        squadron.CollectibleToShow = Part<CollectibleScrew>(squadron.gameObject, "Reward").gameObject;
        Sequence_RocketIntro intro = Add<Sequence_RocketIntro>(level, "Intro");
        intro.RocketFlightObject = flight;
        // The intro gets the squadrons root as the object to activate; after Skip the squadron
        // must be active in the hierarchy.
        intro.SquadronsToActivate = squadrons;
        GameBuilder.Fill(intro.gameObject);
        flight.transform.SetParent(level.transform, false);
        squadrons.transform.SetParent(level.transform, false);
        // The squadron is returned so a Load callback can alter it further: the reward is cleared
        // at 206, and a path is added at 221.
        return squadron;
    }

    /// <summary>
    /// Ship prefab: the root holds the Rigidbody2D and PlayerRocket. A child collider on layer 9
    /// carries the sprite and animator, and an inactive fly-in mover, one gun with one muzzle, and
    /// back and front triggers are added as children.
    /// </summary>
    static PlayerRocket Ship()
    {
        var root = new GameObject("Rocket", typeof(Rigidbody2D));
        PlayerRocket ship = root.AddComponent<PlayerRocket>();
        ship.PlayerRB = root.GetComponent<Rigidbody2D>();
        Collider2D body = Add<BoxCollider2D>(root, "Ship", layer: 9);
        ship.PlayerSprite = body.gameObject.AddComponent<SpriteRenderer>();
        ship.RocketAnimator = body.gameObject.AddComponent<Animator>();
        // The fly-in moves only the body child in local space. It stays inactive during play; the
        // goal and timeout tests expect it switched on when the stage ends.
        MoveToPositionInTimeLerp flyIn = ship.LerpMovementScript = Add<MoveToPositionInTimeLerp>(root, "FlyIn");
        flyIn.Local = true;
        flyIn.ObjectToMove = body.gameObject;
        flyIn.Destination = GameBuilder.Child(root, "FlyTo");
        flyIn.gameObject.SetActive(false);
        // Speed 300 and prop destruction let a shot both run ahead of the ship and break an
        // enemy's DestructibleProp body when a collision is sent to it.
        Projectile shot = GameBuilder.Asset<Projectile>("Shot");
        shot.Speed = 300f;
        shot.Contact.DestroyingProps = true;
        ship.FireSystems = Add<PlayerRocketFireSystem>(root, "Guns");
        // One firing system with a single muzzle. With RepeaterFireTime 0.1, holding Space for 20
        // frames is expected to leave between 3 and 5 shots.
        ship.FireSystems.FiringSystems = new[] { new PlayerRocketFireSystem.FiringSystem { FiringPosition = new[] { GameBuilder.Child(root, "Muzzle") }, ProjectilePrefab = shot } };
        ship.TriggerBack = Add<TriggerContactUniversal>(root, "Back");
        ship.TriggerFront = Add<TriggerContactUniversal>(root, "Front");
        ship.MovementSpeed = 120f;
        ship.RepeaterFireTime = 0.1f;
        // Fill runs last, after every field has been set on the ship.
        GameBuilder.Fill(root);
        return ship;
    }

    /// <summary>
    /// Enemy prefab: a ShmupEnemy with a destructible body on layer 27. The body has a collider,
    /// and its explosion points, debris and destruction phases are all empty arrays.
    /// </summary>
    static ShmupEnemy Enemy()
    {
        ShmupEnemy enemy = new GameObject("Enemy").AddComponent<ShmupEnemy>();
        DestructibleProp body = enemy.DestructibleBodyPropObject = Add<DestructibleProp>(enemy.gameObject, "Body", layer: 27);
        body.gameObject.AddComponent<BoxCollider2D>();
        body.ExplosionPositions = new GameObject[0];
        body.Debris = new Rigidbody2D[0];
        body.DestructionPhases = new DestructibleProp.DestructionPhase[0];
        return enemy;
    }

    /// <summary>Holds Jump until the intro is skipped and the ship has flown in.</summary>
    protected static PlayerRocket Skip()
    {
        // Return is held for 65 frames and then 60 plain frames pass. By then the ship has been
        // spawned into Flight and its fly-in is over.
        Hold(KeyCode.Return, 65);
        Frames(60);
        return Get<Sequence_Rocket>("Flight").RocketInstance;
    }
}

public class RocketTests : RocketStageTest
{
    [Fact]
    public void SkippedIntroLeadsToTheShipWhichFliesFiresClearsASquadronAndEndsAtTheScrewGoal()
    {
        // The callback runs on the loaded level before play, so the stage, the Link helper and the
        // camera changes are in place on the first frame.
        Load("LevelRocket", level =>
        {
            RocketStage(level);
            // Link is checked at 106 to sit at the camera's x and y with z forced to 0.
            Part<LinkToActivePlayer>(level, "Link");
            // Raising the scroll body to local y 40 is what makes the camera's OldPosition.y read
            // 40 at 102, once the camera follows that body.
            level.transform.Find("Flight/Scroll").localPosition = new Vector3(0f, 40f, 0f);
            ((BoxCollider2D)level.GetComponent<LevelDefinition>().CameraBoundingBox).size = new Vector2(400f, 1000f);
        });
        Frames(5);
        Animator drill = Get<Sequence_RocketIntro>("Intro").DrillAnimator;
        // Five frames in, the intro is running as a cutscene with the timer frozen.
        Assert.True(P.Cutscene && P.FreezedTimer);
        PlayerRocket ship = Skip();
        Sequence_Rocket flight = Get<Sequence_Rocket>("Flight");
        Squadron squadron = Get<Squadron>("Squadron");
        // The drill animator was taken before skipping; skipping must fire exactly one trigger on
        // it.
        Assert.Equal(new[] { "AfterFall" }, drill.FiredTriggers);
        // During flight the walking player object is hidden and the player form is Rocket. The
        // camera follows the scrolling body instead of the player.
        Assert.False(P.gameObject.activeSelf);
        Assert.Equal(PlayerStates.Type.Rocket, PlayerStates.Instance.ActualForm);
        Assert.Same(flight.ScrollingPosition.gameObject, M.MainCamera.ObjectToFollow);
        Assert.Equal(40f, M.MainCamera.OldPosition.y);
        Assert.True(squadron.gameObject.activeInHierarchy);
        Assert.False(ship.LerpMovementScript.gameObject.activeSelf);
        Vector3 camera = M.MainCamera.transform.position;
        Assert.Equal(new Vector3(camera.x, camera.y, 0f), Get<LinkToActivePlayer>("Link").transform.position);

        // Holding Right for 10 frames must both move the scroll body forward and push the ship
        // above 100 units/s, close to its MovementSpeed of 120.
        float scrolled = flight.ScrollingPosition.position.x;
        Hold(KeyCode.RightArrow, 10);
        Assert.True(flight.ScrollingPosition.position.x > scrolled);
        Assert.True(ship.PlayerRB.velocity.x > 100f);
        // The player transform is kept on the ship, so level code that reads the player's position
        // sees the rocket.
        Assert.Equal(ship.transform.position, P.transform.position);
        Hold(KeyCode.Space, 20);
        // Shots are spawned under the level definition, so they are collected from there; the
        // first one must be ahead of the ship.
        Projectile[] shots = P.LevelDefinitionScript.GetComponentsInChildren<Projectile>();
        Assert.InRange(shots.Length, 3, 5);
        Assert.True(shots[0].transform.position.x > ship.transform.position.x);

        // Touching the squadron with the screen collider starts it, and 0.6 s later both enemies
        // are expected to exist as its children.
        Touch(squadron, flight.ScrollingPosition.GetComponentInChildren<Collider2D>());
        Seconds(0.6f);
        ShmupEnemy[] enemies = squadron.GetComponentsInChildren<ShmupEnemy>();
        Assert.Equal(2, enemies.Length);
        GameObject reward = squadron.CollectibleToShow;
        // Shot i is made to hit enemy i. After 3 frames the reward must still be hidden for i = 0
        // and shown for i = 1.
        for (int i = 0; i < 2; i++)
        {
            shots[i].SendMessage("OnCollisionEnter2D", new Collision2D(Body(enemies[i].DestructibleBodyPropObject), new ContactPoint2D()));
            Frames(3);
            Assert.Equal(i == 1, reward.activeSelf);
        }
        Assert.Equal(enemies[1].DestructibleBodyPropObject.transform.position, reward.transform.position);
        Assert.Same(P.LevelDefinitionScript.transform, reward.transform.parent);

        // The ship's sprite collecting the screw ends the stage. The HUD shows 1 screw, the player
        // is back in a cutscene, and the fly-out starts.
        Touch(reward.GetComponent<CollectibleScrew>(), ship.PlayerSprite);
        Frames(1);
        Assert.Equal(1, M.IngameBarInstance.ActualScrews);
        Assert.True(P.Cutscene && P.gameObject.activeSelf);
        Assert.True(ship.LerpMovementScript.gameObject.activeSelf);
        Seconds(1.5f);
        Assert.True(M.NextLevelInstance.gameObject.activeSelf);
        // After 1.5 s the next-level screen is up, and slot 0 has exactly one record for
        // LevelRocket holding 1 collected item.
        Assert.Equal(1, SaveManager.Instance.State.Slots[0].LevelStates.Single(s => s.LevelName == "LevelRocket").CollectedItems);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ShipDiesOnContactOrCrushAndTheStageRestartsWithoutTheIntro(bool crushed)
    {
        Load("LevelRocket", level => { RocketStage(level); Part<EnemyContact>(level, "Spike"); });
        Frames(5);
        LevelDefinition level = P.LevelDefinitionScript;
        PlayerRocket ship = Skip();
        // A crush is simulated by the same wall touching the back and front triggers. Otherwise
        // the spike's stay-contact hits the sprite.
        if (crushed)
        {
            Transform wall = new GameObject("Wall").transform;
            Touch(ship.TriggerBack, wall);
            Touch(ship.TriggerFront, wall);
        }
        else Touch(Get<EnemyContact>("Spike"), ship.PlayerSprite, "OnTriggerStay2D");
        // Two frames later the ship is gone and a cutscene runs. After 2.5 s a new level
        // definition exists, meaning the stage was reloaded.
        Frames(2);
        Assert.False(ship.gameObject.activeSelf);
        Assert.True(P.Cutscene);
        Seconds(2.5f);
        Assert.NotSame(level, P.LevelDefinitionScript);
        // On the reloaded stage the drill shows only AfterFall and the rocket is already active,
        // so the intro was not played again.
        Assert.Equal(new[] { "AfterFall" }, Get<Sequence_RocketIntro>("Intro").DrillAnimator.FiredTriggers);
        Assert.True(Get<Sequence_Rocket>("Flight").RocketInstance.gameObject.activeSelf);
        Assert.Equal(PlayerStates.Type.Rocket, PlayerStates.Instance.ActualForm);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ShipLosesAHeartAndBlinksWhileProtected()
    {
        // Difficulty -1 is passed to Load, and the spike touches the sprite twice in a row;
        // afterwards the HUD must show 2 hearts.
        Load("LevelRocket", level => { RocketStage(level); Part<EnemyContact>(level, "Spike"); }, difficulty: -1);
        Frames(5);
        PlayerRocket ship = Skip();
        EnemyContact spike = Get<EnemyContact>("Spike");
        Touch(spike, ship.PlayerSprite, "OnTriggerStay2D");
        Touch(spike, ship.PlayerSprite, "OnTriggerStay2D");
        Assert.Equal(2, M.IngameBarInstance.GetHeats());
        bool blinked = false;
        // Up to 120 frames are stepped while protection lasts, recording whether the sprite alpha
        // hit 0 on any of them. Protection must end inside that window with the sprite fully
        // visible again.
        for (int i = 0; i < 120 && P.ProtectedFromDeath; i++, Frames(1)) blinked |= ship.PlayerSprite.color.a == 0f;
        Assert.True(blinked);
        Assert.False(P.ProtectedFromDeath);
        Assert.Equal(1f, ship.PlayerSprite.color.a);
        Assert.True(ship.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void StageEndsWhenItsTimeRunsOut()
    {
        // A 2-second time limit. After Skip the player is out of the cutscene, and after 2 s the
        // next-level screen is up.
        Load("LevelRocket", level => { RocketStage(level); level.GetComponent<LevelDefinition>().TimeToFinish = 2f; });
        Frames(5);
        PlayerRocket ship = Skip();
        Assert.False(P.Cutscene);
        Seconds(2f);
        Assert.True(M.NextLevelInstance.gameObject.activeSelf);
        // The HUD time is exactly 2, the limit, and the ship's fly-out has started.
        Assert.Equal(2f, M.IngameBarInstance.ActualTime);
        Assert.True(ship.LerpMovementScript.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void SquadronWithoutARewardSendsItsEnemies()
    {
        // With CollectibleToShow null, starting the squadron must still spawn both enemies without
        // an exception.
        Load("LevelRocket", level => RocketStage(level).CollectibleToShow = null);
        Frames(5);
        Skip();
        Squadron squadron = Get<Squadron>("Squadron");
        Touch(squadron, Get<Sequence_Rocket>("Flight").ScrollingPosition.GetComponentInChildren<Collider2D>());
        Seconds(0.6f);
        Assert.Equal(2, squadron.GetComponentsInChildren<ShmupEnemy>().Length);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void SquadronWithAnEnemyFlownThroughDropsNoRewardAndSwitchesOff()
    {
        Load("LevelRocket", level =>
        {
            // The path is added as a child of the squadron, so GetComponentInParent finds the
            // squadron for it. It runs for 1 s from the origin to x = -50.
            PathMovement path = Add<PathMovement>(RocketStage(level).gameObject, "Path");
            path.GetComponentInParent<Squadron>().Path = path;
            path.TrackTime = 1f;
            path.Positions = new[] { new PathMovement.IntPosition(), new PathMovement.IntPosition { x = -50 } };
        });
        Frames(5);
        Skip();
        Squadron squadron = Get<Squadron>("Squadron");
        Touch(squadron, Get<Sequence_Rocket>("Flight").ScrollingPosition.GetComponentInChildren<Collider2D>());
        // Holding Space for 2 frames fires a shot early, and 0.3 s later the first enemy must have
        // moved left of the squadron's x plus 128 minus 50.
        Hold(KeyCode.Space, 2);
        Seconds(0.3f);
        ShmupEnemy first = squadron.GetComponentInChildren<ShmupEnemy>();
        Assert.True(first.transform.position.x < squadron.transform.position.x + 128f - 50f);
        // Only the first enemy is shot; the other gets through. After 2.5 s the squadron is
        // switched off, and its reward was never shown.
        P.LevelDefinitionScript.GetComponentInChildren<Projectile>().SendMessage("OnCollisionEnter2D", new Collision2D(Body(first.DestructibleBodyPropObject), new ContactPoint2D()));
        Seconds(2.5f);
        Assert.False(squadron.gameObject.activeSelf);
        Assert.False(squadron.CollectibleToShow.activeSelf);
        Assert.Empty(Host.Exceptions);
    }
}
