using System.Linq;
using UnityEngine;
using Xunit;

public class LevelEndTests : PlayLevelTest
{
    void Log(string w) { var p = P; var s = SaveManager.Instance.State.Slots[0]; System.Console.WriteLine($"XX {w}: cut {p.Cutscene} fin {p.IsFinishedLevel} goto {p.GoToPosition} v {p.PlayerRB.velocity} level {main.ActualLevelId} {p.LevelDefinitionScript?.name} pos {p.transform.position} vis {p.PlayerSprite.color.a} time {main.IngameBarInstance.ActualTime} highest {s.HighestLevel} states {string.Join(";", s.LevelStates.Select(l => l.LevelName + " " + l.FinishedTime + " " + l.CollectedItems + " " + l.FlawlessRun + " " + l.BestLevelScore))} reward {main.NextLevelInstance.gameObject.activeSelf} sel {UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject?.name}"); }

    [Fact]
    public void Explore()
    {
        Player p = Play(2);
        Seconds(2); Log("start");
        var door = p.LevelDefinitionScript.EndLevel.DoorController;
        System.Console.WriteLine("XX door " + door.transform.position);
        door.SendMessage("OnTriggerEnter2D", Body);
        Frames(3); Log("door");
        p.transform.position = new Vector3(21, 8, 0);
        Frames(3); Log("passed");
        Seconds(1.5f); Log("1.5s");
        Seconds(5f); Log("5s");
        System.Console.WriteLine("XX " + string.Join("\n", Host.Exceptions));
    }

    [Fact]
    public void ExploreIntro()
    {
        main = Boot();
        Press(KeyCode.Return); Press(KeyCode.Return); Log("dialog " + main.ConfirmationDialogInstance.ActualMenuId);
        Press(KeyCode.Return); Log("picked");
        Hold(KeyCode.Space, 90); Frames(5); Log("skipped");
        Body = P.gameObject.AddComponent<BoxCollider2D>();
        Ground = Solid("Ground", 0, P.transform.position + Vector3.down * 8);
        Land(); Log("landed");
        P.LevelDefinitionScript.EndLevel.DoorController.SendMessage("OnTriggerEnter2D", Body);
        Frames(3); Log("door");
        P.transform.position = new Vector3(21, 8, 0);
        Frames(3); Log("passed");
        Seconds(3f); Log("3s");
        System.Console.WriteLine("XX " + string.Join("\n", Host.Exceptions));
    }
}
