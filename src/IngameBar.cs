/*
 * Runs the in-game HUD bar for a level: a running timer measured against a goal time, a screw
 * counter measured against a goal count, optional heart icons, and the end-of-level results panel.
 * InitTime and InitScrews must run first, because they cache the RectTransforms that DisplayTime
 * and DisplayScrews move; until InitTime has run, DisplayTime returns without drawing. Update
 * advances ActualTime with unscaled delta time except during cutscenes, pause or a frozen timer,
 * and it blinks the timer text while the timer is frozen. ShowReward fills the results panel,
 * restarts the ShowScore count-up coroutine and awards progression achievements.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IngameBar : MonoBehaviour
{
    public TextMeshProUGUI TimeText;
    public TextMeshProUGUI ScrewsText;
    public TextMeshProUGUI GoalText;
    public TextMeshProUGUI PersonalRecordText;
    public TextMeshProUGUI CompletedText;
    public GameObject FrameRecordSmall;
    public GameObject FrameRecordLarge;
    public GameObject NewRecord;
    public Color TimeOk;
    public Color TimeKo;
    public Color TimeKoAlreadyDone;
    public Color AlreadyDone;
    public Color AlreadyDoneTimer;
    public Color ScrewsDone;
    public Color ScrewsNormal;
    public Color ScoreIncrementNormal;
    public Color ScoreIncrementZero;
    public GameObject ScrewsOk;
    public GameObject TimeGoalOk;
    public Animator TimerAnimator;
    public Image TimerSpriteKo;
    public Image TimerSpriteBack;
    public Image TimerSprite;
    public Animator Flawless1;
    public Animator Flawless2;
    public GameObject FlawlessSilver1;
    public GameObject FlawlessSilver2;
    public GameObject PauseSign;
    public int GoalScrews;
    public int ActualScrews;
    /// <summary>
    /// Set from the active save slot by CheckTimeIfAlreadyDone and CheckScrewsIfAlreadyDone when a
    /// stored result for this level already meets the goal. When set, the HUD uses the AlreadyDone
    /// colours and keeps the tick icons shown even if the current run misses the goal.
    /// </summary>
    bool TimeGoalAlreadyDone;
    bool ScrewGoalAlreadyDone;
    /// <summary>
    /// FreezedTimeSpeed is the number of blink cycles per second while the timer is frozen, and
    /// FreezedActualTime is the blink phase, kept in [0, 1) by the wrap in Update.
    /// </summary>
    float FreezedTimeSpeed = 1.0f;
    float FreezedActualTime;
    public float ActualTime;
    public float GoalTime;
    RectTransform ScrewsTextTransform;
    RectTransform TimeTextTransform;
    public TextMeshProUGUI TextScoreStage;
    public TextMeshProUGUI TextScoreScrews;
    public TextMeshProUGUI TextScoreTime;
    public TextMeshProUGUI TextScoreFlawless;
    public TextMeshProUGUI TextScoreTotal;
    public TextMeshProUGUI TextScoreTotalIncrement;
    public GameObject RewardFlawless;
    public GameObject IconFlawless;
    public GameObject IconSilver;
    public AudioSource ScoreSound;
    /// <summary>
    /// Null until hearts are first built, then one entry per heart slot. Shown records whether a
    /// show or hide trigger was sent last, so a Hide trigger is sent only to hearts that are
    /// currently visible.
    /// </summary>
    List<HeartContaier> HeartContainers;
    public class HeartContaier
    {
        public Animator HeartAnimator = null;
        public bool Shown = false;
    }
    public Animator HeartPrefab;
    public GameObject HeartsLayout;
    /// <summary>
    /// Hearts is the current count and HeartsTotal the maximum; GetActualFlawlessState compares the
    /// two.
    /// </summary>
    int Hearts;
    int HeartsTotal;
    public Animator BarAnimator;
    /// <summary>
    /// Handle to the running ShowScore coroutine, kept so that ShowReward and ShowBar can stop it
    /// before restarting the panel or hiding the bar.
    /// </summary>
    IEnumerator CoroutineShowScore;
    // Update is called once per frame
    void Update()
    {
        // The blink changes only the alpha of the current text colour; the colour itself is
        // whatever DisplayTime set last.
        Color ColorActual = TimeText.color;
        if (Player.Get().FreezedTimer == true)
        {
            if (Main.Get().Pause == true)
            {
                // When the game is paused while the timer is frozen, the text stays opaque and the
                // pause sign is hidden.
                ColorActual.a = 1.0f;
                PauseSign.SetActive(false);
            }
            else
            {
                PauseSign.SetActive(true);
                // The phase advances by FreezedTimeSpeed cycles per second and wraps by
                // subtracting 1. For example, at speed 1 the sine is positive during the first
                // half-second of each cycle (alpha 1) and negative during the second (alpha 0.5).
                FreezedActualTime += Time.deltaTime * FreezedTimeSpeed;
                if (FreezedActualTime > 1.0f)
                {
                    FreezedActualTime--;
                }
                if (Mathf.Sin(FreezedActualTime * Mathf.PI * 2.0f) > 0.0f)
                {
                    ColorActual.a = 1.0f;
                }
                else
                {
                    ColorActual.a = 0.5f;
                }
            }
        } else
        {
            ColorActual.a = 1.0f;
            PauseSign.SetActive(false);
        }
        TimeText.color = ColorActual;
        // No time accumulates during cutscenes, pause or a frozen timer. The early return also
        // skips DisplayTime, so the text keeps its last value.
        if (Player.Get().Cutscene == true || Main.Get().Pause == true || Player.Get().FreezedTimer == true)
        {
            return;
        }
        // Unscaled delta time keeps the clock at real speed even when Time.timeScale is changed.
        ActualTime += Time.unscaledDeltaTime;
        DisplayTime();
    }
    /// <summary>
    /// Formats seconds as MM:SS, or as MM:SS.hh when fractions is true. The input is capped at 5940
    /// s (99:00) so the minutes stay two digits. For example, 83.456 gives 01:23.45, because the
    /// int cast truncates the hundredths (8345.6 % 100 = 45.6, then 45) instead of rounding them.
    /// </summary>
    public string getTimeFormated(float time, bool fractions)
    {
        string output;
        if (time > 5940.0f)
        {
            time = 5940.0f;
        }
        int WholeMinutes = (int)time / 60;
        int WholeSeconds = (int)time % 60;
        string Minutes = string.Format("{0:00}", WholeMinutes);
        string Seconds = string.Format("{0:00}", WholeSeconds);
        if (fractions == true)
        {
            string Fractions = string.Format("{0:00}", ((int)(time * 100 % 100)));
            output = Minutes + ":" + Seconds + "." + Fractions;
        }
        else
        {
            output = Minutes + ":" + Seconds;
        }
        return output;
    }
    /// <summary>
    /// Colours, positions and fills the timer from ActualTime, passed through
    /// Helper.GetRoundedTime, against GoalTime. The text sits at y -24 whenever TimeGoalOk is shown
    /// and at -28 whenever it is hidden.
    /// </summary>
    public void DisplayTime()
    {
        // TimeTextTransform is cached only by InitTime, so this returns for any call made before
        // the level has set up its timer.
        if (TimeTextTransform == null)
        {
            return;
        }
        // Over the goal, the text uses TimeKo, or TimeKoAlreadyDone with the tick still shown if a
        // saved run met the goal. These branches do not recolour TimerSpriteBack or TimerSprite,
        // so those keep the colours from the last frame that was within the goal.
        if ((Helper.GetRoundedTime(ActualTime) > GoalTime))
        {
            if (TimeGoalAlreadyDone == true)
            {
                TimeText.color = TimeKoAlreadyDone;
                TimeGoalOk.SetActive(true);
                TimeTextTransform.anchoredPosition = new Vector2(140.0f, -24.0f);
            }
            else
            {
                TimeText.color = TimeKo;
                TimeGoalOk.SetActive(false);
                TimeTextTransform.anchoredPosition = new Vector2(140.0f, -28.0f);
            }
        }
        else
        {
            if (TimeGoalAlreadyDone == true)
            {
                TimeText.color = AlreadyDone;
                TimerSpriteBack.color = AlreadyDone;
                TimerSprite.color = TimeKoAlreadyDone;
                TimeGoalOk.SetActive(true);
                TimeTextTransform.anchoredPosition = new Vector2(140.0f, -24.0f);
            }
            else
            {
                TimeText.color = TimeOk;
                TimerSpriteBack.color = TimeOk;
                TimerSprite.color = TimeKo;
                TimeGoalOk.SetActive(false);
                TimeTextTransform.anchoredPosition = new Vector2(140.0f, -28.0f);
            }
        }
        // The fraction of the goal used drives the dial animation. For example, 30 s of a 60 s
        // goal plays Timer_loop at normalised time 0.5, its midpoint.
        float TimePercentage = Helper.GetRoundedTime(ActualTime) / GoalTime;
        // Past the goal, the clip is no longer scrubbed and the Ko overlay is shown at full in its
        // place.
        if (TimePercentage > 1.0f)
        {
            TimePercentage = 1.0f;
            TimerSpriteKo.gameObject.SetActive(true);
            if (TimeGoalAlreadyDone == true)
            {
                TimerSpriteKo.color = TimeKoAlreadyDone;
            }
            else
            {
                TimerSpriteKo.color = TimeKo;
            }
        }
        else
        {
            TimerSpriteKo.gameObject.SetActive(false);
            if ( TimerAnimator.isActiveAndEnabled == true )
            {
                TimerAnimator.Play("Timer_loop", -1, TimePercentage);
            }
        }
        TimeText.text = getTimeFormated(Helper.GetRoundedTime(ActualTime), true);
    }
    /// <summary>
    /// Clamps ActualScrews to GoalScrews, so extra pickups never raise the count above the goal,
    /// and the score helpers that later read ActualScrews receive at most GoalScrews. Meeting the
    /// goal in this run uses ScrewsDone. Otherwise the text uses AlreadyDone if a saved run met the
    /// goal, else ScrewsNormal. The tick icon and the -24/-28 offset follow the same rule as the
    /// timer.
    /// </summary>
    void DisplayScrews()
    {
        if (ActualScrews >= GoalScrews)
        {
            ActualScrews = GoalScrews;
            ScrewsText.color = ScrewsDone;
            ScrewsOk.SetActive(true);
            ScrewsTextTransform.anchoredPosition = new Vector2(23.0f, -24.0f);
        }
        else
        {
            if (ScrewGoalAlreadyDone == true)
            {
                ScrewsText.color = AlreadyDone;
                ScrewsOk.SetActive(true);
                ScrewsTextTransform.anchoredPosition = new Vector2(23.0f, -24.0f);
            }
            else
            {
                ScrewsText.color = ScrewsNormal;
                ScrewsOk.SetActive(false);
                ScrewsTextTransform.anchoredPosition = new Vector2(23.0f, -28.0f);
            }
        }
        ScrewsText.text = Helper.GetScrewsFormated(ActualScrews, GoalScrews, "{0:00}");
    }
    /// <summary>
    /// ActualLevelId -1 is treated as a level with no save entry, so the flag stays false. A
    /// negative id from FinishedLevelSaveId likewise leaves it false. A saved FinishedTime at or
    /// under goalTime sets the flag.
    /// </summary>
    void CheckTimeIfAlreadyDone(float goalTime)
    {
        TimeGoalAlreadyDone = false;
        if (Main.Get().ActualLevelId == -1)
        {
            return;
        }
        int Id = SaveManager.Instance.FinishedLevelSaveId(Main.Get().LevelNames[Main.Get().ActualLevelId]);
        if ( Id >= 0)
        {
            if ( SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[Id].FinishedTime <= goalTime)
            {
                TimeGoalAlreadyDone = true;
            }
        }
    }
    /// <summary>
    /// Compares the saved CollectedItems against GoalScrews, so GoalScrews must be set before this
    /// runs; InitScrews assigns it first.
    /// </summary>
    void CheckScrewsIfAlreadyDone()
    {
        ScrewGoalAlreadyDone = false;
        if (Main.Get().ActualLevelId == -1)
        {
            return;
        }
        int Id = SaveManager.Instance.FinishedLevelSaveId(Main.Get().LevelNames[Main.Get().ActualLevelId]);
        if (Id >= 0)
        {
            if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[Id].CollectedItems >= GoalScrews)
            {
                ScrewGoalAlreadyDone = true;
            }
        }
    }
    /// <summary>
    /// Called by ShowReward at the end of a level. Level id 1 awards the jump achievement, and the
    /// named levels award the boss achievements. LevelMoonBossFight also awards a finish
    /// achievement that depends on the slot's Difficulty, 0 or 1. A fast time and any nonzero
    /// flawless state each award their own achievement.
    /// </summary>
    public void SetProgressionAchievements()
    {
        Achievements.CheckStatAchievements();

        // Ach Jump
        if (Main.Get().ActualLevelId == 1)
        {
            Achievements.CompleteAchievement(Achievements.Stat.ACHIEVEMENT_JUMP);
        }

        // Bosses
        if (Main.Get().LevelNames[Main.Get().ActualLevelId] == "LevelBossMCHammer")
        {
            Achievements.CompleteAchievement(Achievements.Stat.ACHIEVEMENT_FIRSTBOSS);
        }
        if (Main.Get().LevelNames[Main.Get().ActualLevelId] == "LevelRocket")
        {
            Achievements.CompleteAchievement(Achievements.Stat.ACHIEVEMENT_SECONDBOSS);
        }
        if (Main.Get().LevelNames[Main.Get().ActualLevelId] == "LevelBossSpeedB")
        {
            Achievements.CompleteAchievement(Achievements.Stat.ACHIEVEMENT_THIRDBOSS);
        }
        if (Main.Get().LevelNames[Main.Get().ActualLevelId] == "LevelMoonBossFight")
        {
            if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty == 0)
            {
                Achievements.CompleteAchievement(Achievements.Stat.ACHIEVEMENT_FINISH_NORMAL);
            }
            if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty == 1)
            {
                Achievements.CompleteAchievement(Achievements.Stat.ACHIEVEMENT_FINISH_INSANE);
            }
        }
        // Fast Levels
        if (ActualTime < 1.5)
        {
            Achievements.CompleteAchievement(Achievements.Stat.ACHIEVEMENT_UNDER_1_5SEC);
        }

        // First Clean Run
        if (GetActualFlawlessState() > 0)
        {
            Achievements.CompleteAchievement(Achievements.Stat.ACHIEVEMENT_FIRSTPERFECTRUN);
        }
    }
    /// <summary>
    /// On Difficulty -1, losing any heart (Hearts below HeartsTotal) passes CheckingHearts as false
    /// to Helper.ReturnFlawlessState; every other difficulty passes true. Callers treat a result
    /// above 0 as a flawless run and a result of 1 as the silver variant.
    /// </summary>
    public int GetActualFlawlessState()
    {
        bool CheckingHearts = true;
        if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty == -1)
        {
            if (Hearts < HeartsTotal)
            {
                CheckingHearts = false;
            }
        }
        return Helper.ReturnFlawlessState(Main.Get().ActualLevelId, ActualScrews, GetRoundedActualTime(), CheckingHearts);
    }
    /// <summary>
    /// Results-panel coroutine. It fills the stage breakdown at once, waits 1.2 s, then counts the
    /// stage score up from Helper.MinimalScore over about 1.8 s in 0.05 s steps with a rising-pitch
    /// sound. After a further 0.5 s wait it counts the running total from oldTotalScore to
    /// newTotalScore.
    /// </summary>
    public IEnumerator ShowScore(int oldTotalScore, int newTotalScore)
    {
        int ScrewsScore = Helper.GetStageScrewsScore(Main.Get().ActualLevelId, ActualScrews);
        int TimeScore = Helper.GetStageTimeScore(Main.Get().ActualLevelId, GetRoundedActualTime());
        TextScoreStage.text = string.Format("{0:00000}", 0);
        TextScoreScrews.text = "+" + ScrewsScore.ToString();
        TextScoreTime.text = "+" + TimeScore.ToString();
        if (ScrewsScore > 0)
        {
            TextScoreScrews.color = ScoreIncrementNormal;
        }
        else
        {
            TextScoreScrews.color = ScoreIncrementZero;
        }
        if (TimeScore > 0)
        {
            TextScoreTime.color = ScoreIncrementNormal;
        }
        else
        {
            TextScoreTime.color = ScoreIncrementZero;
        }
        int FlawlessState = GetActualFlawlessState();
        int Multiplier = Helper.GetStageFlawlessMultiplier(Main.Get().ActualLevelId, FlawlessState);
        // A multiplier above 1 shows "xN", with the silver icon for flawless state 1 and the gold
        // icon for any other state. Otherwise the whole multiplier row is hidden.
        if (Multiplier > 1)
        {
            TextScoreFlawless.text = "x" + Multiplier.ToString();
            if ( FlawlessState == 1 )
            {
                IconFlawless.SetActive(false);
                IconSilver.SetActive(true);
                TextScoreFlawless.gameObject.SetActive(true);
            }
            else
            {
                IconFlawless.SetActive(true);
                IconSilver.SetActive(false);
                TextScoreFlawless.gameObject.SetActive(true);
            }
        }
        else
        {
            TextScoreFlawless.gameObject.SetActive(false);
            IconFlawless.SetActive(false);
            IconSilver.SetActive(false);
        }
        // The total increment label stays empty when the total did not rise.
        int Increment = newTotalScore - oldTotalScore;
        if (Increment > 0)
        {
            TextScoreTotalIncrement.text = "+" + Increment.ToString();
        }
        else
        {
            TextScoreTotalIncrement.text = "";
        }
        Helper.Log("Screws Score: " + ScrewsScore.ToString() + ", Time Score: " + TimeScore.ToString() + ", Multiplier: " + Multiplier.ToString() + ", Total: " + Helper.GetStageScore(Main.Get().ActualLevelId, ActualScrews, GetRoundedActualTime(), GetActualFlawlessState()).ToString());
        yield return new WaitForSeconds(1.2f);
        float tick = 0.05f;
        float lerpTime = 1.8f;
        float actualTime = 0.0f;
        // Pitch starts at 0.2 and rises by 0.01 on each tick. The stage loop takes roughly 36
        // ticks, so the pitch ends near 0.56, and the total loop keeps raising it from there.
        ScoreSound.pitch = 0.2f;
        float scorePitchIncrement = 0.01f;
        int scoreToDisplay = Helper.GetStageScore(Main.Get().ActualLevelId, ActualScrews, GetRoundedActualTime(), GetActualFlawlessState());
        // The counting sound plays only when there is something to count up from the minimal
        // score.
        if (scoreToDisplay > Helper.MinimalScore)
        {
            ScoreSound.gameObject.SetActive(true);
        }
        while (actualTime <= lerpTime)
        {
            actualTime += tick;

            yield return new WaitForSeconds(tick);

            ScoreSound.pitch += scorePitchIncrement;
            // On the last tick, actualTime / lerpTime can exceed 1, but Mathf.Lerp clamps its
            // parameter, so the number never overshoots. The float is formatted as a whole number
            // padded to five digits.
            TextScoreStage.text = string.Format("{0:00000}", (Mathf.Lerp(Helper.MinimalScore, scoreToDisplay, actualTime / lerpTime)));
        }
        // Writes the exact target, so the final text does not depend on how the float steps
        // landed.
        TextScoreStage.text = string.Format("{0:00000}", scoreToDisplay);
        ScoreSound.gameObject.SetActive(false);
        // A stage score that never rose above the minimum awards the low-score achievement once
        // the count-up has finished.
        if (scoreToDisplay <= Helper.MinimalScore)
        {
            Achievements.CompleteAchievement(Achievements.Stat.ACHIEVEMENT_LOWSCORE);
        }

        yield return new WaitForSeconds(0.5f);

        if (Increment > 0)
        {
            ScoreSound.gameObject.SetActive(true);
        }
        actualTime = 0;
        // The total count-up takes 0.1 s per point, capped at 1 s. For example, +4 takes 0.4 s,
        // and +10 or more takes the full 1 s. A zero or negative difference clamps to 0, so the
        // loop runs one tick, and the clamped Lerp parameter lands on newTotalScore.
        lerpTime = (newTotalScore - oldTotalScore) * 0.1f;
        lerpTime = Mathf.Clamp(lerpTime, 0.0f, 1.0f);
        while (actualTime <= lerpTime)
        {
            actualTime += tick;

            yield return new WaitForSeconds(tick);

            ScoreSound.pitch += scorePitchIncrement;
            TextScoreTotal.text = string.Format("{0:000000}", (Mathf.Lerp(oldTotalScore, newTotalScore, actualTime / lerpTime)));
        }
        TextScoreTotal.text = string.Format("{0:000000}", newTotalScore);
        ScoreSound.gameObject.SetActive(false);
    }
    /// <summary>
    /// The rounded time used for all score, goal and flawless checks.
    /// </summary>
    public float GetRoundedActualTime()
    {
        return Helper.GetRoundedTime(ActualTime);
    }
    /// <summary>
    /// End-of-level entry point. It marks the time goal, triggers the bar's Show animation, fills
    /// in the goal and personal-record texts, and picks the completion headline. It then restarts
    /// ShowScore with the old and new totals and awards progression achievements.
    /// </summary>
    public void ShowReward( int oldTotalScore, int newTotalScore )
    {
        CheckTimeGoal();
        BarAnimator.SetTrigger("Show");
        GoalText.text = string.Format( "{0}:<br><color=#FFDA45>{1}", Localization.Instance.GetText("ls_timetobeat"), Main.Get().IngameBarInstance.getTimeFormated(GoalTime, false));

        // A PersonalRecord of 0 is treated as no record yet. The large frame is used only when an
        // existing record is within the goal time.
        if ( Player.Get().PersonalRecord == 0.0f || Player.Get().PersonalRecord > GoalTime)
        {
            FrameRecordLarge.SetActive(false);
            FrameRecordSmall.SetActive(true);
        }
        else
        {
            FrameRecordLarge.SetActive(true);
            FrameRecordSmall.SetActive(false);
        }
        PersonalRecordText.text = Main.Get().IngameBarInstance.getTimeFormated(Player.Get().PersonalRecord, true);
        // A new record is flagged when this run beats the stored record, or when there was no
        // record and this run met the goal.
        if (Helper.GetRoundedTime(ActualTime) < Player.Get().PersonalRecord || (Player.Get().PersonalRecord == 0.0f && Helper.GetRoundedTime(ActualTime) <= GoalTime))
        {
            NewRecord.SetActive(true);
        }
        else
        {
            NewRecord.SetActive(false);
        }
        // All flawless badges are cleared first, so only the one chosen below can show.
        Flawless1.gameObject.SetActive(false);
        Flawless2.gameObject.SetActive(false);
        FlawlessSilver1.SetActive(false);
        FlawlessSilver2.SetActive(false);
        // Meeting both goals gives the flawless headline (silver when the state is 1), meeting
        // only the time gives the in-time headline, and anything else gives the plain completion
        // text. Meeting only the screw goal does not change the headline.
        if ( Helper.GetRoundedTime(ActualTime) <= GoalTime && ActualScrews >= GoalScrews)
        {
            if ( GetActualFlawlessState()==1)
            {
                CompletedText.text = Localization.Instance.GetText("ls_flawlesssilver");
                FlawlessSilver1.SetActive(true);
                FlawlessSilver2.SetActive(true);
            }
            else
            {
                CompletedText.text = Localization.Instance.GetText("ls_flawless");
                Flawless1.gameObject.SetActive(true);
                Flawless2.gameObject.SetActive(true);
                Flawless1.Play("Loop", -1, 0.0f);
                Flawless2.Play("Loop", -1, 0.0f);
            }
        } else if ( Helper.GetRoundedTime(ActualTime) <= GoalTime )
        {
            CompletedText.text = Localization.Instance.GetText("ls_cmpletedintime");
        }
        else
        {
            CompletedText.text = Localization.Instance.GetText("ls_complete");
        }
        // Stops any earlier count-up, so two coroutines never write the same score texts.
        if ( CoroutineShowScore != null)
        {
            StopCoroutine( CoroutineShowScore );
        }
        CoroutineShowScore = ShowScore( oldTotalScore, newTotalScore );
        StartCoroutine( CoroutineShowScore );

        SetProgressionAchievements();
    }
    /// <summary>
    /// When the run is within the goal, locks the timer into its success colours and tick position;
    /// over the goal, nothing changes. It moves TimeTextTransform, so InitTime must have run first.
    /// </summary>
    public void CheckTimeGoal()
    {
        if (Helper.GetRoundedTime(ActualTime) <= GoalTime)
        {
            TimeGoalOk.SetActive(true);
            TimeText.color = ScrewsDone;
            TimerSpriteBack.color = AlreadyDoneTimer;
            TimerSprite.color = ScrewsDone;
            TimeTextTransform.anchoredPosition = new Vector2(140.0f, -24.0f);
        }
    }
    /// <summary>
    /// The transform is cached and the already-done flag set before DisplayTime runs, so the first
    /// draw is not skipped and uses the right colours.
    /// </summary>
    public void InitTime(float goalTime)
    {
        TimeTextTransform = TimeText.GetComponent<RectTransform>();
        GoalTime = goalTime;
        ActualTime = 0.0f;
        CheckTimeIfAlreadyDone(goalTime);
        DisplayTime();
    }
    /// <summary>
    /// GoalScrews is assigned before CheckScrewsIfAlreadyDone, which compares against it, and the
    /// transform is cached before DisplayScrews moves it.
    /// </summary>
    public void InitScrews(int amount)
    {
        ScrewsTextTransform = ScrewsText.GetComponent<RectTransform>();
        GoalScrews = amount;
        ActualScrews = 0;
        CheckScrewsIfAlreadyDone();
        DisplayScrews();
    }
    /// <summary>
    /// Each pickup adds one and bumps the screws stat; DisplayScrews then clamps the count to the
    /// goal.
    /// </summary>
    public void PickupScrew()
    {
        ActualScrews += 1;
        Achievements.IncreaseStat(Achievements.Stat.STAT_SCREWS, 1);
        DisplayScrews();
    }
    public int GetHeats()
    {
        return Hearts;
    }
    /// <summary>
    /// Difficulty -1 gives 3 hearts, Difficulty 1 gives 7, and any other value gives 0, meaning no
    /// hearts.
    /// </summary>
    int ReturnTotalHearts()
    {
        int HeartTotal = 0;
        if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty == -1)
        {
            HeartTotal = 3;
        }
        else if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty == 1)
        {
            HeartTotal = 7;
        }
        return HeartTotal;
    }
    /// <summary>
    /// On Difficulty -1 the bar always starts full at 3. On Difficulty 1 the slot's KilledTimes is
    /// subtracted from 7; for example, 2 deaths leaves 5.
    /// </summary>
    int ReturnCurrentHearts()
    {
        int HeartTotal = 0;
        if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty == -1)
        {
            HeartTotal = 3;
        }
        else if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty == 1)
        {
            HeartTotal = ReturnTotalHearts() - SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].KilledTimes;
        }
        return HeartTotal;
    }
    /// <summary>
    /// Hearts are built only when the difficulty has a total; otherwise HeartContainers is left as
    /// it was.
    /// </summary>
    void SetHeartsByDifficulty()
    {
        int HeartTotal = ReturnTotalHearts();
        int CurrentHearts = ReturnCurrentHearts();
        if (HeartTotal > 0)
        {
            InitHearts(CurrentHearts, HeartTotal);
        }
    }
    /// <summary>
    /// Adds number hearts (a negative number removes them) and moves KilledTimes the opposite way,
    /// so on Difficulty 1 ReturnCurrentHearts reads the same count later. Each call sends
    /// ShowInstant to the first Hearts containers and hides any later ones that were shown. For
    /// example, 5 of 7 after AddHeart(-1) leaves containers 0-3 shown and hides container 4.
    /// </summary>
    public void AddHeart(int number, bool instant)
    {
        if ( HeartContainers == null )
        {
            SetHeartsByDifficulty();
        }
        SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].KilledTimes -= number;
        Hearts += number;
        for (int i = 0; i < HeartContainers.Count; i++)
        {
            if ( i < Hearts )
            {
                HeartContainers[i].HeartAnimator.SetTrigger("ShowInstant");
                HeartContainers[i].Shown = true;
            }
            else
            {
                if ( HeartContainers[i].Shown == true )
                {
                    HeartContainers[i].HeartAnimator.SetTrigger(instant ? "HideInstant" : "Hide");
                    HeartContainers[i].Shown = false;
                }
            }
        }
    }
    /// <summary>
    /// Destroys any heart objects from an earlier build, then instantiates total new ones under
    /// HeartsLayout, all marked Shown.
    /// </summary>
    void InitHearts(int number, int total)
    {
        HeartsTotal = total;
        Hearts = number;
        if ( HeartContainers == null )
        {
            HeartContainers = new List<HeartContaier>();
        }
        else
        {
            for (int i = 0; i < HeartContainers.Count; i++)
            {
                Destroy(HeartContainers[i].HeartAnimator.gameObject);
            }
            HeartContainers = new List<HeartContaier>();
        }
        for (int i = 0; i < total; ++i)
        {
            HeartContaier Container = new HeartContaier();
            Container.HeartAnimator = Instantiate<Animator>(HeartPrefab, HeartsLayout.transform);
            Container.Shown = true;
            HeartContainers.Add(Container);
        }
        // A zero change hides, instantly, the hearts above number without touching KilledTimes.
        AddHeart(0, true);
    }
    /// <summary>
    /// Silences the score sound and stops the count-up before toggling the bar. When the bar is
    /// shown, the Hide trigger resets the bar animator, and hearts are rebuilt for Difficulty -1 or
    /// 1; otherwise the heart row is hidden.
    /// </summary>
    public void ShowBar(bool show = true)
    {
        ScoreSound.gameObject.SetActive(false);
        if ( CoroutineShowScore != null)
        {
            StopCoroutine(CoroutineShowScore);
        }
        gameObject.SetActive(show);
        if (show == true)
        {
            this.gameObject.SetActive(true);
            BarAnimator.SetTrigger("Hide");
            if ((SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty == -1 || SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty == 1) && show == true )
            {
                HeartsLayout.SetActive(true);
                SetHeartsByDifficulty();
            }
            else
            {
                HeartsLayout.SetActive(false);
            }
        }
    }
}
