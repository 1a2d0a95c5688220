/*
 * Checks screw collectibles: picking them up with the robot or the ship, the cases where a screw
 * must stay put, restoring screws on a restart, and the flying-out motion of thrown screws. Levels
 * are loaded with extra screws placed by a builder callback, and pickups are triggered by touching
 * a screw with a given transform. Counts are read from the in-game bar and from a private static
 * session counter on Achievements.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class CollectibleTests : RocketStageTest
{
    /// <summary>
    /// Reads the private static session screw count through reflection.
    /// </summary>
    static int ScrewsStat => (int)typeof(Achievements).GetField("SessionCollectedScrews", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    static void Screws(GameObject level)
    {
        // Two screws, at x 20 and 60, so the bar shows a total of 02.
        Part<CollectibleScrew>(level, "Screw1", 20f);
        Part<CollectibleScrew>(level, "Screw2", 60f);
    }

    [Fact]
    public void RobotPicksAScrewUpAndARestartRestoresIt()
    {
        Load("LevelTutorialJumping", Screws);
        Resume();
        LevelDefinition level = P.LevelDefinitionScript;
        CollectibleScrew screw = Get<CollectibleScrew>("Screw1");
        Land();
        Touch(screw, P);
        Assert.False(screw.gameObject.activeSelf);
        // Picking a screw hides it and shows its pickup effect; the bar counts 01/02 and the
        // session counter 1.
        Assert.True(screw.PickupObject.activeSelf);
        Assert.Equal(1, M.IngameBarInstance.ActualScrews);
        Assert.Equal("01/02", M.IngameBarInstance.ScrewsText.text);
        Assert.Equal(1, ScrewsStat);

        // Holding R for 120 frames reloads the level as a new instance, with the screw back and
        // the bar at 00/02.
        Press(KeyCode.R, 120);
        Assert.NotSame(level, P.LevelDefinitionScript);
        Assert.True(Get<CollectibleScrew>("Screw1").gameObject.activeSelf);
        Assert.Equal("00/02", M.IngameBarInstance.ScrewsText.text);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData("cutscene")]
    [InlineData("crate")]
    [InlineData("energy")]
    public void ScrewIsLeftWhen(string situation)
    {
        Load("LevelTutorialJumping", level => { Screws(level); Part<StorageRobot>(level, "DoorA"); });
        // Only the cutscene case stays in the unresumed intro; the energy case first enters the
        // storage robot's door.
        if (situation != "cutscene") Resume();
        CollectibleScrew screw = Get<CollectibleScrew>("Screw1");
        if (situation == "energy") EnterDoor();
        // The crate case touches the screw with a fresh object instead of the robot.
        Touch(screw, situation == "crate" ? new GameObject("Crate").transform : P);
        Assert.True(screw.gameObject.activeSelf);
        Assert.Equal(0, M.IngameBarInstance.ActualScrews);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TestLevelRestartPutsPickedScrewsBackToBePickedAgain()
    {
        Load("LevelTutorialJumping", Screws);
        Resume();
        // A level placed in the scene is a test level, restarted in place.
        M.TestLevel = true;
        LevelDefinition level = P.LevelDefinitionScript;
        CollectibleScrew screw = Get<CollectibleScrew>("Screw1");
        Land();
        Touch(screw, P);
        Press(KeyCode.R, 90);
        // Unlike a normal restart, the level instance is kept and the screw returns active with
        // its pickup effect hidden, so it can be counted again.
        Assert.Same(level, P.LevelDefinitionScript);
        Assert.True(screw.gameObject.activeSelf);
        Assert.False(screw.PickupObject.activeSelf);
        Assert.Equal(0, M.IngameBarInstance.ActualScrews);
        Touch(screw, P);
        Assert.Equal(1, M.IngameBarInstance.ActualScrews);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ShipPullsANearScrewInAndPicksItUp()
    {
        Load("LevelRocket", level => { RocketStage(level); Part<CollectibleScrew>(level, "Near", 40f, 20f); });
        Frames(5);
        PlayerRocket ship = Skip();
        CollectibleScrew screw = Get<CollectibleScrew>("Near");
        // The ship's pull reparents the screw under an object named with a Screw_ prefix and moves
        // it off its (40, 20) start.
        Assert.StartsWith("Screw_", screw.transform.parent.name);
        Assert.NotEqual(new Vector3(40f, 20f, 0f), screw.transform.position);
        Touch(screw, ship.PlayerSprite);
        Assert.False(screw.gameObject.activeSelf);
        Assert.Equal(1, M.IngameBarInstance.ActualScrews);
        Assert.Equal(1, ScrewsStat);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ThrownScrewFliesOutFromItsParentAndItsWobbleGrows()
    {
        Load("LevelTutorialJumping", level =>
        {
            GameObject burst = GameBuilder.Child(level, "Burst");
            // Two screws with the same settings, one placed at x 10 and one at x 0.
            foreach ((string name, float x) in new[] { ("Thrown", 10f), ("Dropped", 0f) })
            {
                InitialImpulseScrew screw = Part<InitialImpulseScrew>(burst, name, x);
                screw.TimeToStopMovement = 0.6f;
                screw.MaxAmplitude = 4f;
            }
        });
        Frames(10);
        InitialImpulseScrew thrown = Get<InitialImpulseScrew>("Thrown");
        float x = thrown.ObjectToMove.transform.localPosition.x;
        Assert.InRange(x, 1f, 15f);
        // The wobble grows in step with the distance moved toward 16 units: amplitude = x / 16 ×
        // 4, so 8 units give 2.
        Assert.Equal(x / 16f * 4f, thrown.SinusObject.Amplitude, 3);
        Seconds(1f);
        // After a second the thrown screw rests 16 units out with the full amplitude of 4, while
        // the dropped one never moves yet still reaches that amplitude.
        Assert.Equal(new Vector3(16f, 0f, 0f), thrown.ObjectToMove.transform.localPosition);
        Assert.Equal(4f, thrown.SinusObject.Amplitude);
        InitialImpulseScrew dropped = Get<InitialImpulseScrew>("Dropped");
        Assert.Equal(Vector3.zero, dropped.ObjectToMove.transform.localPosition);
        Assert.Equal(4f, dropped.SinusObject.Amplitude);
        Assert.Empty(Host.Exceptions);
    }
}
