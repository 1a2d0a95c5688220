/*
 * Checks enemy contacts, destructible props, the props' enemy counter and the crusher inside a
 * loaded EnemyStage level. Contact, Prop and Crusher each build their object inside a Place
 * factory and let the test set fields before it is returned. Props get explosion assets, debris
 * bodies and an empty phase list as defaults, and a test's own setup runs after those defaults so
 * it can replace them. Tests then send trigger messages between contacts, player bodies and prop
 * colliders, and step frames or seconds to check kills, lives, phases, health bars, debris,
 * counter states and crusher marks.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class PropTests : EnemyStage
{
    /// <summary>
    /// The setup action runs inside the factory, before Place gets the contact.
    /// </summary>
    EnemyContact Contact(Action<EnemyContact> set) => Place(() =>
    {
        var c = New<EnemyContact>("Enemy");
        set(c);
        return c;
    });

    DestructibleProp Prop(Action<DestructibleProp> set = null)
    {
        // Both assets are made outside the factory and shared by the prop; the explosion checks
        // look for a single Blast(Clone) under the level.
        GameObject blast = Asset(() => Obj("Blast")), dust = Asset(() => Obj("Dust"));
        return Place(() =>
        {
            var p = New<DestructibleProp>("Crate", null, 27);
            p.gameObject.AddComponent<BoxCollider2D>();
            p.ExplosionPrefab = blast;
            p.DebrisExplosionPrefab = dust;
            p.ExplosionPositions = new[] { Obj("Spot", p) };
            p.ObjectToHideAfterExplosion = Obj("Graphics", p);
            p.Debris = new[] { New<Rigidbody2D>("Piece1", p), New<Rigidbody2D>("Piece2", p) };
            // Empty by default; tests that need phases replace this in set, which runs afterwards.
            p.DestructionPhases = new DestructibleProp.DestructionPhase[0];
            set?.Invoke(p);
            return p;
        });
    }

    [Fact]
    public void ContactKillsTheRobotAndExplodesWithIt()
    {
        LoadLevel();
        GameObject blast = Asset(() => Obj("Blast"));
        EnemyContact contact = Contact(c =>
        {
            c.ExplodingWithPlayer = true;
            c.ExplosionPrefab = blast;
            // The contact destroys its own object after the hit, so one frame later the reference
            // compares equal to null.
            c.DestroyObjectAfterHit = c.gameObject;
            c.KillingAnimator = c.gameObject.AddComponent<Animator>();
        });
        Collider2D body = BecomeForm(PlayerStates.Type.Robot);
        Send(contact, "OnTriggerStay2D", body);
        Assert.True(Killed);
        Assert.Equal(new[] { "Kill" }, contact.KillingAnimator.FiredTriggers);
        Assert.Single(Level.Cast<Transform>(), t => t.name == "Blast(Clone)");
        Frames(1);
        Assert.True(contact == null);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(PlayerStates.Type.Robot, false, true, false, false)]
    [InlineData(PlayerStates.Type.Robot, true, false, true, false)]
    [InlineData(PlayerStates.Type.Rocket, true, false, false, true)]
    [InlineData(PlayerStates.Type.Rocket, false, true, false, false)]
    [InlineData(PlayerStates.Type.Energy, false, true, false, true)]
    [InlineData(PlayerStates.Type.Energy, true, false, false, false)]
    public void ContactKillsOnlyTheFormsItIsMeantFor(PlayerStates.Type form, bool robot, bool energy, bool trigger, bool kills)
    {
        LoadLevel();
        EnemyContact contact = Contact(c => { c.KillingRobot = robot; c.KillingEnergy = energy; });
        Collider2D body = BecomeForm(form);
        body.isTrigger = trigger;
        Send(contact, "OnTriggerStay2D", body);
        Assert.Equal(kills, Killed);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PropLosesLivesChangesPhasesShowsItsHealthAndLeavesDebris()
    {
        LoadLevel();
        DestructibleProp prop = Prop(p =>
        {
            p.Lives = 3f;
            p.ShowHealthBar = true;
            p.DestructionPhases = new[] { new DestructibleProp.DestructionPhase { livesPercentage = 0.7f,
                ObjectsToShow = new[] { new DestructibleProp.ObjectToShowSetup { ObjectsToShow = Obj("Cracks", p, false), Show = true } } } };
            Obj("Smoke", p).AddComponent<ParticleSystem>().gameObject.AddComponent<ParticleEmissionOnDestructibleProp>().DestructiblePropObject = p;
        });
        EnemyContact contact = Contact(c => { c.DestroyingProps = true; c.Damage = 1f; });
        Collider2D crate = prop.GetComponent<Collider2D>();
        GameObject cracks = prop.DestructionPhases[0].ObjectsToShow[0].ObjectsToShow;
        // Two hits in the same frame take only one life, from 3 to 2.
        Send(contact, "OnTriggerEnter2D", crate);
        Send(contact, "OnTriggerEnter2D", crate);
        Frames(1);
        Assert.Equal(2f, prop.ActualLives);
        // 2 of 3 lives is 0.67, below the 0.7 phase limit, so the cracks show; the bar's scale is
        // 2/3 and it sits on the prop.
        Assert.True(cracks.activeSelf);
        HealthBar bar = Level.GetComponentInChildren<HealthBar>();
        Assert.Equal(2f / 3f, bar.ActualValueSprite.transform.localScale.x, 3);
        Assert.Equal(prop.transform.position, bar.transform.position);
        // Hits spaced 0.2 seconds apart each count, so the lives run out and the prop explodes.
        Seconds(0.2f);
        Send(contact, "OnTriggerEnter2D", crate);
        Seconds(0.2f);
        Send(contact, "OnTriggerEnter2D", crate);
        Seconds(0.2f);
        Send(contact, "OnTriggerEnter2D", crate);
        Assert.False(prop.ObjectToHideAfterExplosion.activeSelf);
        // Each debris piece is activated, thrown upward and carries one child.
        Assert.All(prop.Debris, d => Assert.True(d.gameObject.activeSelf && d.velocity.y > 0f && d.transform.childCount == 1));
        Assert.Single(Level.Cast<Transform>(), t => t.name == "Blast(Clone)");
        Frames(1);
        Assert.False(prop.GetComponentInChildren<ParticleSystem>().emission.enabled);
        Seconds(1f);
        // The health bar is gone within a second, and the debris within five more.
        Assert.True(bar == null);
        Seconds(5f);
        Assert.All(prop.Debris, d => Assert.True(d == null));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PhaseIsAppliedOnceSoWhatItShowedMayGoAgain()
    {
        LoadLevel();
        DestructibleProp prop = Prop(p =>
        {
            p.Lives = 2f;
            GameObject puff = Obj("Puff", p, false);
            var hide = puff.AddComponent<ShowWithDelay>();
            hide.Delay = 0.1f;
            hide.ObjectsToShow = new[] { new ShowWithDelay.ObjectElement { ObjectToShow = puff } };
            p.DestructionPhases = new[] { new DestructibleProp.DestructionPhase { livesPercentage = 0.5f,
                ObjectsToShow = new[] { new DestructibleProp.ObjectToShowSetup { ObjectsToShow = puff, Show = true } } } };
        });
        GameObject shown = prop.DestructionPhases[0].ObjectsToShow[0].ObjectsToShow;
        // Two lives and one point of damage give exactly 50%, which reaches the 0.5 phase and
        // shows the puff.
        Send(Contact(c => { c.DestroyingProps = true; c.Damage = 1f; }), "OnTriggerEnter2D", prop.GetComponent<Collider2D>());
        Frames(1);
        Assert.True(shown.activeSelf);
        Play(0.3f);
        // After 0.3 seconds the puff is inactive again and the phase does not show it a second
        // time.
        Assert.False(shown.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void CounterTriggerGoesFromWaitingToCountingToClearedAsPropsComeAndGo()
    {
        LoadLevel();
        SwitchEnemiesCounter counter = Place(() =>
        {
            var t = New<TriggerOutput>("Counter");
            t.TriggerAnimator = new Animator[0];
            t.ObjectToShow = Obj("Door", t, false);
            t.TriggerValueToShowObject = 1;
            var c = t.gameObject.AddComponent<SwitchEnemiesCounter>();
            c.CounterText = New<TMPro.TextMeshPro>("Text", t);
            return c;
        });
        TriggerOutput output = counter.GetComponent<TriggerOutput>();
        // The state is -1 before any prop registers and 0 once two props have registered on the
        // next frame.
        Assert.Equal(-1, output.TriggerState);
        DestructibleProp[] props = { Prop(p => p.EnemiesCounter = counter), Prop(p => p.EnemiesCounter = counter) };
        Frames(1);
        Assert.Equal(0, output.TriggerState);
        Assert.False(counter.CounterText.gameObject.activeSelf);
        // The count text appears only after 0.6 seconds.
        Seconds(0.6f);
        Assert.Equal("2", counter.CounterText.text);
        Assert.True(counter.CounterText.gameObject.activeSelf);
        EnemyContact contact = Contact(c => c.DestroyingProps = true);
        Send(contact, "OnTriggerEnter2D", props[0].GetComponent<Collider2D>());
        Assert.Equal("1", counter.CounterText.text);
        Assert.Equal(0, output.TriggerState);
        Send(contact, "OnTriggerEnter2D", props[1].GetComponent<Collider2D>());
        // At zero props left the state goes to 1, which matches TriggerValueToShowObject and shows
        // the door; the text hides on the next frame.
        Assert.Equal(1, output.TriggerState);
        Assert.True(output.ObjectToShow.activeSelf);
        Frames(1);
        Assert.False(counter.CounterText.gameObject.activeSelf);
        // Adding an enemy brings the state back to 0.
        counter.AddEnemy();
        Assert.Equal(0, output.TriggerState);
        Assert.Empty(Host.Exceptions);
    }

    EnemyCrushRaycast Crusher(Vector3 at, int marks) => Place(() =>
    {
        GameObject mark = Asset(() => Obj("Mark"));
        var parent = Obj("Crusher");
        parent.transform.position = at;
        var c = New<EnemyCrushRaycast>("Ray", parent.transform);
        c.Parent = parent;
        c.CrushingPrefab = mark;
        c.TotalCrushesToDisplay = marks;
        // Place gets the parent transform, and the ray component is fetched from its child.
        return parent.transform;
    }).GetComponentInChildren<EnemyCrushRaycast>();

    [Fact]
    public void CrusherLeavesMarksOnTheGroundUntilTheGroundOrItsMarksRunOut()
    {
        LoadLevel();
        BoxCollider2D ground = New<BoxCollider2D>("Ground");
        ground.transform.position = new Vector3(100f, -8f, 0f);
        // The ground spans x 40 to 160 with its top at y 0, so the first mark lands at (50, 0)
        // below the crusher.
        ground.size = new Vector2(120f, 16f);
        EnemyCrushRaycast crusher = Crusher(new Vector3(50f, 20f, 0f), 10);
        Transform parent = crusher.Parent.transform;
        Frames(1);
        Transform first = ground.transform.GetChild(0);
        Assert.Equal(new Vector3(50f, 0f, 0f), first.position);
        for (int i = 0; i < 8; i++)
        {
            parent.position += new Vector3(4f, 0f, 0f);
            Frames(1);
        }
        // Eight moves of 4 units give 32 units of travel and marks at 50, 66 and 82, one every 16
        // units.
        Assert.Equal(new[] { 50f, 66f, 82f }, ground.transform.Cast<Transform>().Select(t => t.position.x));
        Seconds(3f);
        Assert.True(first == null);
        // At x 170 the crusher is past the ground's end at 160 and its parent is destroyed.
        parent.position = new Vector3(170f, 20f, 0f);
        Frames(2);
        Assert.True(parent == null);
        // A crusher allowed zero marks destroys its parent, and the ground is left with a single
        // mark.
        Transform limited = Crusher(new Vector3(120f, 20f, 0f), 0).Parent.transform;
        Frames(2);
        Assert.True(limited == null);
        Assert.Single(ground.transform.Cast<Transform>());
        Assert.Empty(Host.Exceptions);
    }
}
