/*
 * Checks the level's decorative components, one per test. Each fact builds its objects with Make,
 * GameBuilder and At, wires their fields by hand and starts them with Wake. Most then advance time
 * with Frames or Seconds before asserting positions, animator floats, textures or collider shapes.
 * Where an expected value depends on elapsed time, several tests read Time.deltaTime after a frame
 * and build the expectation from it. Every test ends by asserting that Host.Exceptions is empty,
 * so a component that throws on any frame fails even when its visible state looks right.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class DecorationTests : LevelTest
{
    /// <summary>
    /// Creates a named child of parent at (x, y) in the parent's local space. The tests use it for
    /// marker transforms such as hover places, wind limits and chain ends.
    /// </summary>
    static GameObject At(GameObject parent, string name, float x, float y)
    {
        GameObject go = GameBuilder.Child(parent, name);
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }

    [Fact]
    public void ButterfliesHoverAtOnePlaceAndFlyToAnotherWhenDisturbed()
    {
        Boot();
        Butterflies swarm = Make<Butterflies>("Butterflies");
        // The three places are 500 units apart, so landing within 20 units of one cannot be
        // mistaken for another.
        swarm.Positions = Enumerable.Range(0, 3).Select(i => At(swarm.gameObject, "Place" + i, 500f * i, 0f).transform).ToArray();
        swarm.ColliderToFlyAway = GameBuilder.Add<TriggerOutput>(swarm.gameObject, "Trigger");
        GameObject actor = GameBuilder.Child(swarm.gameObject, "Butterfly");
        swarm.Actors = new[] { new Butterflies.Butterfly { UpdateTime = 0.1f, Actor = actor } };
        swarm.Radius = 10f;
        swarm.FlyAwayTime = 1f;
        swarm.TransferSpeed = 5f;
        GameBuilder.Fill(swarm.gameObject);
        Wake(swarm);
        Frames(1);
        // After one frame the swarm has picked a starting place, and its trigger collider is
        // expected to sit on that place.
        int first = swarm.ActualPosIndex;
        Assert.Equal(swarm.Positions[first].position, swarm.ColliderToFlyAway.transform.position);
        Seconds(2f);
        // After two seconds the butterfly should hover within twice the 10-unit Radius of its
        // current place.
        Assert.InRange(Vector2.Distance(actor.transform.position, swarm.Positions[first].position), 0f, 20f);

        // Pulsing the trigger output to 1 for one frame and back to 0 stands for a disturbance.
        // The swarm must then pick a different place and move its trigger there.
        swarm.ColliderToFlyAway.SetTrigger(1);
        Frames(1);
        swarm.ColliderToFlyAway.SetTrigger(0);
        int second = swarm.ActualPosIndex;
        Assert.NotEqual(first, second);
        Assert.Equal(swarm.Positions[second].position, swarm.ColliderToFlyAway.transform.position);
        Seconds(2f);
        Assert.InRange(Vector2.Distance(actor.transform.position, swarm.Positions[second].position), 0f, 20f);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Builds a grass blade with its own Animator, tagged "Grass", at local x.
    /// SpringSpeedRandomFactor 0 keeps the spring-back time fixed for the timing asserts.
    /// </summary>
    static GrassInteractive Blade(string name, float x)
    {
        GrassInteractive blade = Make<GrassInteractive>(name, typeof(Animator));
        blade.tag = "Grass";
        blade.transform.localPosition = new Vector3(x, 0f, 0f);
        blade.GrassAnimator = blade.GetComponent<Animator>();
        blade.SpringSpeed = 1f;
        blade.SpringSpeedRandomFactor = 0f;
        return blade;
    }

    /// <summary>
    /// Builds a wind whose sweep is bounded by child markers at x −100 and +100. Strength 0 gives a
    /// still wind, so only contacts move the grass.
    /// </summary>
    static GrassWind Wind(float strength)
    {
        GrassWind wind = Make<GrassWind>("Wind");
        wind.OutputWindStrength = strength;
        wind.WindPosMin = At(wind.gameObject, "Min", -100f, 0f);
        wind.WindPosMax = At(wind.gameObject, "Max", 100f, 0f);
        GameBuilder.Fill(wind.gameObject);
        return wind;
    }

    [Fact]
    public void GrassBendsAwayFromABodyIgnoresTriggersAndSpringsBack()
    {
        Boot();
        GrassWind wind = Wind(0f);
        GrassInteractive pushed = Blade("Pushed", 0f), brushed = Blade("Brushed", 50f);
        BoxCollider2D body = Make<BoxCollider2D>("Body");
        body.transform.localPosition = new Vector3(-5f, 0f, 0f);
        BoxCollider2D sensor = Make<BoxCollider2D>("Sensor");
        sensor.isTrigger = true;
        Wake(wind, pushed, brushed, body, sensor);
        Frames(1);
        // During the first frame the blade finds the wind on its own and takes a phase index
        // inside the wind's phase count.
        Assert.Same(wind, pushed.GrassWindScript);
        Assert.InRange(pushed.PhaseShiftIndex, 0, wind.WindPhasesCount - 1);

        // The pushing body is a solid collider 5 units left of the blade, while the sensor is a
        // trigger; only the solid one is expected to bend grass.
        pushed.SendMessage("OnTriggerEnter2D", body);
        brushed.SendMessage("OnTriggerEnter2D", sensor);
        Seconds(0.5f);
        // State 1 is the bent pose and 0.5 the rest pose, so the trigger contact must leave the
        // brushed blade untouched.
        Assert.Equal(1f, pushed.GrassAnimator.GetFloat("State"));
        Assert.Equal(0.5f, brushed.GrassAnimator.GetFloat("State"));

        // Leaving contact keeps the bend for at least one frame. With SpringSpeed 1 the blade must
        // then be back at rest within one second.
        pushed.SendMessage("OnTriggerExit2D", body);
        Frames(1);
        Assert.Equal(1f, pushed.GrassAnimator.GetFloat("State"));
        Seconds(1f);
        Assert.Equal(0.5f, pushed.GrassAnimator.GetFloat("State"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void WindSwaysGrassInsideItsRange()
    {
        Boot();
        // A fixed seed makes the wind's random sweep repeat between runs.
        Random.InitState(7);
        GrassWind wind = Wind(0.4f);
        GrassInteractive blade = Blade("Blade", 0f);
        Wake(wind, blade);
        var states = new List<float>();
        // Over 120 frames the wind marker must never leave the −100…100 span set by its Min and
        // Max markers.
        for (int i = 0; i < 120; i++)
        {
            Frames(1);
            states.Add(blade.GrassAnimator.GetFloat("State"));
            Assert.InRange(wind.WindPos.transform.position.x, -100f, 100f);
        }
        // The blade's State must swing both below and above the 0.5 rest value, while staying
        // within 0.1 of it at strength 0.4.
        Assert.InRange(states.Min(), 0.4f, 0.499f);
        Assert.InRange(states.Max(), 0.501f, 0.6f);
        // A point at x 1000 lies outside the wind's span, where the phase is expected to be 0.
        Assert.Equal(0f, wind.GetPhase(new Vector2(1000f, 0f), 1f, 100f, 0));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void CloudsAndSubtitlesScrollAndWrapAround()
    {
        Boot();
        CloudsScrolling clouds = Make<CloudsScrolling>("Clouds");
        // The clouds start at local x equal to Length and move by Speed·deltaTime each frame,
        // wrapping every Length units. After one frame x is 10 − 6·step; after 81 frames it is 10
        // − (81·6·step mod 10). The y of 3 never changes.
        clouds.transform.localPosition = new Vector3(0f, 3f, 0f);
        clouds.Length = 10f;
        clouds.Speed = -6f;
        TextScrolling credits = Make<TextScrolling>("Credits");
        credits.Subtitles = GameBuilder.Add<TextMeshPro>(credits.gameObject, "Text");
        credits.Subtitles.text = "Thanks for playing";
        credits.Subtitles.fontSize = 10f;
        credits.ScrollingTime = 2f;
        Wake(clouds, credits);
        // The start is read before any frame, so later asserts measure the subtitle's travel from
        // the credits object's own x.
        float start = credits.transform.position.x;
        Frames(1);
        float step = Time.deltaTime;
        Assert.Equal(new Vector3(10f - 6f * step, 3f, 0f), clouds.transform.localPosition);
        // The subtitle is expected to begin 100 units right of start and slide 240 units left over
        // each 2-second ScrollingTime.
        Assert.Equal(start + 100f - 240f * step / 2f, credits.Subtitles.transform.position.x, 3);
        Frames(80);
        Assert.Equal(10f - 81 * 6f * step % 10f, clouds.transform.localPosition.x, 2);
        Assert.Equal(start + 100f - 240f * 81 * step / 2f, credits.Subtitles.transform.position.x, 1);
        Frames(20);
        // Taking the elapsed time modulo ScrollingTime expects the subtitle to restart its pass
        // from the right once 2 seconds have passed.
        Assert.Equal(start + 100f - 240f * (101 * step % 2f) / 2f, credits.Subtitles.transform.position.x, 1);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void LinesScrollTheirUvAndCycleTheTexturesOfTheirState()
    {
        Boot();
        LineRenderer line = Make<LineRenderer>("Laser", typeof(LineUvShift), typeof(LineTextureAnimator));
        // There are two materials but only one MaterialProps entry, so the second material must
        // keep its default scale and offset.
        line.materials = new[] { new Material(), new Material() };
        line.GetComponent<LineUvShift>().Materials = new[]
        {
            new LineUvShift.MaterialProps { Scale = new Vector2(2f, 1f), ShiftSpeed = new Vector2(1f, -0.5f) }
        };
        Texture[] textures = Enumerable.Range(0, 4).Select(i => new Texture { name = "Beam" + i }).ToArray();
        LineTextureAnimator animator = line.GetComponent<LineTextureAnimator>();
        animator.MyLine = line;
        animator.LoopTime = 0.4f;
        animator.States = new[]
        {
            new LineTextureAnimator.TextureState { State = 0, Textures = textures.Take(2).ToArray() },
            new LineTextureAnimator.TextureState { State = 3, Textures = textures.Skip(2).ToArray() },
        };
        Wake(line);
        Frames(1);
        float step = Time.deltaTime;
        Assert.Equal(new Vector2(2f, 1f), line.materials[0].mainTextureScale);
        Assert.Equal(Vector2.one, line.materials[1].mainTextureScale);
        // The offset moves opposite to ShiftSpeed and is wrapped into 0…1. A shift speed of 1 in x
        // gives −step, seen as 1 − step; a speed of −0.5 in y gives 0.5·step.
        Assert.Equal(new Vector2(1f - step, 0.5f * step), line.materials[0].mainTextureOffset);
        Assert.Equal(Vector2.zero, line.materials[1].mainTextureOffset);

        // Switching to state 3 selects the Beam2/Beam3 pair, and the loop records each texture
        // change over 25 frames.
        animator.SetLineAnimState(3);
        var shown = new List<Texture> { line.material.GetTexture("_MainTex") };
        for (int i = 0; i < 25; i++)
        {
            Frames(1);
            if (shown.Last() != line.material.GetTexture("_MainTex")) shown.Add(line.material.GetTexture("_MainTex"));
        }
        // With LoopTime 0.4 the two textures alternate, and the sequence returns to its first
        // texture.
        Assert.Equal(new[] { "Beam2", "Beam3", "Beam2" }, shown.Select(t => t.name));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void LoopedTileCyclesTheSpritesOfItsSheet()
    {
        Boot();
        var sheet = new Texture2D { name = "Waterfall" };
        Sprite[] frames = Enumerable.Range(0, 3).Select(i => new Sprite { name = "Waterfall_" + i, texture = sheet }).ToArray();
        // Each frame is registered in Resources under the sheet's name followed by its index. The
        // looped tile is expected to step through them starting from the sprite it holds.
        for (int i = 0; i < frames.Length; i++) Resources.Register("Waterfall/" + i, frames[i]);
        SpriteRenderer tile = Make<SpriteRenderer>("Tile");
        tile.sprite = frames[0];
        tile.gameObject.AddComponent<LoopedTileAnimation>().LoopingTime = 0.3f;
        Wake(tile);
        var shown = new List<Sprite> { tile.sprite };
        for (int i = 0; i < 32; i++)
        {
            Frames(1);
            if (shown.Last() != tile.sprite) shown.Add(tile.sprite);
        }
        // Only the first five changes are compared; 0, 1, 2 and back to 0 shows the sequence wraps
        // at the end of the sheet.
        Assert.Equal(new[] { 0, 1, 2, 0, 1 }, shown.Take(5).Select(s => System.Array.IndexOf(frames, s)));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TiledSpritesFitTheirCollidersMaskOutlineAndChild()
    {
        Boot();
        SpriteRenderer platform = Make<SpriteRenderer>("Platform", typeof(BoxCollider2D), typeof(EdgeCollider2D), typeof(LineRenderer));
        // The platform is a 7.5 × 2 tiled sprite with horizontal padding of 1 and 0.5 and vertical
        // padding of 0.25 and 0; all fitted shapes below are derived from it.
        platform.sprite = new Sprite { rect = new Rect(0f, 0f, 16f, 16f), pivot = new Vector2(8f, 0f) };
        platform.size = new Vector2(7.5f, 2f);
        platform.drawMode = SpriteDrawMode.Tiled;
        SpriteRenderer top = GameBuilder.Add<SpriteRenderer>(platform.gameObject, "Top");
        top.sprite = platform.sprite;
        top.drawMode = SpriteDrawMode.Tiled;
        top.size = new Vector2(1f, 0.5f);
        TiledSpriteCollision fit = platform.gameObject.AddComponent<TiledSpriteCollision>();
        fit.ParentSprite = platform;
        fit.BoxColliderToScale = platform.GetComponent<BoxCollider2D>();
        fit.EdgeColliderToScale = platform.GetComponent<EdgeCollider2D>();
        fit.LineToScale = platform.GetComponent<LineRenderer>();
        fit.SpriteMaskToScale = GameBuilder.Add<SpriteMask>(platform.gameObject, "Mask");
        fit.MaskOriginalDimension = new Vector2(2f, 2f);
        fit.SnapSize = 2;
        fit.NineSliceSize = 0.5f;
        fit.HorizontalPadding = new Vector2(1f, 0.5f);
        fit.VerticalPadding = new Vector2(0.25f, 0f);
        TiledSpriteInheritSize inherit = platform.gameObject.AddComponent<TiledSpriteInheritSize>();
        inherit.ParentSprite = platform;
        inherit.SpriteToSetSize = top;
        inherit.InheritXSize = true;
        inherit.PivotPos = new Vector2(0.5f, 1f);
        inherit.PosShift = new Vector2(0f, 0.5f);
        inherit.HorizontalPadding = new Vector2(1f, 0.5f);
        Wake(platform);

        // The mask scale equals the box size divided by MaskOriginalDimension (6.5 / 2 = 3.25,
        // 1.25 / 2 = 0.625). The box's x offset of 0.25 is the midpoint of the edge collider's
        // ends at −3 and 3.5.
        Assert.Equal(new Vector2(6.5f, 1.25f), fit.BoxColliderToScale.size);
        Assert.Equal(new Vector2(0.25f, 0.875f), fit.BoxColliderToScale.offset);
        Assert.Equal(new[] { new Vector2(-3f, 1.75f), new Vector2(3.5f, 1.75f) }, fit.EdgeColliderToScale.points);
        Assert.Equal(new Vector3(3.25f, 0.625f, 0f), fit.SpriteMaskToScale.transform.localScale);
        Assert.Equal(new Vector3(3.5f, 0f, 0f), fit.LineToScale.GetPosition(2));
        // The top sprite takes the platform width less both horizontal paddings, 7.5 − (1 + 0.5) =
        // 6. It keeps its own 0.5 height because only X is inherited.
        Assert.Equal(new Vector2(6f, 0.5f), top.size);
        Assert.Equal(new Vector3(0.25f, 1.5f, 0f), top.transform.localPosition);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void EdgeColliderSnapsToItsGridAndTheLineFollows()
    {
        Boot();
        EdgeCollider2D edge = Make<EdgeCollider2D>("Rail", typeof(LineRenderer), typeof(EdgeColliderToLineDependency));
        // Each expected point is the input coordinate rounded to the nearest multiple of 4: (5.9,
        // −2.1) becomes (4, −4) and (10.1, 2.1) becomes (12, 4). The line must copy the snapped
        // points with z 0, already at Wake and without running a frame.
        edge.points = new[] { new Vector2(5.9f, -2.1f), new Vector2(10.1f, 2.1f), new Vector2(-1.9f, 6.2f) };
        LineRenderer line = edge.GetComponent<LineRenderer>();
        EdgeColliderToLineDependency snap = edge.GetComponent<EdgeColliderToLineDependency>();
        snap.Edge = edge;
        snap.Line = line;
        Wake(edge);
        Vector2[] snapped = { new Vector2(4f, -4f), new Vector2(12f, 4f), new Vector2(0f, 8f) };
        Assert.Equal(snapped, edge.points);
        Assert.Equal(snapped.Select(p => (Vector3)p), Enumerable.Range(0, line.positionCount).Select(line.GetPosition));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ChainLinksAndStaringEyesFollowTheirEnds()
    {
        Boot();
        ChainConnection chain = Make<ChainConnection>("Chain");
        chain.ObjectA = At(chain.gameObject, "Hook", 0f, 0f);
        chain.ObjectB = At(chain.gameObject, "Ball", 8f, 4f);
        chain.NumberOfChains = 3;
        // The prefab is created while GameObject.AssetMode is on, and the mode is switched back at
        // once. The links the chain makes are found by the clone name "Link(Clone)".
        GameObject.AssetMode = true;
        chain.ChainPrefab = new GameObject("Link");
        GameObject.AssetMode = false;
        GameObject socket = Make("Socket");
        // The eye's socket sits 10 units right of the player, and the eye may move at most 2 units
        // from it.
        socket.transform.position = Player.Get().transform.position + new Vector3(10f, 0f, 0f);
        StaringAtObject eye = GameBuilder.Add<StaringAtObject>(socket, "Eye");
        eye.ParentPosition = socket;
        eye.MaxDistance = 2f;
        eye.FollowPlayer = true;
        Wake(chain, socket.transform);
        Frames(1);
        Vector3 hook = chain.ObjectA.transform.position;
        Transform[] links = chain.GetComponentsInChildren<Transform>(true).Where(t => t.name == "Link(Clone)").ToArray();
        // Three links split the hook-to-ball span of 8 units in x into four equal steps of 2.
        // Moving the ball to x 16 must respace them to steps of 4 on the next frame.
        Assert.Equal(new[] { 2f, 4f, 6f }, links.Select(l => l.position.x - hook.x));
        // The eye moves toward the player but is clamped at MaxDistance, so it sits at −2. With
        // the player only 1 unit away it sits at −1, inside the limit.
        Assert.Equal(new Vector3(-2f, 0f, 0f), eye.transform.localPosition);

        chain.ObjectB.transform.localPosition = new Vector3(16f, 0f, 0f);
        socket.transform.position = Player.Get().transform.position + new Vector3(1f, 0f, 0f);
        Frames(1);
        Assert.Equal(new[] { 4f, 8f, 12f }, links.Select(l => l.position.x - hook.x));
        Assert.Equal(new Vector3(-1f, 0f, 0f), eye.transform.localPosition);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ParticlesTakeTheWaterZonesAsTriggers()
    {
        Boot();
        Collider pool = Make<Collider>("Pool"), lake = Make<Collider>("Lake");
        // Both colliders carry the "Water" tag; the particle trigger must be enabled and list them
        // in order.
        pool.tag = lake.tag = "Water";
        ParticleSystem splash = Make<ParticleSystem>("Splash", typeof(SetParticleWaterTriggers));
        Wake(pool, lake, splash);
        Frames(1);
        Assert.True(splash.trigger.enabled);
        Assert.Equal(new Component[] { pool, lake }, splash.trigger.colliders);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void DemoControllerDragsPickableBodiesAndPansTheCamera()
    {
        Boot();
        Camera camera = Camera.main;
        CameraMovement follow = camera.GetComponent<CameraMovement>();
        // Camera following and screen collisions are switched off, so only the controller moves
        // the camera, which is placed at x 1000.
        follow.enabled = follow.ScreenCollision.enabled = follow.ScreenProjectilesCollision.enabled = false;
        camera.transform.position = new Vector3(1000f, 0f, -100f);
        var controller = Make<Game2DWaterKit.GameController>("GameController");
        Rigidbody2D crate = Make<Rigidbody2D>("Crate", typeof(BoxCollider2D)), rock = Make<Rigidbody2D>("Rock", typeof(BoxCollider2D));
        crate.tag = "Pickable";
        Wake(controller, crate, rock);
        // The crate, tagged "Pickable", sits under the screen point at three quarters of the
        // width. The untagged rock sits under the point at half that position.
        Vector3 over = new Vector3(Screen.width * 0.75f, Screen.height * 0.5f, 0f);
        crate.position = camera.ScreenToWorldPoint(over);
        rock.position = camera.ScreenToWorldPoint(over * 0.5f);

        // Clicking on the rock must not pick it up.
        Input.mousePosition = over * 0.5f;
        Press(KeyCode.Mouse0, 1);
        Assert.False(rock.isKinematic);
        Input.mousePosition = over;
        Input.Press(KeyCode.Mouse0);
        Frames(1);
        Assert.True(crate.isKinematic);
        // While the button is held, the picked crate stays kinematic and follows the mouse to its
        // new world point.
        Input.mousePosition = over * 0.5f;
        Frames(1);
        Assert.Equal((Vector2)camera.ScreenToWorldPoint(over * 0.5f), crate.position);
        Input.Release(KeyCode.Mouse0);
        Frames(1);
        Assert.False(crate.isKinematic);
        // After release the crate is dynamic again and no longer follows the mouse.
        Input.mousePosition = over;
        Frames(1);
        Assert.Equal((Vector2)camera.ScreenToWorldPoint(over * 0.5f), crate.position);

        // With the default MoveSpeed the right arrow leaves the camera at 1000. After MoveSpeed is
        // set to 50, one frame moves it by 50·deltaTime.
        Input.Press(KeyCode.RightArrow);
        Frames(1);
        Assert.Equal(1000f, camera.transform.position.x);
        controller.MoveSpeed = 50f;
        Frames(1);
        Input.Release(KeyCode.RightArrow);
        Assert.Equal(1000f + 50f * Time.deltaTime, camera.transform.position.x, 3);
        Assert.Empty(Host.Exceptions);
    }
}
