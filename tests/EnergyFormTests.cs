using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Loads a level through Main's flow with the job's objects built into its prefab, as its scene holds them.</summary>
public abstract class StageTest : GameTest
{
    protected Main Load(string level, Action<GameObject> build, int difficulty = 0)
    {
        Main main = Boot();
        SaveManager.Instance.State.Slots[0].Difficulty = difficulty;
        GameObject prefab = Resources.Load<GameObject>("Levels/" + level);
        GameObject.AssetMode = true;
        try { build(prefab); GameBuilder.Fill(prefab); }
        finally { GameObject.AssetMode = false; }
        main.ActualLevelId = main.GetLevelID(level) - 1;
        main.StartNextLevel(Player.Get().transform);
        for (int i = 0; i < 600 && Player.Get().LevelDefinitionScript.name != level + "(Clone)"; i++) Frames(1);
        return main;
    }

    protected static Collider2D Body(Component c) => c.GetComponent<Collider2D>() ?? c.gameObject.AddComponent<BoxCollider2D>();
    protected static T Find<T>(string name) where T : Component => Player.Get().LevelDefinitionScript.GetComponentsInChildren<T>(true).First(t => t.name == name);
}

public class EnergyFormTests : StageTest
{
    static StorageRobot Door(GameObject level, string name, float x)
    {
        var door = GameBuilder.Add<StorageRobot>(level, name);
        door.transform.localPosition = new Vector3(x, 0f, 0f);
        door.DoorAnimator = door.gameObject.AddComponent<Animator>();
        return door;
    }

    [Fact]
    public void Explore()
    {
        Main main = Load("LevelTutorialEnergy", level =>
        {
            Door(level, "DoorA", 0f);
            var b = Door(level, "DoorB", 200f);
            var exit = GameBuilder.Add<EnergyTriggerEnter>(b.gameObject, "Exit");
            exit.RobotStorageParent = b;
            exit.NewForm = PlayerStates.Type.Robot;
            Resources.Load<PlayerEnergyForm>("Prefabs/Controllable/MainCharacterEnergy").MovementSpeed = 100f;
        });
        Player p = Player.Get();
        Frames(100);
        Console.WriteLine("cut " + p.Cutscene + " " + p.AnimState + " " + p.transform.position);
        var ground = new GameObject("Ground", typeof(BoxCollider2D)); p.PlayerRB.velocity = Vector2.down * 40;
        p.GroundContact.SendMessage("OnTriggerEnter2D", ground.GetComponent<Collider2D>());
        Frames(10);
        Console.WriteLine("cut " + p.Cutscene + " " + p.AnimState + " " + p.transform.position + " " + p.GroundContact.InContact);
        var doorA = Find<StorageRobot>("DoorA");
        var doorB = Find<StorageRobot>("DoorB");
        doorA.SendMessage("OnTriggerEnter2D", Body(p));
        Frames(2);
        Console.WriteLine("bubble " + doorA.BubbleToEnter.activeSelf + " " + string.Join(",", doorA.DoorAnimator.FiredTriggers));
        Press(KeyCode.UpArrow, 5);
        Console.WriteLine("cut " + p.Cutscene + " form " + PlayerStates.Instance.ActualForm);
        Seconds(1.5f);
        var e = PlayerStates.Instance.GetEnergyObject();
        Console.WriteLine("cut " + p.Cutscene + " form " + PlayerStates.Instance.ActualForm + " e " + e?.transform.position + " " + string.Join(",", doorB.DoorAnimator.FiredTriggers)+ " / " + string.Join(",", doorA.DoorAnimator.FiredTriggers));
        Input.Press(KeyCode.RightArrow); Frames(10);
        Console.WriteLine("v " + e.PlayerRB.velocity);
        Input.Release(KeyCode.RightArrow);
        Find<EnergyTriggerEnter>("Exit").SendMessage("OnTriggerEnter2D", Body(e));
        Seconds(2f);
        Console.WriteLine("cut " + p.Cutscene + " form " + PlayerStates.Instance.ActualForm + " e " + (e == null) + " p " + p.transform.position + " " + string.Join(",", doorB.DoorAnimator.FiredTriggers)+ " / " + string.Join(",", doorA.DoorAnimator.FiredTriggers) + " " + doorA.NearDoorState + doorB.NearDoorState + " layer " + p.PlayerAnimator.gameObject.layer);
        Console.WriteLine(string.Join("\n", Host.Exceptions));
    }
}
