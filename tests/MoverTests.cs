/*
 * Drives the level's movers (paths, point-to-point moves, loops, blends, followers, crates and
 * spawners) frame by frame and checks where their objects end up. Each test builds inactive
 * objects, sets fields through With or Make, activates them and then advances the host with
 * Frames, Run or Host.Frame. The checks compare positions, rotations and scales against values
 * worked out from the configured times. Every test also ends by asserting that the host recorded
 * no exceptions.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class MoverTests : LevelObjectTest
{
    /// <summary>
    /// Builds a path point at grid index x, with an optional pause once the enemy reaches it.
    /// </summary>
    static PathMovement.IntPosition P(int x, float waitAtEnd = 0f) => new PathMovement.IntPosition { x = x, WaitTimeAtEnd = waitAtEnd };

    /// <summary>
    /// Makes an inactive path that spawns a Saw prefab as its enemy; the path stays inactive until
    /// the test activates it.
    /// </summary>
    PathMovement Path(bool looped, params PathMovement.IntPosition[] points) =>
        Off("Path", typeof(PathMovement)).GetComponent<PathMovement>().With(p => (p.Positions, p.Looped, p.EnemyPrefab) = (points, looped, Prefab("Saw")));

    /// <summary>
    /// Shorthand for a point on the z = 0 plane; several tests also pack two unrelated numbers into
    /// it so that Near can compare both at once.
    /// </summary>
    static Vector3 X(float x, float y = 0f) => new Vector3(x, y, 0f);

    (GameObject, GameObject) Pair(Vector3 at, Vector3 to)
    {
        GameObject a = Off("A"), b = Off("B");
        (a.transform.position, b.transform.position) = (at, to);
        return (a, b);
    }

    [Fact]
    public void PathMovesItsEnemyAlongTheGridWithWaitsAndDropsItsEditorHelpers()
    {
        Play();
        // Looped path from grid 0 to grid 2, pausing for 1 s at the far end.
        PathMovement path = Path(true, P(0), P(2, 1f));
        path.gameObject.AddComponent<PathMovementEditor>();
        var (mine, other) = Pair(X(0f), X(0f));
        // Only the helper folder whose name starts with this path's name should be removed on
        // activation; the Saw one must survive.
        mine.AddComponent<HelperFolder>().Name = "Path_TrackPoints";
        other.AddComponent<HelperFolder>().Name = "Saw_TrackPoints";
        foreach (GameObject h in new[] { mine, other }) { h.tag = "Helpers"; h.SetActive(true); }
        Activate(path.gameObject);
        Assert.Null(path.GetComponent<PathMovementEditor>());
        // Unity overloads == so that destroyed objects compare equal to null, which Assert.Null
        // would not see.
        Assert.True(mine == null && other != null);
        Transform saw = path.EnemyInstance.transform;
        Assert.Same(path.transform, saw.parent);
        Frames(49);
        // The expected values show the second point at x 8; after 49 frames the saw has covered
        // 1/1.5 of that leg, about 5.33.
        Assert.Equal(8f / 1.5f, saw.position.x, 0.05f);
        Frames(50);
        // At 99 frames the saw sits on the far point, inside its 1 s wait.
        Assert.Equal(8f, saw.position.x, 0.05f);
        Frames(70);
        // At 169 frames the loop is heading back, so x = 8 − 8 × 0.9 / 1.5 = 3.2.
        Assert.Equal(8f - 8f * 0.9f / 1.5f, saw.position.x, 0.05f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PathsWithNoTimeLeftToTravelOrOnePointStayStill()
    {
        Play();
        // The first path spends 4 s waiting at its end, which leaves no time to travel; the second
        // has only one point. The test expects neither of them to build a track or spawn an enemy.
        PathMovement[] paths = { Path(true, P(0), P(2, 4f)), Path(true, P(0)) };
        foreach (PathMovement p in paths) Activate(p.gameObject);
        Frames(5);
        Assert.All(paths, p => Assert.True(p.Track.Count == 0 && p.EnemyInstance == null));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PathAddsItsSineOffsetCropsItsTimeGivesItsPhaseAndRunsOnlyOnce()
    {
        Play();
        // A single downward sine wave of amplitude 4 on an open path that is set to run only once.
        PathMovement path = Path(false, P(0), P(4)).With(p => (p.NumberOfSinWaves, p.SinusAmplitude, p.SinType, p.OnlyOnce) = (1, X(0f, 4f), PathMovement.SinTypes.Down, true));
        // The phase reader sits on a child of the path and writes the path's progress into the
        // animator float named Phase.
        Animator phase = Off("Phase", path.gameObject, typeof(GetPathSinusToAnimator), typeof(Animator)).GetComponent<Animator>();
        phase.GetComponent<GetPathSinusToAnimator>().With(g => (g.AnimatorToSet, g.AnimatorFloatName) = (phase, "Phase"));
        Activate(path.gameObject);
        Frames(49);
        // Midway through the run the wave is at its full downward offset of −4 and the phase reads
        // 0.5.
        Near(X(4f, -4f), path.EnemyInstance.transform.position);
        Assert.Equal(0.5f, phase.GetFloat("Phase"), 0.02f);
        path.CropActualTime = true;
        // With cropping on, a limiter of 0 to 0.5 caps the travel at x 8, and the limiter object
        // switches itself off once applied.
        var limit = Make<LimitPathMovement>(l => (l.PathToSet, l.NewLimitMinMax) = (path, new Vector2(0f, 0.5f)));
        Assert.False(limit.gameObject.activeSelf);
        Frames(100);
        Assert.Equal(8f, path.EnemyInstance.transform.position.x, 0.01f);
        path.CropActualTime = false;
        // With cropping off again, the run finishes, and OnlyOnce on an unlooped path deactivates
        // the path object.
        Frames(110);
        Assert.False(path.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TimeMultiplierControllerEasesPathsAndMovesFromInToOutAfterItsDelay()
    {
        Play();
        PathMovement path = Path(true, P(0), P(1));
        // The controller delays 0.5 s and then eases its paths and movers over 1 s toward the out
        // multiplier of 2.
        var move = Make<MoveToPosition>(m => m.gameObject.AddComponent<PathTimeMultiplierController>()
            .With(c => (c.Paths, c.Movements, c.OutMultiplier, c.Delay, c.TimeToReach) = (new[] { path }, new[] { m }, 2f, 0.5f, 1f)));
        path.gameObject.SetActive(true);
        Frames(24);
        // Before the delay ends the path's multiplier is still at 0.
        Assert.Equal(0f, path.TimeMultiplier, 0.001f);
        Frames(40);
        // After 64 frames the mover is 0.8 of the way from 0 to 2, giving a multiplier of 1.6.
        Assert.Equal(1.6f, move.SpeedMultiplier, 0.001f);
        Frames(20);
        Assert.Equal(2f, path.TimeMultiplier);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void LoopMovementPingPongsAtItsCycleTimeAndFacesItsWay()
    {
        Play();
        var (a, b) = Pair(X(0f), X(16f));
        var (c, d) = Pair(X(0f), X(3f));
        Transform box = Off("Box").transform;
        Rigidbody2D cart = Off("Cart", typeof(Rigidbody2D)).GetComponent<Rigidbody2D>();
        // The cart runs 0 to 3 every 0.75 s without ping-pong and starts from B, and it is moved
        // through its rigidbody.
        Make<LoopMovement>(l => (l.PointA, l.PointB, l.ObjectToMove, l.RbToMove, l.StartingFromAToB, l.CycleTime, l.PingPong) = (c, d, cart.gameObject, cart, false, 0.75f, false));
        // The box ping-pongs over 16 units in 4 s, and its x scale shows which way it faces.
        Make<LoopMovement>(l => (l.PointA, l.PointB, l.ObjectToMove, l.StartingFromAToB, l.CycleTime, l.SwitchingXDirection) = (a, b, box.gameObject, true, 4f, true));
        // Run adds velocity × deltaTime to the cart each frame so that the velocity the mover sets
        // actually shifts the body.
        void Run(int frames) { for (int i = 0; i < frames; i++) { Host.Frame(); cart.position += cart.velocity * Time.deltaTime; } }
        Run(49);
        // After 49 frames the box is at x 8 and faces left (scale −1).
        Near(X(8f, -1f), X(box.position.x, box.localScale.x));
        // The expected cart x works out to 3 − (50 × 0.08 − 3) = 3 − 1 = 2.
        Near(X(3f - (50 * 0.08f - 3f)), cart.position);
        Run(75);
        // After 124 frames the box is at x 12 and facing right again.
        Near(X(12f, 1f), X(box.position.x, box.localScale.x));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void MoveToPositionReachesItsDestinationInTimeTurnsAndBouncesAtTheEnd()
    {
        Play();
        var (box, target) = Pair(X(0f), X(10f));
        // The box should take on the target's 60° turn as it goes.
        target.transform.localEulerAngles = new Vector3(0f, 0f, 60f);
        var bounce = Make<BounceMovement>(o => o.ObjectToShow = Off("Dust"));
        var move = Make<MoveToPosition>(m => (m.ObjectToMove, m.Destination, m.TimeToReachPos, m.EndBounce) = (box, target, 1.5f, bounce));
        Frames(24);
        // A third of the way through the 1.5 s, both x and the angle stand at a third of their
        // targets: 10/3 and 20°.
        Near(X(10f, 60f) / 3f, X(box.transform.position.x, box.transform.localEulerAngles.z), 0.1f);
        Frames(54);
        Assert.False(move.gameObject.activeSelf);
        Near(target.transform.position, box.transform.position);
        Assert.Equal(60f, box.transform.localEulerAngles.z, 0.01f);
        Assert.True(bounce.ObjectToShow.activeSelf);
        // On arrival the bounce is triggered and shows its dust object; its timer is expected just
        // under 10.
        Assert.InRange(bounce.ActualTime, 9.85f, 10f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void MoveToPositionArrivesWithABodyOnItsLastPhysicsStep()
    {
        Play();
        var (_, target) = Pair(X(0f), X(10f));
        target.transform.localEulerAngles = new Vector3(0f, 0f, 60f);
        // Here the mover moves itself and has a Rigidbody2D, so it steers by setting velocity
        // instead of writing the transform.
        var move = Make<MoveToPosition>(m => (m.ObjectToMove, m.Destination, m.TimeToReachPos) = (m.gameObject, target, 1f), typeof(Rigidbody2D));
        Rigidbody2D body = move.GetComponent<Rigidbody2D>();
        // The loop is capped at 60 frames; it stops early once the mover has deactivated itself on
        // arrival.
        for (int i = 0; i < 60 && move.gameObject.activeSelf; i++)
        {
            Host.Frame();
            // The physics engine's step after FixedUpdate, while the mover drives the body.
            if (move.gameObject.activeSelf) body.position += body.velocity * Time.fixedDeltaTime;
        }
        Assert.False(move.gameObject.activeSelf);
        Near(target.transform.position, move.transform.position);
        Assert.Equal(60f, move.transform.eulerAngles.z, 0.01f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void MoveToPositionEasesInToItsSpeedAndNoFurther()
    {
        Play();
        var (box, target) = Pair(X(0f), X(100f));
        // Speed is 10, reached over a 0.5 s ease-in, with the target far enough away that it is
        // never reached.
        Make<MoveToPosition>(m => (m.ObjectToMove, m.Destination, m.Speed, m.EaseInTime) = (box, target, 10f, 0.5f));
        Frames(99);
        // x = 10 × (2 − 0.25) = 17.5: ramping up linearly over 0.5 s covers only half of what full
        // speed would, so the box ends 10 × 0.25 behind.
        Assert.Equal(10f * (2f - 0.25f), box.transform.position.x, 0.2f);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(MoveToPositionInTimeLerp.Eases.Linear, 0.5f)]
    [InlineData(MoveToPositionInTimeLerp.Eases.InOut, 0.5f)]
    [InlineData(MoveToPositionInTimeLerp.Eases.In, 0.2929f)]
    [InlineData(MoveToPositionInTimeLerp.Eases.Out, 0.7071f)]
    public void MoveInTimeLerpMovesTurnsAndScalesAlongItsEase(MoveToPositionInTimeLerp.Eases ease, float half)
    {
        Play();
        var (box, target) = Pair(X(0f), X(10f));
        var move = Make<MoveToPositionInTimeLerp>(m => (m.ObjectToMove, m.Destination, m.TimeToReachPos, m.EaseInOut, m.EndRotation, m.EndScale, m.ResetRotationAtEnd)
            = (box, target, 1f, ease, 90f, new Vector2(3f, 3f), true));
        Frames(24);
        Near(new Vector3(10f, 90f, 2f) * half, new Vector3(box.transform.position.x, box.transform.localEulerAngles.z, box.transform.localScale.y - 1f), 0.1f);
        Frames(26);
        Assert.False(move.gameObject.activeSelf);
        Near(X(10f), box.transform.position);
        // ResetRotationAtEnd puts the angle back to 0 once the move completes.
        Assert.Equal(0f, box.transform.localEulerAngles.z);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void InterpolatePositionsBlendsTowardTheChosenPointAsSetNewAndSequencesChoose()
    {
        Play();
        var (a, b) = Pair(X(10f), X(0f, 10f));
        Transform box = Off("Box").transform;
        // With LerpMovement 0 the blend moves linearly toward the first point over 1 s.
        var blend = Make<InterpolatePositions>(i => (i.ObjectToMove, i.TimeToReachPos, i.LerpMovement, i.Positions) = (box.gameObject, 1f, 0f,
            new List<InterpolatePositions.PositionObject> { new() { PosObj = a }, new() { PosObj = b } }));
        Frames(24);
        Near(X(5f), box.position);
        Frames(30);
        Near(X(10f), box.position);

        // Setting index 1 jumps the box straight to b, and the setter object deactivates itself.
        var setNew = Make<InterpolatePositionSetNew>(s => (s.InterpolatePositionsScript, s.PosIndexToReach) = (blend, 1));
        Assert.False(setNew.gameObject.activeSelf);
        Near(X(0f, 10f), box.position);

        // The sequence waits 0.2 s, goes to index 1, then after a 0.5 s pause returns to index 0
        // over 1 s.
        var seq = Make<InterpolatePositionsSequence>(s => (s.PositionsScript, s.InitialDelay, s.TrackDuration, s.Positions) = (blend, 0.2f, 2f,
            new List<InterpolatePositionsSequence.TrackPosition> { new() { ManualIndex = 1 }, new() { Delay = 0.5f, ManualIndex = 0, ManualTime = 1f } }));
        Frames(30);
        Near(X(0f, 10f), box.position);
        Frames(25);
        // Partway through that return the box sits between (0, 10) and (10, 0), around (4.1, 5.9).
        Near(X(4.1f, 5.9f), box.position, 0.3f);
        Frames(60);
        Assert.False(seq.gameObject.activeSelf);
        Near(X(10f), box.position);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void SequenceTimingsShareTheTrackDurationByLength()
    {
        Play();
        var (a, b) = Pair(X(2f), X(8f));
        var blend = Off("Blend", typeof(InterpolatePositions)).GetComponent<InterpolatePositions>();
        blend.Positions = new List<InterpolatePositions.PositionObject> { new() { PosObj = a }, new() { PosObj = b } };
        var seq = Off("Sequence", typeof(InterpolatePositionsSequence)).GetComponent<InterpolatePositionsSequence>().With(s => (s.PositionsScript, s.TrackDuration) = (blend, 4f));
        // Calls the private editor-mode setup, which measures the track and fills in each entry's
        // delay and time.
        typeof(InterpolatePositionsSequence).GetMethod("EditorModeSetPositions", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(seq, null);
        // The length of 8 counts 2 units from the origin to a plus 6 from a to b.
        Assert.Equal(8f, seq.TrackLength);
        Assert.Equal(new[] { 0f, 1f }, seq.Positions.ConvertAll(p => p.Delay));
        // The 4 s duration is split by length: 2/8 gives 1 s and 6/8 gives 3 s, and the second
        // entry's delay equals the first entry's 1 s.
        Assert.Equal(new[] { 1f, 3f }, seq.Positions.ConvertAll(p => p.ManualTime));
    }

    [Fact]
    public void FollowerReplaysItsTargetsPathAfterTheDelayAndGoesWhenItEnds()
    {
        Play();
        GameObject prefab = Prefab("Ghost", typeof(Follower));
        prefab.GetComponent<Follower>().ObjectToMove = GameBuilder.Child(prefab, "Body");
        var runner = Make<SetFollower>(s => s.FollowerPrefab = prefab.GetComponent<Follower>());
        // The follower is spawned into the level and starts with its body hidden.
        Follower follower = Level.GetComponentInChildren<Follower>(true);
        Assert.False(follower.ObjectToMove.activeSelf);
        // The runner moves 0.1 per frame while the follower records its path.
        for (int i = 0; i < 40; i++) { runner.transform.position += X(0.1f); Host.Frame(); }
        Assert.True(follower.ObjectToMove.activeSelf);
        // The follower replays that path, trailing the runner by 0.3 × 5 = 1.5 units.
        Assert.Equal(0.3f * 5f, runner.transform.position.x - follower.ObjectToMove.transform.position.x, 0.1f);
        runner.gameObject.SetActive(false);
        Frames(40);
        // Once the runner is gone the follower destroys itself; == is used because Unity reports
        // destroyed objects as null.
        Assert.True(follower == null);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void FollowersKeepTheirPlaceByThePlayerAndTheirParent()
    {
        Play();
        Transform player = Player.Get().transform;
        player.position = X(30f, 50f);
        var (a, b) = Pair(X(0f), X(100f));
        var line = Make<FollowPlayerPositionOnLine>(l => (l.LimitA, l.LimitB) = (a, b));
        // The line follower takes the player's x clamped between its limits, and ignores the
        // player's y.
        Near(X(30f), line.transform.position);
        var drone = Make<FollowPlayerFromDistance>(d => d.transform.position = X(300f, 50f), typeof(Rigidbody2D));
        Frames(500);
        // After settling, the drone stays 128 units from a point offset (−40 × facing, 64) from
        // the player.
        Assert.Equal(128f, (drone.transform.position - player.position - X(-40f * player.localScale.x, 64f)).magnitude, 1f);
        player.position = X(150f);
        Frames(2);
        // A player at x 150 is clamped to the line's end at 100.
        Near(X(100f), line.transform.position);

        var plain = Make<RBFollowParent>(r => r.ObjectToFollow = b);
        var body = Make<RBFollowParent>(r => r.ObjectToFollow = b, typeof(Rigidbody2D));
        b.transform.position = X(110f);
        Frames(2);
        Near(X(110f), plain.transform.position);
        // Without a body the follower copies the position; with one it is driven by velocity, 150
        // along x for this 10-unit jump.
        Near(new Vector2(150f, 0f), body.GetComponent<Rigidbody2D>().velocity);
        b.transform.position = X(100.1f);
        Frames(2);
        Near(X(100.1f), body.transform.position);
        // Within 0.1 of the parent the body snaps into place and its velocity is zeroed.
        Near(Vector2.zero, body.GetComponent<Rigidbody2D>().velocity);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void MovingCrateDampsItsSlidingAndCapsItsSpeed()
    {
        Play();
        var rb = Make<Rigidbody2D>(null, typeof(MovingCrate));
        rb.velocity = new Vector2(10f, 10f);
        float start = Time.fixedTime;
        Frames(3);
        // Horizontal speed drops by 0.9 per fixed step; the step count comes from the elapsed
        // fixedTime divided by 0.02 s, while vertical speed is left untouched.
        Assert.Equal(10f * Mathf.Pow(0.9f, Mathf.RoundToInt((Time.fixedTime - start) / 0.02f)), rb.velocity.x, 0.01f);
        Assert.Equal(10f, rb.velocity.y, 0.001f);
        (rb.GetComponent<MovingCrate>().VelocityLimit, rb.velocity) = (5f, new Vector2(0f, 20f));
        Frames(2);
        // Once VelocityLimit is set, (0, 20) is clamped to a magnitude of 5.
        Assert.Equal(5f, rb.velocity.magnitude, 0.001f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void RespawnerAndInstantiatorSpawnIntoTheLevel()
    {
        Play();
        var sensor = Make<TriggerContactUniversal>();
        // The respawner spawns its crate at once on activation, placed at its own position.
        Make<Respawner>(r => (r.transform.position, r.PrefabToSpawn, r.TriggerToCheck) = (X(7f), Prefab("Crate"), sensor));
        GameObject first = Level.transform.Find("Crate(Clone)").gameObject;
        Near(X(7f), first.transform.position);
        Object.Destroy(first);
        // While the trigger reports contact, the respawner is expected not to replace the
        // destroyed crate.
        sensor.InContact = 1;
        Frames(40);
        Assert.True(Level.transform.Find("Crate(Clone)") == null);
        sensor.InContact = 0;
        Frames(1);
        // Once contact clears, a new crate appears within one frame.
        Assert.NotNull(Level.transform.Find("Crate(Clone)"));

        GameObject prefab = Prefab("Spark");
        // The prefab is inactive, yet the spawned copy is checked to be active.
        prefab.SetActive(false);
        var spawner = Make<Instantiator>(i =>
        {
            (i.transform.position, i.transform.localScale, i.transform.localEulerAngles) = (X(3f, 4f), new Vector3(2f, 2f, 1f), new Vector3(0f, 0f, 30f));
            (i.Prefab, i.SetPositionToInstantiator, i.SetRotationToInstantiator) = (prefab, true, true);
        });
        // The instantiator spawns and then switches itself off, and the copy takes its position,
        // scale and 30° rotation.
        Assert.False(spawner.gameObject.activeSelf);
        Transform spark = Level.transform.Find("Spark(Clone)");
        Assert.True(spark.gameObject.activeSelf);
        Near(X(3f, 4f), spark.position);
        Near(new Vector3(2f, 2f, 1f), spark.localScale);
        Assert.Equal(30f, spark.eulerAngles.z, 0.01f);
        Assert.Empty(Host.Exceptions);
    }
}
