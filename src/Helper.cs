/*
 * Static utilities for XML serialization, number and score formatting, screen and geometry math,
 * and save-slot statistics. The statistics and scoring methods read SaveManager.Instance and the
 * Main.Get() level tables. LevelNames, TimeGoals and ScrewGoals are indexed by level ID, while a
 * slot's LevelStates list is indexed separately. GetStageScore combines the screw, time and
 * multiplier parts, and GetCompletion combines the per-slot counts.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TMPro;
using UnityEngine;

public static class Helper
{
    // Batch - Serializing class to XML format
    public static string Serialize<T>(this T toSerialize)
    {
        // XmlSerializer is built for the static type T, not for the runtime type of the value.
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
        StringWriter textWriter = new StringWriter();

        xmlSerializer.Serialize(textWriter, toSerialize);
        return textWriter.ToString();
    }

    // Batch - Deserializing XML format to class
    public static T Deserialize<T>(this string toDeserialize)
    {
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
        StringReader textReader = new StringReader(toDeserialize);

        // The cast assumes the XML describes a T; mismatched input makes XmlSerializer throw.
        return (T)xmlSerializer.Deserialize(textReader);
    }

    // Batch - Format score to be have only 6 chars
    public static string getMillionsFormated(int value)
    {
        if (value < 0) value = 0;
        if (value >= 1000000)
        {
            // 2,345,678 gives "2.3M"; the decimal separator follows the current culture.
            return string.Format("{0:0.0}", value / 1000000f) + "M";
        }
        else
        {
            return value.ToString();
        }
    }

    public static string getThousandsFormated(int value)
    {
        if (value < 0) value = 0;
        // Tiers run from the top: 12,000,000 gives "12M", 500,000 gives "0.5M", 12,345 gives
        // "12K", 1,500 gives "1.5K", and anything below 1,000 is printed whole.
        if (value >= 10000000)
        {
            return string.Format("{0:0}", value / 1000000f) + "M";
        }
        if (value >= 100000)
        {
            return string.Format("{0:0.0}", value / 1000000f) + "M";
        }
        else if (value >= 10000)
        {
            return string.Format("{0:0}", value / 1000f) + "K";
        }
        else if (value >= 1000)
        {
            return string.Format("{0:0.0}", value / 1000f) + "K";
        }
        else
        {
            return value.ToString();
        }
    }

    // Display text on textmeshpro object
    public static void DisplayText(TextMeshPro tmPro, string text)
    {
        if (tmPro != null)
        {
            tmPro.text = text;
        }
    }

    public static Vector2 Get3dTo2d(Vector3 objectTransformPosition, RectTransform rectTransform, Camera cam)
    {
        Vector2 viewportPosition = cam.WorldToViewportPoint(objectTransformPosition);
        // Viewport coordinates run from 0 to 1 starting at the bottom-left. Shifting by half the
        // sizeDelta makes the rect's center the origin, so viewport (0.5, 0.5) maps to (0, 0) and
        // (1, 1) maps to (width/2, height/2). This relies on sizeDelta holding the rect's full
        // size.
        return new Vector2(viewportPosition.x * rectTransform.sizeDelta.x - rectTransform.sizeDelta.x / 2f, -(1f - viewportPosition.y) * rectTransform.sizeDelta.y + rectTransform.sizeDelta.y / 2f);
    }

    public static Quaternion Get2DRotationFromVector(Vector2 vector, float angleShift = 0)
    {
        // Atan2 measures from the +x axis, so (0, 1) gives 90 degrees about z before angleShift is
        // added.
        float angle = Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg;
        return Quaternion.Euler(new Vector3(0.0f, 0.0f, angle + angleShift));
    }

    public static string RichTextKo = "<color=#d12c0b>";
    public static string RichTextOk = "<color=#8aadaf>";
    public static string RichTextDisabled = "<color=#679cc1>";

    public static void Log(string log)
    {
        // Prefixes the realtime seconds with five decimals, e.g. "12.34567s - ".
        Debug.Log(Time.realtimeSinceStartup.ToString("F5") + "s - " + log);
    }

    public static Vector3 GetNewNoise(Vector3 power)
    {
        // Each axis is drawn independently from [-power, power].
        return new Vector3(
                UnityEngine.Random.Range(-power.x, power.x),
                UnityEngine.Random.Range(-power.y, power.y),
                UnityEngine.Random.Range(-power.z, power.z));
    }

    public static void SetActive(GameObject obj, bool active)
    {
        if (obj != null)
        {
            obj.SetActive(active);
        }
    }

    public static bool IsPlayerVisible(Vector3 from)
    {
        bool visible = false;

        // During cutscenes and death protection the player counts as unseen, whatever the line of
        // sight.
        if (Player.Get().Cutscene || Player.Get().ProtectedFromDeath)
        {
            return visible;
        }

        int mask = LayerMask.GetMask(new string[] { "Default", "Player" });
        // The ray has infinite length, so only obstacles, not distance, decide visibility.
        RaycastHit2D hit = Physics2D.Raycast(from, Player.Get().transform.position - from, float.PositiveInfinity, mask);

        if (hit.collider != null)
        {
            Debug.DrawLine(from, hit.point);
            // Only a first hit on the player layer counts as visible; anything on Default in between
            // blocks the line.
            if (hit.collider.gameObject.layer == (int)PhysicsLayer.PLAYER)
            {
                visible = true;
            }
        }

        return visible;
    }

    public static void SetGlobalScale(Transform transform, Vector3 globalScale)
    {
        // Resetting to one first makes lossyScale equal the parent chain's scale, so dividing by
        // it yields the needed local scale: a parent scale of 2 and a wanted scale of 1 give 0.5.
        // z is always set to 1.
        transform.localScale = Vector3.one;
        transform.localScale = new Vector3(globalScale.x / transform.lossyScale.x, globalScale.y / transform.lossyScale.y, 1);
    }

    public static Vector2 NearestPointOnLine(Vector2 linePoint1, Vector2 linePoint2, Vector2 FollowerPos, bool clamp)
    {
        Vector2 point = Vector2.zero;
        Vector2 lineVec = linePoint2 - linePoint1;



        lineVec.Normalize();
        float distOnLine = Vector2.Dot(FollowerPos - linePoint1, lineVec);
        // Projects the follower onto the infinite line through both points.
        point = linePoint1 + lineVec * distOnLine;

        // The projection lies on the line, so clamping each axis to the endpoints' range snaps any
        // overshoot to the nearest endpoint. For example, line (0,0)-(4,0) with follower (6,3)
        // projects to (6,0) and clamps to (4,0).
        if (clamp)
        {
            if (linePoint1.x < linePoint2.x)
            {
                point.x = Mathf.Clamp(point.x, linePoint1.x, linePoint2.x);
            }
            else point.x = Mathf.Clamp(point.x, linePoint2.x, linePoint1.x);

            if (linePoint1.y < linePoint2.y)
            {
                point.y = Mathf.Clamp(point.y, linePoint1.y, linePoint2.y);
            }
            else point.y = Mathf.Clamp(point.y, linePoint2.y, linePoint1.y);
        }

        return point;
    }

    public static string GetScrewsFormated(int collected, int all, string format = "{0:00}")
    {
        string result = "";
        // With the default format, 3 of 12 becomes "03/12".
        string collectedStr = string.Format(format, collected);
        string allStr = string.Format(format, all);
        result = collectedStr + "/" + allStr;
        return result;
    }

    public static int GetCollectedScrews(int slot)
    {
        int result = 0;
        for (int i = 0; i < SaveManager.Instance.State.Slots[slot].LevelStates.Count; i++)
        {
            // Only entries whose LevelName GetLevelID maps above zero are summed.
            if (Main.Get().GetLevelID(SaveManager.Instance.State.Slots[slot].LevelStates[i].LevelName) > 0)
            {
                result += SaveManager.Instance.State.Slots[slot].LevelStates[i].CollectedItems;
            }
        }
        return result;
    }

    public static int GetAllScrews(int slot)
    {
        int result = 0;
        for (int i = 0; i < Main.Get().ScrewGoals.Count; i++)
        {
            // Sums every ScrewGoals entry, index 0 included.
            result += Main.Get().ScrewGoals[i];
        }
        return result;
    }

    public static bool FinishedStageInTime(int slot, int levelSlotID, int levelID)
    {
        // A FinishedTime of 0 means no finish was recorded. levelSlotID indexes the save list,
        // while levelID indexes TimeGoals.
        if (SaveManager.Instance.State.Slots[slot].LevelStates[levelSlotID].FinishedTime != 0 &&
            SaveManager.Instance.State.Slots[slot].LevelStates[levelSlotID].FinishedTime <= Main.Get().TimeGoals[levelID])
        {
            return true;
        }
        return false;
    }

    public static int GetTimeTrophies(int slot)
    {
        int result = 0;

        for (int i = 0; i < SaveManager.Instance.State.Slots[slot].LevelStates.Count; i++)
        {
            int idLevel = Main.Get().GetLevelID(SaveManager.Instance.State.Slots[slot].LevelStates[i].LevelName);
            if (idLevel > 0 && FinishedStageInTime(slot, i, idLevel))
            {
                result++;
            }
        }

        return result;
    }

    public static int GetFlawlessRuns(int slot)
    {
        int result = 0;

        for (int i = 0; i < SaveManager.Instance.State.Slots[slot].LevelStates.Count; i++)
        {
            int idLevel = Main.Get().GetLevelID(SaveManager.Instance.State.Slots[slot].LevelStates[i].LevelName);
            if (idLevel > 0 && SaveManager.Instance.State.Slots[slot].LevelStates[i].FlawlessRun)
            {
                result++;
            }
        }

        return result;
    }

    public static int GetFlawlessSilver(int slot)
    {
        int result = 0;

        for (int i = 0; i < SaveManager.Instance.State.Slots[slot].LevelStates.Count; i++)
        {
            int idLevel = Main.Get().GetLevelID(SaveManager.Instance.State.Slots[slot].LevelStates[i].LevelName);
            // Gold runs are excluded, so a level with both flags counts once, as gold, in
            // GetCompletion.
            if (idLevel > 0 && SaveManager.Instance.State.Slots[slot].LevelStates[i].FlawlessSilver && !SaveManager.Instance.State.Slots[slot].LevelStates[i].FlawlessRun)
            {
                result++;
            }
        }

        return result;
    }

    public static int GetAllLevelsCount()
    {
        int result = 0;
        // Starts at 1 and skips "Empty" placeholders, so neither index 0 nor gaps count as levels.
        for (int i = 1; i < Main.Get().LevelNames.Count; i++)
        {
            if (Main.Get().LevelNames[i] != "Empty")
            {
                result++;
            }
        }
        return result;
    }

    public static int GetCompletion(int slot)
    {
        int allLevels = GetAllLevelsCount();
        float allScrews = GetAllScrews(slot);
        float collectedScrews = GetCollectedScrews(slot);
        float timeTrophies = GetTimeTrophies(slot);
        float Silver = GetFlawlessSilver(slot);
        float flawlessCount = GetFlawlessRuns(slot);
        flawlessCount += 0.5f * Silver;
        // Each level offers one time trophy and one flawless point (half a point for silver),
        // which is why allLevels appears twice in the divisor. For example, 100 screws and 10
        // levels give a divisor of 120; 60 screws, 5 trophies, 4 gold and 2 silver give 70, so
        // 7000 / 120 floors to 58.
        return Mathf.FloorToInt(100 * (collectedScrews + timeTrophies + flawlessCount) / (allScrews + allLevels + allLevels));
    }

    public static int ScoreMultiSilver = 2;
    public static int ScoreMultiGold = 4;
    public static int MinimalScore = 50;

    public static int GetStageScrewsScore(int levelID, int forcedScrews)
    {
        int result = 0;
        int levelSaveID = SaveManager.Instance.FinishedLevelSaveId(Main.Get().LevelNames[levelID]);

        if (levelSaveID >= 0 && levelID > 0)
        {
            result = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveID].CollectedItems;
        }

        // A non-negative forcedScrews replaces the saved count. Each screw is worth 50, so 7
        // screws give 350.
        if (forcedScrews >= 0)
        {
            result = forcedScrews;
        }

        result *= 50;

        return result;
    }

    public static int GetStageTimeScore(int levelID, float forcedTime)
    {
        int result = 0;
        int levelSaveID = SaveManager.Instance.FinishedLevelSaveId(Main.Get().LevelNames[levelID]);

        // && binds tighter than ||, so a positive forcedTime is scored even when no save entry
        // exists.
        if (levelSaveID >= 0 && levelID > 0 || forcedTime > 0.0f)
        {
            float goal = Main.Get().TimeGoals[levelID];
            float time = 0.0f;
            if (forcedTime > 0.0f)
            {
                time = forcedTime;
            }
            else
            {
                time = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveID].FinishedTime;
            }
            if (goal*100.0f >= Mathf.FloorToInt(time*100.0f))
            {
                // Scores hundredths under the goal, times 10: goal 60 and time 45.678 give (6000 -
                // 4567) * 10 = 14330. Any time past the goal scores 0.
                result = Mathf.FloorToInt(((goal * 100.0f) - Mathf.FloorToInt(time * 100.0f)) * 10);
            }
        }
        return result;
    }

    public static int GetStageFlawlessMultiplier(int levelID, int forcedFlawless)
    {
        int result = 1;
        int levelSaveID = SaveManager.Instance.FinishedLevelSaveId(Main.Get().LevelNames[levelID]);

        if (levelSaveID >= 0 && levelID > 0)
        {
            if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveID].FlawlessRun)
            {
                result = ScoreMultiGold;
            }
            else if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveID].FlawlessSilver)
            {
                result = ScoreMultiSilver;
            }
        }

        if (forcedFlawless != -1)
        {
            // forcedFlawless takes the 0/1/2 state from ReturnFlawlessState: 1 gives silver (2)
            // and 2 gives gold (4). 0 gives 0, which is lifted to 1 below.
            result = forcedFlawless * ScoreMultiSilver;
        }

        if (result < 1)
        {
            result = 1;
        }

        return result;
    }

    public static float GetRoundedTime(float actualTime)
    {
        // For non-negative times this is the whole seconds plus the hundredths, truncated: 83.4567
        // gives 83.45.
        return (int)actualTime / 60 * 60 + (int)actualTime % 60 + ((int)(actualTime * 100) % 100) / 100.0f;
    }

    public static int ReturnFlawlessState(int levelID, int screws, float time, bool withoutContact)
    {
        int flawlessState = 0;

        if (levelID > 0)
        {
            float timeGoal = Main.Get().TimeGoals[levelID];
            int screwsGoal = Main.Get().ScrewGoals[levelID];

            // Collecting all screws within the time goal gives state 1, and also finishing without
            // contact gives state 2. Otherwise, or when levelID is 0 or below, the state is 0.
            if (Helper.GetRoundedTime(time) <= timeGoal && screws == screwsGoal)
            {
                if (withoutContact)
                {
                    flawlessState = 2;
                }
                else
                {
                    flawlessState = 1;
                }
            }
        }

        return flawlessState;
    }

    public static int GetStageScore(int levelID, int forcedScrews, float forcedTime, int forcedFlawless)
    {
        int result = 0;
        int levelSaveID = SaveManager.Instance.FinishedLevelSaveId(Main.Get().LevelNames[levelID]);

        if (forcedFlawless == -1 && levelSaveID >= 0 && levelID > 0 && SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveID].BestLevelScore > 0)
        {
            // forced flawless check is here because after end of stage was saveManager updated
            result = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveID].BestLevelScore;
        }
        else if ((levelSaveID >= 0 || forcedFlawless != -1) && levelID > 0)
        {
            // Adds the base score and the screw and time points, then multiplies: 50 + 350 + 14330
            // = 14730, and gold's 4 makes it 58920. A level with no save entry and no forced
            // values scores 0.
            result = MinimalScore;
            result += GetStageScrewsScore(levelID, forcedScrews);
            result += GetStageTimeScore(levelID, forcedTime);
            result *= GetStageFlawlessMultiplier(levelID, forcedFlawless);
        }

        return result;
    }

    public static int GetTotalScore()
    {
        int result = 0;

        for (int i = 0; i < Main.Get().LevelNames.Count; i++)
        {
            // Index 0 adds nothing, because both scoring branches of GetStageScore need levelID
            // above 0.
            result += GetStageScore(i, -1, 0.0f, -1);
        }

        return result;
    }
}
