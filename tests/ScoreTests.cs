/*
 * Checks Helper's stage score, total score and completion percentage against hand-computed
 * numbers. One test plays and finishes a stage through HudStage, the others fill Slot.LevelStates
 * directly and call Helper. TimeScore mirrors the time part of the score so expected values can be
 * built from the measured time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScoreTests : HudStage
{
    /// <summary>
    /// Hundredths of a second under a 60 s goal, times ten. For 59.5 s that is (6000 − 5950) × 10 =
    /// 500; for 61 s it is −1000.
    /// </summary>
    static int TimeScore(float time) => Mathf.FloorToInt((60f * 100.0f - Mathf.FloorToInt(time * 100.0f)) * 10);

    [Fact]
    public void FinishingSavesTheStageScoreTheTotalAndTheCompletion()
    {
        Play(screws: 2);
        Pick(0);
        Seconds(1f);
        Finish();
        float time = Bar.GetRoundedActualTime();
        SaveState.LevelState record = Slot.LevelStates.Single();
        // The finished score is MinimalScore, plus 50 for the one screw picked, plus the time part
        // for the rounded HUD time.
        int score = Helper.MinimalScore + 50 + TimeScore(time);
        Assert.Equal((Stage, 1, time, false, false), (record.LevelName, record.CollectedItems, record.FinishedTime, record.FlawlessRun, record.FlawlessSilver));
        Assert.Equal(score, record.BestLevelScore);
        Assert.Equal(score, Helper.GetTotalScore());
        // The HUD shows the stage score zero-padded to five digits.
        Assert.Equal(score.ToString("00000"), Bar.TextScoreStage.text);
        // 1 screw and 1 time trophy of 2 screws and 2 trophies for each of the 52 stages
        Assert.Equal(1, Helper.GetCompletion(0));
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// 50 base, 50 per screw and the time part, multiplied by 4 for two flawless marks, 2 for one
    /// and 1 for none. At 61 s only the 50 remains, so a negative time part is not added.
    /// </summary>
    [Theory]
    [InlineData(2, 59.5f, 2, (50 + 100 + 500) * 4)]
    [InlineData(1, 59.5f, 1, (50 + 50 + 500) * 2)]
    [InlineData(0, 61f, 0, 50)]
    public void ARunScoresScrewsTimeUnderTheGoalAndTheFlawlessMultiplier(int screws, float time, int flawless, int score)
    {
        Boot(2);
        Assert.Equal(score, Helper.GetStageScore(1, screws, time, flawless));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void StoredBestScoresAreReusedAndUnfinishedStagesScoreNothing()
    {
        Main main = Boot(2);
        List<SaveState.LevelState> records = Slot.LevelStates;
        records.Add(new SaveState.LevelState { LevelName = main.LevelNames[0], FinishedTime = 10f, BestLevelScore = 999 });
        records.Add(new SaveState.LevelState { LevelName = main.LevelNames[1], FinishedTime = 59.5f, CollectedItems = 2, BestLevelScore = 1234 });
        records.Add(new SaveState.LevelState { LevelName = main.LevelNames[2], FinishedTime = 59.5f, CollectedItems = 2, FlawlessRun = true });
        // Arguments of -1 make GetStageScore use the slot's records: a stored BestLevelScore is
        // returned as is.
        Assert.Equal(1234, Helper.GetStageScore(1, -1, 0f, -1));
        // Stage 2 has no stored best, so its score is computed from the record: (50 + 100 + 500) ×
        // 4 = 2600.
        Assert.Equal((50 + 100 + 500) * 4, Helper.GetStageScore(2, -1, 0f, -1));
        // Index 0 scores 0 despite its record of 999, and index 3 has no record. The total is
        // therefore 1234 + 2600.
        Assert.Equal(0, Helper.GetStageScore(0, -1, 0f, -1));
        Assert.Equal(0, Helper.GetStageScore(3, -1, 0f, -1));
        Assert.Equal(1234 + 2600, Helper.GetTotalScore());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void CompletionCountsScrewsTimeTrophiesAndMedalsOfListedStagesOnly()
    {
        Main main = Boot(2);
        Slot.LevelStates.AddRange(new[]
        {
            new SaveState.LevelState { LevelName = main.LevelNames[0], FinishedTime = 10f, CollectedItems = 5, FlawlessRun = true },
            new SaveState.LevelState { LevelName = "Unknown", FinishedTime = 10f, CollectedItems = 5, FlawlessRun = true },
            new SaveState.LevelState { LevelName = main.LevelNames[1], FinishedTime = 10f, CollectedItems = 2, FlawlessRun = true, FlawlessSilver = true },
            new SaveState.LevelState { LevelName = main.LevelNames[2], FinishedTime = 70f, CollectedItems = 1, FlawlessSilver = true },
            new SaveState.LevelState { LevelName = main.LevelNames[3], CollectedItems = 1 },
        });
        // 4 screws, 1 time trophy, gold 1 + silver 0.5, of no screws and 2 for each of the 52 stages
        Assert.Equal(Mathf.FloorToInt(100 * 6.5f / 104), Helper.GetCompletion(0));
        Assert.Empty(Host.Exceptions);
    }
}
