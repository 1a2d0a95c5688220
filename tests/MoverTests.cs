using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class MoverTests : LevelObjectTest
{
    static PathMovement.IntPosition P(int x, float waitAtEnd = 0f) => new PathMovement.IntPosition { x = x, WaitTimeAtEnd = waitAtEnd };

    PathMovement Path(bool looped, params PathMovement.IntPosition[] points) => Off("Path", typeof(PathMovement)).GetComponent<PathMovement>()
        .With(p => { p.Positions = points; p.Looped = looped; p.EnemyPrefab = Prefab("Saw"); });

    static Vector3 X(float x, float y = 0f) => new Vector3(x, y, 0f);

    [Fact]
    public void PathMovesItsEnemyAlongTheGridWithWaitsAndDropsItsEditorHelpers()
    {
        Load();
        PathMovement path = Path(true, P(0), P(2, 1f));
        path.gameObject.AddComponent<PathMovementEditor>();
        GameObject mine = Off("Points", typeof(HelperFolder)), other = Off("Others", typeof(HelperFolder));
        mine.GetComponent<HelperFolder>().Name = "Path_TrackPoints";
        other.GetComponent<HelperFolder>().Name = "Saw_TrackPoints";
        foreach (GameObject h in new[] { mine, other }) { h.tag = "Helpers"; h.SetActive(true); }
        Activate(path.gameObject, false);
        Assert.Null(path.GetComponent<PathMovementEditor>());
        Assert.True(mine == null && other != null);
        Transform saw = path.EnemyInstance.transform;
        Assert.Same(path.transform, saw.parent);
        Frames(49);
        Assert.Equal(8f / 1.5f, saw.position.x, 0.05f);
        Frames(50);
        Assert.Equal(8f, saw.position.x, 0.05f);
        Frames(70);
        Assert.Equal(8f - 8f * 0.9f / 1.5f, saw.position.x, 0.05f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PathAddsItsSineOffsetCropsItsTimeGivesItsPhaseAndRunsOnlyOnce()
    {
        Load();
        PathMovement path = Path(false, P(0), P(4)).With(p => { p.NumberOfSinWaves = 1; p.SinusAmplitude = X(0f, 4f); p.SinType = PathMovement.SinTypes.Down; p.OnlyOnce = true; });
        GameObject phase = Off("Phase", path.gameObject, typeof(GetPathSinusToAnimator), typeof(Animator));
        phase.GetComponent<GetPathSinusToAnimator>().With(g => { g.AnimatorToSet = phase.GetComponent<Animator>(); g.AnimatorFloatName = "Phase"; });
        Activate(path.gameObject, false);
        Frames(49);
        Near(X(4f, -4f), path.EnemyInstance.transform.position);
        Assert.Equal(0.5f, phase.GetComponent<Animator>().GetFloat("Phase"), 0.02f);

        path.CropActualTime = true;
        GameObject limit = Off("Limit", typeof(LimitPathMovement));
        limit.GetComponent<LimitPathMovement>().With(l => { l.PathToSet = path; l.NewLimitMinMax = new Vector2(0f, 0.5f); });
        Activate(limit, false);
        Assert.False(limit.activeSelf);
        Frames(100);
        Assert.Equal(8f, path.EnemyInstance.transform.position.x, 0.01f);
        path.CropActualTime = false;
        Frames(110);
        Assert.False(path.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TimeMultiplierControllerEasesPathsAndMovesFromInToOutAfterItsDelay()
    {
        Load();
        PathMovement path = Path(true, P(0), P(1));
        GameObject go = Off("Speed", typeof(PathTimeMultiplierController), typeof(MoveToPosition));
        go.GetComponent<PathTimeMultiplierController>().With(c => { c.Paths = new[] { path }; c.Movements = new[] { go.GetComponent<MoveToPosition>() }; c.OutMultiplier = 2f; c.Delay = 0.5f; c.TimeToReach = 1f; });
        Activate(go, false);
        path.gameObject.SetActive(true);
        Frames(24);
        Assert.Equal(0f, path.TimeMultiplier, 0.001f);
        Frames(40);
        Assert.Equal(1.6f, go.GetComponent<MoveToPosition>().SpeedMultiplier, 0.001f);
        Frames(20);
        Assert.Equal(2f, path.TimeMultiplier);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void LoopMovementPingPongsAtItsCycleTimeAndFacesItsWay()
    {
        Load();
        GameObject a = Off("A"), b = Off("B"), box = Off("Box");
        b.transform.position = X(16f);
        GameObject go = Off("Loop", typeof(LoopMovement));
        go.GetComponent<LoopMovement>().With(l => { l.PointA = a; l.PointB = b; l.ObjectToMove = box; l.StartingFromAToB = true; l.CycleTime = 4f; l.SwitchingXDirection = true; });
        Activate(go, false);
        Frames(49);
        Assert.Equal(8f, box.transform.position.x, 0.01f);
        Assert.Equal(-1f, box.transform.localScale.x);
        Frames(75);
        Assert.Equal(12f, box.transform.position.x, 0.01f);
        Assert.Equal(1f, box.transform.localScale.x);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void MoveToPositionReachesItsDestinationInTimeTurnsAndBouncesAtTheEnd()
    {
        Load();
        GameObject box = Off("Box"), target = Off("Target"), bounce = Off("Bounce", typeof(BounceMovement));
        target.transform.position = X(10f);
        target.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
        Activate(bounce);
        bounce.GetComponent<BounceMovement>().ObjectToShow.SetActive(false);
        GameObject go = Off("Move", typeof(MoveToPosition));
        go.GetComponent<MoveToPosition>().With(m => { m.ObjectToMove = box; m.Destination = target; m.TimeToReachPos = 1.01f; m.EndBounce = bounce.GetComponent<BounceMovement>(); });
        Activate(go, false);
        Frames(24);
        Assert.Equal(5f / 1.01f, box.transform.position.x, 0.01f);
        Assert.Equal(45f / 1.01f, box.transform.localEulerAngles.z, 0.1f);
        Frames(30);
        Assert.False(go.activeSelf);
        Near(target.transform.position, box.transform.position);
        Assert.Equal(90f, box.transform.localEulerAngles.z, 0.01f);
        Assert.True(bounce.GetComponent<BounceMovement>().ObjectToShow.activeSelf);
        Assert.InRange(bounce.GetComponent<BounceMovement>().ActualTime, 9.85f, 10f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void MoveToPositionEasesInToItsSpeedAndNoFurther()
    {
        Load();
        GameObject box = Off("Box"), target = Off("Target");
        target.transform.position = X(100f);
        GameObject go = Off("Move", typeof(MoveToPosition));
        go.GetComponent<MoveToPosition>().With(m => { m.ObjectToMove = box; m.Destination = target; m.Speed = 10f; m.EaseInTime = 0.5f; });
        Activate(go, false);
        Frames(99);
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
        Load();
        GameObject box = Off("Box"), target = Off("Target");
        target.transform.position = X(10f);
        GameObject go = Off("Move", typeof(MoveToPositionInTimeLerp));
        go.GetComponent<MoveToPositionInTimeLerp>().With(m => { m.ObjectToMove = box; m.Destination = target; m.TimeToReachPos = 1f; m.EaseInOut = ease; m.EndRotation = 90f; m.EndScale = new Vector2(3f, 3f); m.ResetRotationAtEnd = true; });
        Activate(go, false);
        Frames(24);
        Assert.Equal(10f * half, box.transform.position.x, 0.01f);
        Assert.Equal(90f * half, box.transform.localEulerAngles.z, 0.1f);
        Assert.Equal(1f + 2f * half, box.transform.localScale.y, 0.01f);
        Frames(26);
        Assert.False(go.activeSelf);
        Near(X(10f), box.transform.position);
        Assert.Equal(0f, box.transform.localEulerAngles.z);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void InterpolatePositionsBlendsTowardTheChosenPointAsSetNewAndSequencesChoose()
    {
        Load();
        GameObject box = Off("Box"), a = Off("A"), b = Off("B");
        a.transform.position = X(10f);
        b.transform.position = X(0f, 10f);
        GameObject go = Off("Blend", typeof(InterpolatePositions));
        var blend = go.GetComponent<InterpolatePositions>().With(i => { i.ObjectToMove = box; i.TimeToReachPos = 1f; i.LerpMovement = 0f;
            i.Positions = new List<InterpolatePositions.PositionObject> { new() { PosObj = a }, new() { PosObj = b } }; });
        Activate(go, false);
        Frames(24);
        Near(X(5f), box.transform.position);
        Frames(30);
        Near(X(10f), box.transform.position);

        GameObject setNew = Off("SetNew", typeof(InterpolatePositionSetNew));
        setNew.GetComponent<InterpolatePositionSetNew>().With(s => { s.InterpolatePositionsScript = blend; s.PosIndexToReach = 1; });
        Activate(setNew, false);
        Assert.False(setNew.activeSelf);
        Near(X(0f, 10f), box.transform.position);

        GameObject seq = Off("Sequence", typeof(InterpolatePositionsSequence));
        seq.GetComponent<InterpolatePositionsSequence>().With(s => { s.PositionsScript = blend; s.InitialDelay = 0.2f; s.TrackDuration = 2f; s.Positions = new List<InterpolatePositionsSequence.TrackPosition> {
            new() { ManualIndex = -1, ManualTime = 0f }, new() { Delay = 0.5f, ManualIndex = 0, ManualTime = 1f } }; });
        Activate(seq, false);
        Frames(30);
        Near(X(0f, 10f), box.transform.position);
        Frames(25);
        Near(X(4.1f, 5.9f), box.transform.position, 0.3f);
        Frames(60);
        Assert.False(seq.activeSelf);
        Near(X(10f), box.transform.position);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void SequenceTimingsShareTheTrackDurationByLength()
    {
        Load();
        GameObject a = Off("A"), b = Off("B");
        a.transform.position = X(2f);
        b.transform.position = X(8f);
        var blend = Off("Blend", typeof(InterpolatePositions)).GetComponent<InterpolatePositions>();
        blend.Positions = new List<InterpolatePositions.PositionObject> { new() { PosObj = a }, new() { PosObj = b } };
        var seq = Off("Sequence", typeof(InterpolatePositionsSequence)).GetComponent<InterpolatePositionsSequence>().With(s => { s.PositionsScript = blend; s.TrackDuration = 4f; });
        typeof(InterpolatePositionsSequence).GetMethod("EditorModeSetPositions", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(seq, null);
        Assert.Equal(8f, seq.TrackLength);
        Assert.Equal(new[] { 0f, 1f }, seq.Positions.ConvertAll(p => p.Delay));
        Assert.Equal(new[] { 1f, 3f }, seq.Positions.ConvertAll(p => p.ManualTime));
    }

    [Fact]
    public void FollowerReplaysItsTargetsPathAfterTheDelayAndGoesWhenItEnds()
    {
        Load();
        GameObject prefab = Prefab("Ghost", typeof(Follower));
        prefab.GetComponent<Follower>().ObjectToMove = GameBuilder.Child(prefab, "Body");
        GameObject go = Off("Runner", typeof(SetFollower));
        go.GetComponent<SetFollower>().FollowerPrefab = prefab.GetComponent<Follower>();
        Activate(go, false);
        Follower follower = Level.GetComponentInChildren<Follower>(true);
        Assert.False(follower.ObjectToMove.activeSelf);
        for (int i = 0; i < 40; i++) { go.transform.position += X(0.1f); Host.Frame(); }
        Assert.True(follower.ObjectToMove.activeSelf);
        Assert.Equal(0.3f * 5f, go.transform.position.x - follower.ObjectToMove.transform.position.x, 0.1f);
        go.SetActive(false);
        Frames(40);
        Assert.True(follower == null);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void FollowersKeepTheirPlaceByThePlayerAndTheirParent()
    {
        Load();
        Transform player = Player.Get().transform;
        player.position = X(30f, 50f);
        GameObject a = Off("A"), b = Off("B");
        b.transform.position = X(100f);
        GameObject line = Off("Line", typeof(FollowPlayerPositionOnLine));
        line.GetComponent<FollowPlayerPositionOnLine>().With(l => { l.LimitA = a; l.LimitB = b; });
        Activate(line, false);
        Near(X(30f), line.transform.position);

        GameObject drone = Off("Drone", typeof(Rigidbody2D), typeof(FollowPlayerFromDistance));
        drone.transform.position = X(300f, 50f);
        Activate(drone, false);
        Frames(500);
        Vector3 centre = player.position + X(-40f * player.localScale.x, 64f);
        Assert.Equal(128f, (drone.transform.position - centre).magnitude, 1f);

        player.position = X(150f);
        Frames(2);
        Near(X(100f), line.transform.position);

        GameObject plain = Off("Plain", typeof(RBFollowParent)), body = Off("Body", typeof(Rigidbody2D), typeof(RBFollowParent));
        plain.GetComponent<RBFollowParent>().ObjectToFollow = body.GetComponent<RBFollowParent>().ObjectToFollow = b;
        Activate(plain, false);
        Activate(body, false);
        b.transform.position = X(110f);
        Frames(2);
        Near(X(110f), plain.transform.position);
        Near(new Vector2(150f, 0f), body.GetComponent<Rigidbody2D>().velocity);
        b.transform.position = X(100.1f);
        Frames(2);
        Near(X(100.1f), body.transform.position);
        Near(Vector2.zero, body.GetComponent<Rigidbody2D>().velocity);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void MovingCrateDampsItsSlidingAndCapsItsSpeed()
    {
        Load();
        GameObject crate = Off("Crate", typeof(Rigidbody2D), typeof(MovingCrate));
        Activate(crate, false);
        var rb = crate.GetComponent<Rigidbody2D>();
        rb.velocity = new Vector2(10f, 10f);
        float start = Time.fixedTime;
        Frames(3);
        Assert.Equal(10f * Mathf.Pow(0.9f, Mathf.RoundToInt((Time.fixedTime - start) / 0.02f)), rb.velocity.x, 0.01f);
        Assert.Equal(10f, rb.velocity.y, 0.001f);
        crate.GetComponent<MovingCrate>().VelocityLimit = 5f;
        rb.velocity = new Vector2(0f, 20f);
        Frames(2);
        Assert.Equal(5f, rb.velocity.magnitude, 0.001f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void RespawnerAndInstantiatorSpawnIntoTheLevel()
    {
        Load();
        GameObject sensor = Off("Sensor", typeof(TriggerContactUniversal));
        Activate(sensor, false);
        GameObject go = Off("Respawner", typeof(Respawner));
        go.transform.position = X(7f);
        go.GetComponent<Respawner>().With(r => { r.PrefabToSpawn = Prefab("Crate"); r.TriggerToCheck = sensor.GetComponent<TriggerContactUniversal>(); });
        Activate(go, false);
        GameObject first = Level.transform.Find("Crate(Clone)").gameObject;
        Assert.Equal(X(7f), first.transform.position);
        Object.Destroy(first);
        sensor.GetComponent<TriggerContactUniversal>().InContact = 1;
        Frames(40);
        Assert.True(Level.transform.Find("Crate(Clone)") == null);
        sensor.GetComponent<TriggerContactUniversal>().InContact = 0;
        Frames(1);
        Assert.NotNull(Level.transform.Find("Crate(Clone)"));

        GameObject prefab = Prefab("Spark");
        prefab.SetActive(false);
        GameObject spawner = Off("Spawner", typeof(Instantiator));
        spawner.transform.position = X(3f, 4f);
        spawner.transform.localScale = new Vector3(2f, 2f, 1f);
        spawner.transform.localEulerAngles = new Vector3(0f, 0f, 30f);
        spawner.GetComponent<Instantiator>().With(i => { i.Prefab = prefab; i.SetPositionToInstantiator = i.SetRotationToInstantiator = true; });
        Activate(spawner, false);
        Assert.False(spawner.activeSelf);
        Transform spark = Level.transform.Find("Spark(Clone)");
        Assert.True(spark.gameObject.activeSelf);
        Near(X(3f, 4f), spark.position);
        Assert.Equal(new Vector3(2f, 2f, 1f), spark.localScale);
        Assert.Equal(30f, spark.eulerAngles.z, 0.01f);
        Assert.Empty(Host.Exceptions);
    }
}
