using System.Linq;
using UnityEngine;
using Xunit;

public class DeathTests : PlayLevelTest
{
    void Log(string w) { var p = P; var s = SaveManager.Instance.State.Slots[0]; System.Console.WriteLine($"XX {w}: hearts {main.IngameBarInstance.GetHeats()} killed {s.KilledTimes} prot {p.ProtectedFromDeath} cut {p.Cutscene} v {p.PlayerRB.velocity} level {main.ActualLevelId} {p.LevelDefinitionScript?.name} pos {p.transform.position} vis {p.PlayerSprite.color.a} time {main.IngameBarInstance.ActualTime} dialog {main.ConfirmationDialogInstance.gameObject.activeSelf}"); }

    [Theory]
    [InlineData(-1)]
    [InlineData(0)]
    [InlineData(1)]
    public void Explore(int difficulty)
    {
        Player p = Play(2, difficulty);
        var part = GameBuilder.Add<Rigidbody2D>(p.DeadBodyPrefab_Mechanic.gameObject, "Part");
        p.DeadBodyPrefab_Mechanic.RigidBodies = new[] { part };
        Seconds(1); Log("start");
        p.KillPlayer(PlayerStates.Kill.Contact, p.transform.position + Vector3.right * 4);
        Frames(1); Log("hit1");
        p.KillPlayer(PlayerStates.Kill.Contact, p.transform.position);
        Frames(1); Log("hit2");
        Seconds(2); Log("2s");
        for (int k = 0; k < 8; k++) { Land(); p.KillPlayer(PlayerStates.Kill.Contact, p.transform.position); Frames(1); Log("hit" + k); Seconds(3); Log("after" + k); }
        System.Console.WriteLine("XX " + string.Join("\n", Host.Exceptions));
    }
}
