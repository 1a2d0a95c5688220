/*
 * Drives the player character of a 2D platformer. Update reads gamepad and keyboard input into
 * joypad and the Pressed flags, and FixedUpdate turns them into Rigidbody2D velocity through
 * PlayerRbMovement and then SetPlayerStates, which also picks the animator trigger. So flags set
 * in one rendered frame are used by the next physics step. Contact counts from the TriggerContact
 * children, dash and extra-force timers, and jump flags are public fields that persist across
 * steps. Get builds the singleton, InitLevel resets it per level, KillPlayer decides damage or
 * death, and landing after IsFinishedLevel runs EndLevel, which saves the best results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Each value has an animator trigger of the same name, sent by PlayAnimTriggers; AnimState
    /// holds the last value sent or assigned.
    /// </summary>
    public enum AnimStates
    {
        Idle,
        Run,
        FreeFall,
        Jump,
        Ladder,
        CrunchRun,
        CrunchIdle,
        Climbing,
        SwimmingIdle,
        DoubleJump,
        Dash,
        Dance
    };

    //Visual Elements Start
    public Animator PlayerAnimator, ExtraJumpAnimator;
    public Rigidbody2D PlayerRB;
    public SpriteRenderer PlayerSprite;

    public DeadBodyAnimation DeadBodyPrefab_Mechanic;
    public Animator DeadBodyFallPrefab;

    public GameObject RestartExplosion;

    public float CameraMaxDistance = 100f;
    public float CameraShiftSpeed = 0.5f;

    public GameObject ParticleJumpStartPrefab;
    public GameObject ParticleDashStartPrefab;
    public GameObject ParticleDashGhostPrefab;

    public GameObject ParticleJumpDoublePrefab;
    public GameObject ParticleJumpImpactPrefab;

    public GameObject ParticleWaterImpactPrefab;
    public GameObject ParticleWaterOutPrefab;

    public GameObject CameraFollowPlayer;
    public GameObject CameraShiftingObject;

    public AudioSource[] JumpSounds;
    public AudioSource[] ImpactSounds;
    public AudioSource[] ContactSounds;

    //Visual Elements End
    //Player Controls Start
    public Vector2 joypad;
    /// <summary>
    /// Smoothed copy of joypad.x used by GetXJoypad. It eases toward held input but drops straight
    /// to 0 on release, so starting is gradual and stopping is instant.
    /// </summary>
    public float approximatedJoypadX;

    /// <summary>
    /// External push added to velocity on every physics step in SetPlayerStates and faded toward
    /// zero by ActualVanishTime. AddForce, ladder auto-hops and damage knockback set it.
    /// </summary>
    public Vector2 AdditionalForce;
    /// <summary>
    /// Rate per second at which ActualVanishTime advances. With 2 the force is gone after 0.5 s;
    /// with the knockback value 30 and a 0.02 s step it is gone after two steps.
    /// </summary>
    public float AdditionalForceVanish;
    /// <summary>
    /// Fade progress from 0 to 1. At 1 the force is zero and its priority drops to -1. Jump and
    /// ladder entry set it to 1 to cancel any remaining push at once.
    /// </summary>
    public float ActualVanishTime;
    /// <summary>
    /// Set by a Zeroing impact to block dashing and jumping until enough of the force has faded.
    /// </summary>
    bool DashProtected, JumpProtected;

    /// <summary>
    /// Set to 0.5 when a dash starts and counted down each physics step. Above DashTimeLimit the
    /// dash motion is applied, so the active part lasts about 0.3 s. Other checks use 0.4 (the
    /// first 0.1 s) and 0.15 (near the end) to block jumps, landing states and facing changes.
    /// </summary>
    public float ActualDashTime;
    /// <summary>
    /// Horizontal vector of length 400, set at dash start. It is scaled by the remaining
    /// ActualDashTime and doubled when added, so it gives 400 at the start and about 160 when the
    /// dash phase ends.
    /// </summary>
    public Vector2 ActualDashVector;
    /// <summary>
    /// Holds the facing chosen at dash start until ActualDashTime falls to DashTimeLimit.
    /// </summary>
    bool ForcedDashRotation;
    float DashTimeLimit = 0.2f;
    /// <summary>
    /// True when the dash began away from a ladder. A ladder reached during that dash then cancels
    /// the dash and snaps the player onto the ladder.
    /// </summary>
    bool DashToLadder;

    /// <summary>
    /// AddForce drops requests below this value. It becomes -1 once the current force has fully
    /// faded.
    /// </summary>
    int AdditionalForcePriority;
    //Player Controls End

    //Player States Start
    public bool CanLand = true, CanPressJumpAgain = true, CanPressDashAgain = true;

    public float LastJoypadX;
    public bool PressedJump;
    public bool PressedDoubleJump;
    public bool PerformedDoubleJump;

    public bool PressedDash;
    /// <summary>
    /// True while jump is held. When it is false in the air, upward speed is damped each step,
    /// which gives a shorter jump for a tap.
    /// </summary>
    public bool LongJump;

    public bool IsJumping;
    public bool Crunching;
    public bool CanPressDoubleJump;
    /// <summary>
    /// Incremented by every Jump call and reset on the ground once the dash has nearly ended.
    /// SetExtraJump(false) revokes the double jump only when this is 2 or more.
    /// </summary>
    public int NumberOfJumps;

    public AnimStates AnimState = AnimStates.FreeFall;
    /// <summary>
    /// Starts true. While set, Update skips input and runs CutSceneManager, KillPlayer ignores
    /// hits, play time is not counted and the extra-jump timer is held at zero.
    /// </summary>
    public bool Cutscene = true;

    public float ProtectedTime = 1.5f;
    public float ExtraJumpEnableTime = 2f;
    public bool FreezedTimer;
    public float ExtraJumpActualTime;

    /// <summary>
    /// Refilled to 0.3 while in the Climbing state and counted down in the air. While it is above
    /// zero, a double-jump press gives a plain jump that does not use up the double jump.
    /// </summary>
    public float WallSlidingTime;

    /// <summary>
    /// Time since damage protection began. Update blinks the sprite with it and ends the protection
    /// at ProtectedTime.
    /// </summary>
    public float ActualProtectedTime;
    /// <summary>
    /// Stays at EnteringLadderTime while the player is off ladders, so it is full only on the first
    /// step of ladder contact. It then counts down to 0 and adds a fading vertical push along the
    /// entry direction.
    /// </summary>
    public float ActualEnteringLadderTime;
    float EnteringLadderTime = 0.3f;
    public bool EnteringLadder;
    public Vector2 EnteringLadderVelocity = Vector2.zero;

    public bool ProtectedFromDeath;

    /// <summary>
    /// Velocity of the Rigidbody2D parent at the last physics step. Jump passes on half of its
    /// upward part.
    /// </summary>
    public Vector3 LastParentVelocity = Vector3.zero;

    //Player States End

    public GameObject ImpactPrefab;

    //Contact Script Start
    public TriggerContact GroundContact, LadderContact, WatterContact, WallContact, DoubleJumpContact;
    //Contact Script End

    public LevelDefinition LevelDefinitionScript;

    public bool IsFinishedLevel = false, IsFinishedLevelAnimationShown = false;

    /// <summary>
    /// An x of -10000 means no target is set. Otherwise the player walks to this x during a
    /// cutscene.
    /// </summary>
    public Vector2 GoToPosition;
    /// <summary>
    /// Remaining distance to the target when it was set. CutSceneManager stops when its sign no
    /// longer matches the remaining distance.
    /// </summary>
    float GoToDirection;
    /// <summary>
    /// Rigidbody position saved every physics step, used to undo a rebound when a descending
    /// platform stops.
    /// </summary>
    public Vector3 LastPosition;

    public Vector3 ActualParentVelocity;

    /// <summary>
    /// Lazily created singleton. Get loads the character prefab from Resources on first use and
    /// wires it up with Init.
    /// </summary>
    static Player instance;
    public static Player Get()
    {
        if (instance == null)
        {
            instance = Instantiate(Resources.Load("Prefabs/Controllable/MainCharacter", typeof(Player))) as Player;
            instance.Init();
        }
        return instance;
    }

    void Init()
    {
        // Hides the sprite and clears PlayerVisible, so input and blinking stay off until
        // something calls ShowPlayer(true). Every contact sensor is then given this player.
        ShowPlayer(false, true);
        GroundContact.Init(this);
        LadderContact.Init(this);
        WatterContact.Init(this);
        WallContact.Init(this);
        DoubleJumpContact.Init(this);

        WallSlidingTime = 0f;
    }

    public void TeleportPlayerToNewPos(Vector3 pos)
    {
        // Places the player 8 units above the requested point.
        transform.position = pos + Vector3.up * 8;
    }

    /// <summary>
    /// Only x is compared with the -10000 marker, so a target whose x is exactly -10000 counts as
    /// unset.
    /// </summary>
    public bool GoToPositionIsSet()
    {
        bool r = false;
        if (GoToPosition.x != -10000)
        {
            r = true;
        }
        return r;
    }

    public void SetGoToPosition(Vector2 vector)
    {
        GoToPosition = vector;
        // Stores the signed distance from the current position. CheckEndLevel recomputes it when
        // the walk actually starts.
        GoToDirection = vector.x - transform.position.x;
    }

    /// <summary>
    /// Also clears dash and jump input, so no press held during the walk is acted on once control
    /// returns.
    /// </summary>
    void ResetGoToPosition()
    {
        ActualDashTime = 0;
        PressedDash = false;
        CanPressJumpAgain = true;
        PressedJump = false;
        PressedDoubleJump = false;

        GoToPosition = new Vector2(-10000, -10000);
    }

    #region ParticleVariables

    public ParticleSystem BubbleParticlePrefab, BubbleParticleSmallPrefab;
    [HideInInspector] public ParticleSystem BubbleParticleInstance, BubbleParticleSmallInstance;

    public ParticleSystem JumpTraceParticlePrefab;
    [HideInInspector] public ParticleSystem JumpTraceParticleInstance1, JumpTraceParticleInstance2;

    float JumpTraceIntensity;

    #endregion ParticleVariables

    /// <summary>
    /// In distance mode the lifetime falls as the amount rises: (4 - amount) / 20 gives 0.1 s for 2
    /// and 0 s for 4. The jump trace in this file uses intensities from 0 to 4.
    /// </summary>
    public void SetParticleEmission(ParticleSystem particle, float amount, bool distance = false)
    {
        ParticleSystem.EmissionModule em = particle.emission;
        if (distance)
        {
            em.rateOverDistance = amount;
            ParticleSystem.MainModule main = particle.main;
            main.startLifetime = (4f - amount) / 20f;
        }
        else
        {
            em.rateOverTime = amount;
        }
    }

    /// <summary>
    /// Creates the two trace emitters as children at fixed local offsets on the first call; later
    /// calls only change their rates.
    /// </summary>
    public void SetJumpTraceParticles(float intensity)
    {
        if (JumpTraceParticleInstance1 == null)
        {
            JumpTraceParticleInstance1 = Instantiate(JumpTraceParticlePrefab, transform);
            JumpTraceParticleInstance1.transform.localPosition = new Vector2(-4, -8);
        }
        if (JumpTraceParticleInstance2 == null)
        {
            JumpTraceParticleInstance2 = Instantiate(JumpTraceParticlePrefab, transform);
            JumpTraceParticleInstance2.transform.localPosition = new Vector2(2, -6);
        }
        SetParticleEmission(JumpTraceParticleInstance1, intensity, true);
        SetParticleEmission(JumpTraceParticleInstance2, intensity, true);
    }

    /// <summary>
    /// Creates the bubble emitters on first use. The small one emits at five times the given rate.
    /// </summary>
    public void SetBubbleParticleEmission(float amount)
    {
        if (BubbleParticleInstance == null)
        {
            BubbleParticleInstance = Instantiate(BubbleParticlePrefab, transform);
        }
        if (BubbleParticleSmallInstance == null)
        {
            BubbleParticleSmallInstance = Instantiate(BubbleParticleSmallPrefab, transform);
        }
        SetParticleEmission(BubbleParticleInstance, amount);
        SetParticleEmission(BubbleParticleSmallInstance, amount * 5f);
    }

    /// <summary>
    /// Resets every movement, dash, force, jump and particle state for a fresh level. It clears
    /// FreeFall into AnimState without sending a trigger, detaches from any platform, rereads the
    /// unlocked abilities from the save, and calls Init again, which hides the player. Cutscene is
    /// left as it is.
    /// </summary>
    public void InitLevel(LevelDefinition ld)
    {
        PlayerRB.simulated = true;

        PlayerAnimator.transform.localEulerAngles = Vector3.zero;
        ResetGoToPosition();
        ProtectedFromDeath = false;
        ActualProtectedTime = 0f;
        IsFinishedLevel = false;
        IsFinishedLevelAnimationShown = false;

        LevelDefinitionScript = ld;
        AnimState = AnimStates.FreeFall;

        PressedJump = false;
        PressedDash = false;
        ForcedDashRotation = false;

        ActualDashTime = 0f;
        ActualEnteringLadderTime = 0f;
        ActualDashVector = Vector2.zero;
        EnteringLadder = false;
        CanPressDashAgain = true;
        DashToLadder = false;

        CanPressDoubleJump = false;
        PerformedDoubleJump = false;
        PressedDoubleJump = false;
        IsJumping = false;
        CanLand = false;
        CanPressJumpAgain = true;

        AdditionalForce = Vector2.zero;
        AdditionalForceVanish = 2f;
        DashProtected = false;
        JumpProtected = false;
        ActualVanishTime = 0f;

        PlayerRB.velocity = Vector2.zero;
        PlayerRB.gravityScale = 1f;
        joypad = Vector2.zero;
        LastParentVelocity = Vector3.zero;
        ActualParentVelocity = Vector3.zero;

        PlayerAnimator.SetFloat("X", 0f);

        // Also creates the bubble emitters if they do not exist yet.
        SetBubbleParticleEmission(0f);

        JumpTraceIntensity = 0f;
        SetJumpTraceParticles(0f);

        ExtraJumpActualTime = 0f;
        NumberOfJumps = 0;

        FreezedTimer = false;

        transform.parent = null;

        LoadAbilities();

        Init();
    }

    #region Abilities

    public bool AbilityDoubleJump;
    public bool AbilityDash;
    public bool AbilityExtraJump;
    public bool AbilityWallSlide;
    public bool AbilityEnergy;

    /// <summary>
    /// Reads each ability from a named save flag. AbilityDoubleJump and AbilityDash gate input in
    /// SetControlValues.
    /// </summary>
    public void LoadAbilities()
    {
        AbilityDoubleJump = SaveManager.Instance.GetCustomFlagBool("AbilityDoubleJump");
        AbilityDash = SaveManager.Instance.GetCustomFlagBool("AbilityDash");
        AbilityExtraJump = SaveManager.Instance.GetCustomFlagBool("AbilityExtraJump");
        AbilityWallSlide = SaveManager.Instance.GetCustomFlagBool("AbilityWallSlide");
        AbilityEnergy = SaveManager.Instance.GetCustomFlagBool("AbilityEnergy");
    }

    #endregion Abilities

    /// <summary>
    /// Hides by setting alpha to 0 rather than disabling the renderer. Blinking passes setVariable
    /// false so that PlayerVisible, which Update and SetControlValues check, keeps its value.
    /// </summary>
    public void ShowPlayer(bool show, bool setVariable = true)
    {
        int IntShow = show ? 1 : 0;
        PlayerSprite.color = new Color(1, 1, 1, IntShow);
        if (setVariable)
        {
            PlayerVisible = show;
        }
    }

    /// <summary>
    /// Best finish time stored before this run, or 0 when the level had no record; set by
    /// SaveLevel.
    /// </summary>
    public float PersonalRecord;
    public float PlayTime;
    bool PlayerVisible;

    /// <summary>
    /// Does nothing when no level id is set. It scores the run from collected screws, rounded time
    /// and the flawless state (2 for gold, 1 for silver), then adds or merges the slot's record for
    /// this level. It then moves HighestLevel forward if needed, saves, and sends the total score
    /// to the leaderboard.
    /// </summary>
    public void SaveLevel()
    {
        if (Main.Get().ActualLevelId == -1)
        {
            return;
        }
        int flawlessState = Main.Get().IngameBarInstance.GetActualFlawlessState();
        int actualStageScore = Helper.GetStageScore(Main.Get().ActualLevelId, Main.Get().IngameBarInstance.ActualScrews, Main.Get().IngameBarInstance.GetRoundedActualTime(), flawlessState);
        Helper.Log("Stage Score: " + actualStageScore.ToString());
        int levelSaveId = SaveManager.Instance.FinishedLevelSaveId(Main.Get().LevelNames[Main.Get().ActualLevelId]);
        PersonalRecord = 0f;
        // -1 means no record yet for this level in the current slot. Otherwise levelSaveId is the
        // record's index.
        if (levelSaveId == -1)
        {
            var newStateLevel = new SaveState.LevelState();
            newStateLevel.CollectedItems = Main.Get().IngameBarInstance.ActualScrews;
            newStateLevel.FinishedTime = Main.Get().IngameBarInstance.GetRoundedActualTime();
            // First finish: flawless state 2 marks gold, 1 marks silver, and any other value
            // leaves both unset.
            newStateLevel.FlawlessRun = false;
            if (flawlessState == 2)
            {
                newStateLevel.FlawlessRun = true;
            }
            else if (flawlessState == 1)
            {
                newStateLevel.FlawlessSilver = true;
            }
            newStateLevel.LevelName = Main.Get().LevelNames[Main.Get().ActualLevelId];
            newStateLevel.BestLevelScore = actualStageScore;
            SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates.Add(newStateLevel);
            Helper.Log("Stage Score Best Time, Saved First Time:" + SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates.Last().BestLevelScore.ToString());
        }
        else
        {
            // A fresh LevelState replaces the stored one at the end of this branch, so any field
            // not assigned below takes the value a new LevelState starts with.
            var newStateLevel = new SaveState.LevelState();
            // Each field keeps the better of the stored and current value: more items, lower time,
            // higher score. Flawless gold and silver are never lost once earned.
            if (Main.Get().IngameBarInstance.ActualScrews > SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveId].CollectedItems)
            {
                newStateLevel.CollectedItems = Main.Get().IngameBarInstance.ActualScrews;
            }
            else
            {
                newStateLevel.CollectedItems = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveId].CollectedItems;
            }
            // Read before the record can be replaced, so it holds the best time from before this
            // run.
            PersonalRecord = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveId].FinishedTime;
            // Strictly less: an equal time keeps the stored one.
            if (Main.Get().IngameBarInstance.GetRoundedActualTime() < SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveId].FinishedTime)
            {
                newStateLevel.FinishedTime = Main.Get().IngameBarInstance.GetRoundedActualTime();
            }
            else
            {
                newStateLevel.FinishedTime = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveId].FinishedTime;
            }

            newStateLevel.FlawlessRun = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveId].FlawlessRun;
            newStateLevel.FlawlessSilver = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveId].FlawlessSilver;
            if (flawlessState == 2)
            {
                newStateLevel.FlawlessRun = true;
            }
            else if (flawlessState == 1)
            {
                newStateLevel.FlawlessSilver = true;
            }
            newStateLevel.LevelName = Main.Get().LevelNames[Main.Get().ActualLevelId];
            if (actualStageScore > SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveId].BestLevelScore)
            {
                newStateLevel.BestLevelScore = actualStageScore;
            }
            else
            {
                newStateLevel.BestLevelScore = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveId].BestLevelScore;
            }

            SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveId] = newStateLevel;

            Helper.Log("Stage Score Best Time Saved Already:" + SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[levelSaveId].BestLevelScore.ToString());
        }
        // When this level is the highest reached, HighestLevel moves to the next active level. If
        // this is the last name in LevelNames it stays on this one. With 10 levels, finishing
        // index 9 gives 9 + 1 >= 10, so HighestLevel remains level 9.
        if (SaveManager.Instance.isHighest(Main.Get().LevelNames[Main.Get().ActualLevelId]))
        {
            if (Main.Get().ActualLevelId + 1 >= Main.Get().LevelNames.Count)
            {
                SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].HighestLevel = Main.Get().LevelNames[Main.Get().ActualLevelId];
            }
            else
            {
                //if are there is hidden level, increase one but find next active level
                int nextLevelId = Main.Get().FindNextActiveLevel(Main.Get().ActualLevelId + 1);
                SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].HighestLevel = Main.Get().LevelNames[nextLevelId];
            }
        }
        // Saves once after every change above. The leaderboard gets the total score rounded down.
        SaveManager.Instance.Save(true);
        Main.Get().LeaderboardsInstance.UpdateScore(Mathf.FloorToInt(Helper.GetTotalScore()));
        Main.Get().LeaderboardsInstance.UpdateLeaderboard();
    }

    /// <summary>
    /// Runs every physics step, but acts only once the player is grounded with IsFinishedLevel set.
    /// With a target set, it starts the walk only if no cutscene is running yet; without one, it
    /// ends the level at once. EndLevel calls InitLevel before the coroutine first yields, which
    /// clears IsFinishedLevel so the end is not repeated.
    /// </summary>
    void CheckEndLevel()
    {
        if (GroundContact.InContact > 0)
        {
            if (IsFinishedLevel)
            {
                if (GoToPositionIsSet())
                {
                    if (!Cutscene)
                    {
                        GoToDirection = GoToPosition.x - transform.position.x;
                        Cutscene = true;
                    }
                }
                else
                {
                    EndLevel(true);
                }
            }
        }
    }

    public void EndLevel(bool showEndingAnimation)
    {
        // The total is read before SaveLevel so the reward display can count up from the old score
        // to the new one.
        int oldScore = Helper.GetTotalScore();
        SaveLevel();
        StartCoroutine(NextLevelPlayerAnimation(showEndingAnimation, oldScore, Helper.GetTotalScore()));
    }

    /// <summary>
    /// Both paths hide the player and reset it for the level. The ending-animation path also forces
    /// Idle and fires "Out" on the level end's teleport animator.
    /// </summary>
    IEnumerator NextLevelPlayerAnimation(bool showEndingAnimation, int oldScore, int newScore)
    {
        if (!showEndingAnimation)
        {
            ShowPlayer(false, true);
            InitLevel(LevelDefinitionScript);
        }
        else
        {
            ShowPlayer(false, true);
            InitLevel(LevelDefinitionScript);
            PlayAnimTriggers(AnimStates.Idle, true);
            LevelDefinitionScript.EndLevel.TeleportingPlayer.SetTrigger("Out");
        }

        // Two demo-end levels go to the reward level select after 1.2 s. Other levels above id 0
        // show the score reward, then the next-level reward. Id 0 and below go straight to the
        // next level after 0.8 s.
        if (Main.Get().ActualLevelId >= 0 && (Main.Get().LevelNames[Main.Get().ActualLevelId] == "LevelDemoEndPreview" || Main.Get().LevelNames[Main.Get().ActualLevelId] == "LevelDemoEnd2"))
        {
            yield return new WaitForSeconds(1.2f);
            Achievements.CheckStatAchievements();
            Main.Get().LevelSelectInstance.ShowLevelSelect(MenuType.ID.levelSelectReward);
        }
        else
        {
            if (Main.Get().ActualLevelId > 0)
            {
                Main.Get().IngameBarInstance.ShowReward(oldScore, newScore);
                yield return new WaitForSeconds(0.8f);
                Main.Get().NextLevelInstance.ShowReward(transform);
            }
            else
            {
                yield return new WaitForSeconds(0.8f);
                Main.Get().StartNextLevel(transform);
            }
        }
    }

    /// <summary>
    /// Freezes and detaches the body, then shakes the camera unless the player fell. In Robot form
    /// it leaves a falling body, an exploding body or a restart explosion under the level. It
    /// updates the death or self-destruct stat, waits (0.1 s for a quick restart, else 0.8 s), and
    /// then restarts, shows game over, or reloads the level.
    /// </summary>
    public IEnumerator KillPlayerAnimation(PlayerStates.Kill killedBy, Vector3 pos)
    {
        transform.SetParent(null);
        PlayerRB.velocity = Vector2.zero;
        PlayerRB.simulated = false;
        joypad = Vector2.zero;

        if (killedBy != PlayerStates.Kill.FallDown)
        {
            Main.Get().MainCamera.ShakeCamera(10f, true, true);
        }

        // Defaults to the player's own transform. An exploding body replaces it with its first
        // rigidbody piece, which is then passed to the restart calls.
        Transform placeOfDeath = transform;

        // Energy form: the player object is moved to where the energy form died.
        if (PlayerStates.Instance.ActualForm == PlayerStates.Type.Energy)
        {
            Helper.Log("Setting player position: " + pos.ToString());
            transform.position = pos;
        }

        //Don't show dead mechanic when player is energy
        if (PlayerStates.Instance.ActualForm == PlayerStates.Type.Robot)
        {
            if (killedBy != PlayerStates.Kill.QuickRestart)
            {
                if (killedBy == PlayerStates.Kill.FallDown)
                {
                    var deadBody = Instantiate(DeadBodyFallPrefab);
                    deadBody.transform.position = transform.position;
                    deadBody.transform.localScale = transform.lossyScale;
                    deadBody.transform.SetParent(LevelDefinitionScript.transform);
                }
                else
                {
                    var deadBody = Instantiate(DeadBodyPrefab_Mechanic);
                    deadBody.transform.position = transform.position;
                    deadBody.transform.localScale = transform.lossyScale;
                    deadBody.transform.SetParent(LevelDefinitionScript.transform);
                    deadBody.Explode(pos, 1.5f);
                    placeOfDeath = deadBody.RigidBodies[0].transform;
                }
            }
            else
            {
                var explosion = Instantiate(RestartExplosion);
                explosion.transform.position = transform.position;
                explosion.transform.localScale = transform.lossyScale;
                explosion.transform.SetParent(LevelDefinitionScript.transform);
            }
        }
        if (killedBy == PlayerStates.Kill.QuickRestart)
        {
            Achievements.IncreaseStat(Achievements.Stat.STAT_AUTODESTRUCT, 1);
        }
        else
        {
            Achievements.IncreaseStat(Achievements.Stat.STAT_DEATHS, 1);
        }

        if (killedBy == PlayerStates.Kill.QuickRestart)
        {
            yield return new WaitForSeconds(.1f);
        }
        else
        {
            yield return new WaitForSeconds(.8f);
        }

        if (Main.Get().TestLevel)
        {
            PlayerStates.Instance.ActualForm = PlayerStates.Type.Robot;
            PlayerStates.Instance.ShowEffects(false);
            // Test levels always restart in place in Robot form, with no hearts or game over.
            LevelDefinitionScript.RestartLevel(placeOfDeath);
            ShowPlayer(true, true);
            PlayerStates.Instance.ShowDoorsState(null);
        }
        else
        {
            //Game Over hearts enabled
            //It is hard difficulty game over screen
            if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty >= 1
                && Main.Get().IngameBarInstance.GetHeats() <= 0)
            {
                Main.Get().ConfirmationDialogInstance.ShowDialog(MenuType.ID.GameOver);
            }
            else
            {
                // ActualLevelId is decremented before StartNextLevel, the same call used to move
                // on after a finish.
                Main.Get().ActualLevelId--;
                Main.Get().StartNextLevel(placeOfDeath);
            }
        }
    }

    /// <summary>
    /// Applies a hit according to cheats and the slot's difficulty. Negative difficulty costs
    /// hearts and gives knockback with a short protection, killing only at zero hearts. Difficulty
    /// 0 always kills, and 1 kills and removes a heart. Difficulty values above 1 match neither
    /// branch and leave allowKill false. Killing removes any energy form or rocket, then hands off
    /// to KillPlayerAnimation.
    /// </summary>
    public void KillPlayer(PlayerStates.Kill killedBy, Vector3 pos, PlayerEnergyForm energyScript = null, PlayerRocket rocketScript = null)
    {
        //if it was the end of the level and player dies, start the level end again
        if (GoToPositionIsSet() && IsFinishedLevel)
        {
            // Clearing Cutscene here is what lets the hit pass the cutscene check just below.
            IsFinishedLevel = false;
            Cutscene = false;
            ResetGoToPosition();
        }

        if (Cutscene)
        {
            return;
        }

        bool allowKill = false;
        // Immortality turns ordinary hits into knockback plus protection. Quick restart, falling
        // and instant death still go through the normal path.
        if (Cheats.Instance.GetImmortalityState() && (killedBy != PlayerStates.Kill.QuickRestart && killedBy != PlayerStates.Kill.FallDown && killedBy != PlayerStates.Kill.InstantDeath))
        {
            if (ProtectedFromDeath)
            {
                return;
            }
            ProtectedFromDeath = true;
            ActualProtectedTime = 0f;
            if (PlayerStates.Instance.ActualForm == PlayerStates.Type.Robot && killedBy != PlayerStates.Kill.QuickRestart && killedBy != PlayerStates.Kill.FallDown)
            {
                //play impact particle
                GameObject impactParticle = Instantiate(ImpactPrefab, transform);
                Destroy(impactParticle, 1);
                impactParticle.transform.position = transform.position;
                //play sound
                MusicJukebox.Get().PlaySound(ContactSounds, transform.position);
            }
            if (WatterContact.InContact > 0)
            {
                // Knockback uses InitialImpuls, which sets velocity to five times the vector: 150
                // up in water and 300 up elsewhere, then fades at rate 30.
                AddForce(Vector2.up * 30f, 30f, ForceField.Impact.InitialImpuls, 0);
            }
            else
            {
                AddForce(Vector2.up * 60f, 30f, ForceField.Impact.InitialImpuls, 0);
            }
            IsJumping = true;
            CanLand = true;
            return;
        }
        // A death point more than 50 units away is replaced by the player's position, in Robot
        // form only.
        if (Vector3.Magnitude(transform.position - pos) > 50f && PlayerStates.Instance.ActualForm == PlayerStates.Type.Robot)
        {
            pos = transform.position;
        }
        // On negative difficulty these kinds request -10 hearts and clear protection. The block
        // below then also applies -1, so they request 11 hearts in total.
        if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty < 0 && (killedBy == PlayerStates.Kill.InstantDeath || killedBy == PlayerStates.Kill.FallDown || killedBy == PlayerStates.Kill.QuickRestart))
        {
            ProtectedFromDeath = false;
            Main.Get().IngameBarInstance.AddHeart(-10, false);

            Helper.Log("InstantDeath: " + killedBy.ToString());
        }
        // A protected hit on negative difficulty falls to the else branch, where neither
        // difficulty check matches, so it has no effect.
        if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty < 0 && !ProtectedFromDeath)
        {
            ProtectedFromDeath = true;
            ActualProtectedTime = 0f;
            Main.Get().IngameBarInstance.AddHeart(-1, false);
            if (PlayerStates.Instance.ActualForm == PlayerStates.Type.Robot && killedBy != PlayerStates.Kill.QuickRestart && killedBy != PlayerStates.Kill.FallDown)
            {
                //play impact particle
                GameObject impactParticle = Instantiate(ImpactPrefab, transform);
                Destroy(impactParticle, 1);
                impactParticle.transform.position = transform.position;
                //play sound
                MusicJukebox.Get().PlaySound(ContactSounds, transform.position);
            }
            if (Main.Get().IngameBarInstance.GetHeats() <= 0)
            {
                allowKill = true;
            }
            else
            {
                if (PlayerStates.Instance.ActualForm == PlayerStates.Type.Robot)
                {
                    if (WatterContact.InContact > 0)
                    {
                        AddForce(Vector2.up * 30f, 30f, ForceField.Impact.InitialImpuls, 0);
                    }
                    else
                    {
                        AddForce(Vector2.up * 60f, 30f, ForceField.Impact.InitialImpuls, 0);
                    }
                    IsJumping = true;
                    CanLand = true;
                }
                if (killedBy != PlayerStates.Kill.FallDown)
                {
                    //move camera
                    Main.Get().MainCamera.ShakeCamera(5, true, true);
                }
            }
        }
        else
        {
            if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty == 0)
            {
                allowKill = true;
            }
            else if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty == 1)
            {
                allowKill = true;
                // Saves right away so the lost heart stays in the save slot.
                Main.Get().IngameBarInstance.AddHeart(-1, false);
                SaveManager.Instance.Save(true);
            }
        }

        if (allowKill)
        {
            Helper.Log("Killing Player");
            if (energyScript != null)
            {
                energyScript.PlayerRB.velocity = Vector2.zero;
                GameObject destroyParticle = Instantiate(energyScript.DeathPrefab, LevelDefinitionScript.transform);
                destroyParticle.transform.position = pos;
                Destroy(energyScript.gameObject, .5f);
            }
            if (rocketScript != null)
            {
                ProjectileImpactAnim destroyParticle = Instantiate(rocketScript.ExplosionPrefab, LevelDefinitionScript.transform);
                destroyParticle.transform.position = pos;
                destroyParticle.InitImpact();
                rocketScript.gameObject.SetActive(false);
            }

            // Cutscene blocks further hits and input until the level restarts.
            Cutscene = true;
            // StartCoroutine needs an active GameObject, so the object is activated before the
            // death coroutine starts.
            gameObject.SetActive(true);
            ShowPlayer(false, true);

            StartCoroutine(KillPlayerAnimation(killedBy, pos));
        }
    }

    /// <summary>
    /// Clears every trigger parameter so that a trigger queued for an earlier state cannot fire
    /// after the new one.
    /// </summary>
    void ResetTriggers()
    {
        foreach (AnimatorControllerParameter parameter in PlayerAnimator.parameters)
        {
            if (parameter.type == AnimatorControllerParameterType.Trigger)
            {
                PlayerAnimator.ResetTrigger(parameter.name);
            }
        }
    }

    /// <summary>
    /// A trigger is sent only when the state changes, unless force is set. Force replays the
    /// current animation, for example a second jump while already in Jump.
    /// </summary>
    public void PlayAnimTriggers(AnimStates newState, bool force)
    {
        if (AnimState != newState || force)
        {
            AnimState = newState;
            ResetTriggers();

            switch (AnimState)
            {
                case AnimStates.Idle:
                    {
                        PlayerAnimator.SetTrigger("Idle");
                        break;
                    }
                case AnimStates.Run:
                    {
                        PlayerAnimator.SetTrigger("Run");
                        break;
                    }
                case AnimStates.FreeFall:
                    {
                        PlayerAnimator.SetTrigger("FreeFall");
                        break;
                    }
                case AnimStates.Jump:
                    {
                        PlayerAnimator.SetTrigger("Jump");
                        break;
                    }
                case AnimStates.Ladder:
                    {
                        PlayerAnimator.SetTrigger("Ladder");
                        break;
                    }
                case AnimStates.CrunchRun:
                    {
                        PlayerAnimator.SetTrigger("CrunchRun");
                        break;
                    }
                case AnimStates.CrunchIdle:
                    {
                        PlayerAnimator.SetTrigger("CrunchIdle");
                        break;
                    }
                case AnimStates.Climbing:
                    {
                        PlayerAnimator.SetTrigger("Climbing");
                        break;
                    }
                case AnimStates.SwimmingIdle:
                    {
                        PlayerAnimator.SetTrigger("SwimmingIdle");
                        break;
                    }
                case AnimStates.DoubleJump:
                    {
                        PlayerAnimator.SetTrigger("DoubleJump");
                        break;
                    }
                case AnimStates.Dash:
                    {
                        PlayerAnimator.SetTrigger("Dash");
                        break;
                    }
                case AnimStates.Dance:
                    {
                        PlayerAnimator.SetTrigger("Dance");
                        break;
                    }
                default: break;
            }
        }
    }

    /// <summary>
    /// During the active dash phase it returns only the facing sign (±1), leaving the motion to the
    /// dash vector. Otherwise the smoothing moves 10 × fixedDeltaTime of the way each call: at a
    /// 0.02 s step a held 1 gives 0.2, 0.36, 0.49 and so on. The result is scaled by 100 in the air
    /// and 110 on the ground. Each call advances the smoothing, and SetPlayerStates calls it a
    /// second time in the same step.
    /// </summary>
    float GetXJoypad()
    {
        float r = 0;
        if (ActualDashTime > DashTimeLimit)
        {
            return transform.localScale.x;
        }
        //smooth slide
        if (Mathf.Abs(joypad.x) > 0)
        {
            approximatedJoypadX = Mathf.Lerp(approximatedJoypadX, joypad.x, 10f * Time.fixedDeltaTime);
        }
        else
        {
            approximatedJoypadX = joypad.x;
        }

        if (GroundContact.InContact <= 0)
        {
            r = approximatedJoypadX * 100;
        }
        else
        {
            r = approximatedJoypadX * 110;
            // Crouching is updated only on the ground, so it keeps its last value while airborne.
            if (joypad.y < -0.7f)
            {
                Crunching = true;
            }
            else
            {
                Crunching = false;
            }
        }

        return r;
    }

    /// <summary>
    /// Proportional pull toward the ladder's x: 2 units off gives 40 units/s toward it, shrinking
    /// as the player lines up.
    /// </summary>
    float RoundToLadder()
    {
        Vector3 pos = PlayerRB.transform.position;
        pos.x = LadderContact.ParentContactPosition.x;
        return (pos.x - PlayerRB.transform.position.x) * 20;
    }

    /// <summary>
    /// Fixed climbing speed of ±90, or 0 for input of 0.2 or less.
    /// </summary>
    float LadderYMovement()
    {
        float r = 0f;
        if (Mathf.Abs(joypad.y) > 0.2f)
        {
            r = Mathf.Sign(joypad.y) * 90;
        }
        return r;
    }

    /// <summary>
    /// Swimming. A splash spawns on the first water step (while the state is not yet SwimmingIdle).
    /// Gravity drops to 0.6, the animator speed and bubble rate follow the speed, falling is capped
    /// at 60, and horizontal speed is 0.75 of normal. This path does not check CanPressJumpAgain,
    /// so a held jump calls a half-strength jump (115 up) every step.
    /// </summary>
    void WaterRbMovement(float deltaTime)
    {
        if (AnimState != AnimStates.SwimmingIdle)
        {
            GameObject impactWater = Instantiate(ParticleWaterImpactPrefab);
            impactWater.transform.position = transform.position;
            Destroy(impactWater, 1);
        }

        PlayAnimTriggers(AnimStates.SwimmingIdle, false);
        if (PressedJump)
        {
            Jump(false, .5f, false);
        }
        PlayerRB.gravityScale = 0.6f;
        Vector2 AddVelocity = PlayerRB.velocity;
        PlayerAnimator.SetFloat("X", (AddVelocity.magnitude / 100f) + 0.5f);
        SetBubbleParticleEmission((AddVelocity.magnitude / 20f) + 1f);
        AddVelocity.y -= deltaTime * 0.6f;

        //Clamp y
        if (AddVelocity.y < -60)
        {
            AddVelocity.y = -60;
        }

        AddVelocity.x = GetXJoypad() * 0.75f;

        PlayerRB.velocity = AddVelocity;
        RotateCharacter();
        // Turns the sprite a fraction of the way toward the direction of movement each step (5 ×
        // deltaTime, about 0.1 at a 0.02 s step), flipped by facing.
        PlayerAnimator.transform.rotation = Quaternion.Slerp(transform.rotation, Helper.Get2DRotationFromVector(PlayerRB.velocity.normalized * transform.localScale.x, 0f), deltaTime * 5f);
    }

    /// <summary>
    /// Picks the base velocity: ladder, climbing surface, platform, ground or air. It then zeroes
    /// vertical speed during a dash, caps the fall at 180 off platforms, and applies it.
    /// SetPlayerStates then adds forces and dash motion on top. Nothing moves once the level-finish
    /// animation is showing.
    /// </summary>
    void PlayerRbMovement(float deltaTime)
    {
        if (IsFinishedLevelAnimationShown)
        {
            return;
        }

        if (WatterContact.InContact > 0)
        {
            WaterRbMovement(deltaTime);
            return;
        }
        else
        {
            // First step out of water: restores normal gravity and rotation, pops the player out
            // with a 1.1-strength jump (253 up) and re-enables the double jump.
            if (AnimState == AnimStates.SwimmingIdle)
            {
                PlayerRB.gravityScale = 1f;
                PlayerAnimator.transform.localEulerAngles = Vector3.zero;
                PlayAnimTriggers(AnimStates.Jump, false);
                //output water
                GameObject outWater = Instantiate(ParticleWaterOutPrefab);
                outWater.transform.position = transform.position;
                Destroy(outWater, 1f);
                SetBubbleParticleEmission(0f);
                Jump(false, 1.1f);
                CanPressDoubleJump = true;
                PressedDoubleJump = false;
                PerformedDoubleJump = false;
            }
        }

        // Starts at zero so the ladder branches leave any axis they do not set at 0.
        Vector2 AddVelocity = Vector2.zero;

        CheckEndLevel();

        Rigidbody2D parentRB = null;

        // Only a parent with a Rigidbody2D counts as a moving platform.
        if (transform.parent != null)
        {
            parentRB = transform.parent.GetComponent<Rigidbody2D>();
        }
        if (parentRB != null)
        {
            LastParentVelocity = parentRB.velocity;

            //if on platform who jump downs and player rigidbody jumps back up, set player rb position y
            if (ActualParentVelocity.y > 0 && AddVelocity.y < 150 && parentRB.velocity.y == 0 && GroundContact.InContact > 0)
            {
                // Puts the player back at last step's height and clears vertical speed, so the
                // player does not fly up off the stopped platform.
                Vector2 newPos = PlayerRB.position;
                newPos.y = LastPosition.y;
                PlayerRB.MovePosition(newPos);
                AddVelocity.y = 0;
            }

            ActualParentVelocity = parentRB.velocity;
        }
        else
        {
            ActualParentVelocity = Vector2.zero;
            LastParentVelocity = Vector2.zero;
        }

        // The timer is full only on the first step of ladder contact. It then records the
        // direction of travel on entry, up or down by the sign of the current vertical speed.
        if (ActualEnteringLadderTime == EnteringLadderTime)
        {
            if (LadderContact.InContact > 0 && LadderContact.Tag == "Ladder")
            {
                EnteringLadderVelocity = Vector2.zero;
                EnteringLadderVelocity.y = Mathf.Sign(PlayerRB.velocity.y);
                EnteringLadder = true;
            }
        }
        ActualEnteringLadderTime -= Time.fixedDeltaTime;
        if (ActualEnteringLadderTime < 0)
        {
            ActualEnteringLadderTime = 0;
            EnteringLadder = false;
        }

        // On a ladder while standing on ground, the player walks freely; vertical input only
        // climbs if the tag is Ladder.
        if (LadderContact.InContact > 0 && GroundContact.InContact > 0 && !IsJumping)
        {
            if (LadderContact.Tag == "Ladder")
            {
                AddVelocity.y = LadderYMovement();
            }
            AddVelocity.x = GetXJoypad();
        }
        else if (LadderContact.InContact > 0 && !IsJumping)
        {
            // A climbing surface slides the player down at 30, faster when pushing down: full down
            // gives -30 - 150 = -180. The player is pulled in line with the surface.
            if (LadderContact.Tag == "Climbing")
            {
                if (joypad.y < 0f)
                {
                    AddVelocity.y = -30f + joypad.y * 150f;
                }
                else
                {
                    AddVelocity.y = -30f;
                }
                AddVelocity.x = RoundToLadder();
            }
            else
            {
                AddVelocity.x = RoundToLadder();
                if (ActualEnteringLadderTime == 0)
                {
                    AddVelocity.y = LadderYMovement();
                }
                else
                {
                    if (joypad.y >= 0)
                    {
                        // Entry momentum adds sign × remaining time × 200: ±60 on the first step,
                        // fading to 0 over 0.3 s. Pushing down ignores it.
                        AddVelocity.y = LadderYMovement() + EnteringLadderVelocity.y * ActualEnteringLadderTime * 200f;
                    }
                    else
                    {
                        AddVelocity.y = LadderYMovement();
                    }
                }
                //cancel dash upon entering ladder in jump
                ActualDashTime = 0f;
                // A vanish progress of 1 drops any additional force at once.
                ActualVanishTime = 1;
            }
        }
        else
        {
            // Refills the ladder entry timer while off ladders, unless an entry is still counting
            // down.
            if (!EnteringLadder)
            {
                ActualEnteringLadderTime = EnteringLadderTime;
            }

            // Starts from the current velocity, so gravity and earlier additions carry over
            // between steps.
            AddVelocity = PlayerRB.velocity;
            if (parentRB == null || GroundContact.InContact == 0 || IsJumping)
            {
                AddVelocity.x = GetXJoypad();
                if (!LongJump)
                {
                    if (AddVelocity.y > 0 && AdditionalForce.magnitude < 1f)
                    {
                        // Releasing jump damps rising speed by 8 × deltaTime of the way to 0 each
                        // step (16% at a 0.02 s step), unless an external force is active.
                        AddVelocity.y = Mathf.Lerp(AddVelocity.y, 0, deltaTime * 8f);
                    }
                }
                if (parentRB == null)
                {
                    if (GroundContact.InContact > 0 && !IsJumping)
                    {
                        if (PlayerRB.velocity.y < 0f)
                        {
                            // Grounded on static ground and moving down: speed is pinned at -60
                            // with gravity off.
                            AddVelocity.y = -60f;
                            PlayerRB.gravityScale = 0f;
                        }
                    }
                }
            }
            else
            {
                // Riding a platform adds its horizontal speed. Vertical speed matches the platform
                // when it descends, and is 10 lower when it rises or stands still, which keeps the
                // player pressed onto it.
                AddVelocity.x = GetXJoypad() + parentRB.velocity.x;
                if (parentRB.velocity.y < 0)
                {
                    AddVelocity.y = parentRB.velocity.y;
                }
                else
                {
                    AddVelocity.y = parentRB.velocity.y - 10;
                }
            }
        }
        // The active dash phase keeps the player level; the dash vector is added in
        // SetPlayerStates.
        if (ActualDashTime > DashTimeLimit)
        {
            AddVelocity.y = 0;
        }

        //remember last position
        LastPosition = PlayerRB.position;

        //finally clamp speed
        if (AddVelocity.y < -180 && parentRB == null)
        {
            AddVelocity.y = -180;
        }

        PlayerRB.velocity = AddVelocity;

        bool linked = false;
        if (parentRB != null)
        {
            linked = true;
        }

        // linked tells SetPlayerStates that the player rides a platform, which skips the
        // standing-still freeze.
        SetPlayerStates(deltaTime, linked);
    }

    private void FixedUpdate()
    {
        PlayerRbMovement(Time.fixedDeltaTime);
        //calculate play time if save file and level manager exists - only interactive level
        if (!Cutscene)
        {
            if (SaveManager.Instance != null)
            {
                // Play time is added straight to the save slot, only outside cutscenes, and
                // mirrored into PlayTime.
                SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].PlayingTime += Time.fixedDeltaTime;
                PlayTime = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].PlayingTime;
            }
        }
    }

    /// <summary>
    /// Applies an external push unless one of higher priority is active, and restores normal
    /// gravity. Every type except Zeroing re-allows a jump press, and every type re-enables the
    /// double jump.
    /// </summary>
    public void AddForce(Vector2 direction, float vanishTime, ForceField.Impact impactType, int priority)
    {
        if (priority < AdditionalForcePriority)
        {
            return;
        }
        AdditionalForcePriority = priority;
        PlayerRB.gravityScale = 1f;

        switch (impactType)
        {
            // Zeroing stops the body, replaces the force, cancels any dash, and blocks dash and
            // jump until the force has partly faded.
            case ForceField.Impact.Zeroing:
                ActualVanishTime = 0;
                AdditionalForceVanish = vanishTime;
                AdditionalForce = direction;
                PlayerRB.velocity = Vector2.zero;
                PlayAnimTriggers(AnimStates.Jump, false);
                IsJumping = true;
                ActualDashTime = 0;
                DashProtected = true;
                JumpProtected = true;
                CanPressDoubleJump = true;
                PressedDoubleJump = false;
                PerformedDoubleJump = false;
                break;
            case ForceField.Impact.Floating:
                // A Floating push replaces the current force only if it is at least as strong, so
                // a weak field does not cut short a stronger push. Velocity is not touched.
                if (direction.magnitude >= AdditionalForce.magnitude)
                {
                    ActualVanishTime = 0;
                    AdditionalForceVanish = vanishTime;
                    AdditionalForce = direction;
                }
                PlayAnimTriggers(AnimStates.Jump, false);
                CanPressDoubleJump = true;
                PerformedDoubleJump = false;
                CanPressJumpAgain = true;
                IsJumping = true;
                break;
            case ForceField.Impact.InitialImpuls:
                ActualVanishTime = 0;
                AdditionalForceVanish = vanishTime;
                AdditionalForce = direction;
                // Instant kick of five times the direction; the same vector then lingers as the
                // fading force.
                PlayerRB.velocity = direction * 5;
                PlayAnimTriggers(AnimStates.Jump, false);
                CanPressDoubleJump = true;
                PerformedDoubleJump = false;
                CanPressJumpAgain = true;
                IsJumping = true;
                break;
            default:
                AdditionalForce = direction;
                ActualVanishTime = 0;
                AdditionalForceVanish = vanishTime;
                CanPressDoubleJump = true;
                PerformedDoubleJump = false;
                CanPressJumpAgain = true;
                break;
        }
    }

    /// <summary>
    /// Activating restores the double jump. Deactivating revokes it only after two or more jumps.
    /// The indicator timer can only be raised, never lowered, and not during a cutscene.
    /// </summary>
    public void SetExtraJump(bool active, float time)
    {
        if (active)
        {
            CanPressDoubleJump = true;
            PerformedDoubleJump = false;
        }
        else
        {
            if (NumberOfJumps >= 2)
            {
                CanPressDoubleJump = false;
                PerformedDoubleJump = true;
            }
        }
        if (time >= ExtraJumpActualTime)
        {
            if (!Cutscene)
            {
                ExtraJumpActualTime = time;
            }
        }
    }

    public void AnimateExtraJumpIndicator()
    {
        //Do not count the time during a cutscene
        if (Cutscene)
        {
            ExtraJumpActualTime = 0;
        }
        // Counts down in rendered-frame time and stops at 0.
        ExtraJumpActualTime -= Time.deltaTime;
        if (ExtraJumpActualTime < 0)
        {
            ExtraJumpActualTime = 0;
        }

        // The indicator value is 1 - remaining / 2: it reads 0 with 2 s left, 0.5 with 1 s left
        // and 1 when the time has run out.
        ExtraJumpAnimator.SetFloat("Value", 1f - (ExtraJumpActualTime / ExtraJumpEnableTime));
    }

    void Jump(bool displayParticle = true, float intensity = 1f, bool sound = true)
    {
        // Counted on every call, including water jumps and jumps off ladders.
        NumberOfJumps++;

        if (displayParticle)
        {
            GameObject jumpParticle = Instantiate(ParticleJumpStartPrefab);
            jumpParticle.transform.position = transform.position;
            Destroy(jumpParticle, 1);
        }

        if (sound)
        {
            MusicJukebox.Get().PlaySound(JumpSounds, transform.position);
        }
        Vector2 AddVelocity = PlayerRB.velocity;
        //discard vertical velocity but allow transferring a little bit of the platform velocities
        //  before jump so as to allow (little) adjustments to the platform mechanics
        // Parents tagged DisableJumpBoost pass on no velocity, nor does a parent that was just left.
        if (LastParentVelocity.y > 0 && transform.parent != null && transform.parent.tag != "DisableJumpBoost")
        {
            AddVelocity.y = LastParentVelocity.y / 2f;
        }
        else
        {
            AddVelocity.y = 0f;
        }
        PlayerRB.velocity = AddVelocity;
        // Jump speed is 230 × intensity, plus any platform share: 115 for 0.5, 253 for 1.1, and
        // 250 for a full jump off a platform rising at 40.
        PlayerRB.velocity += Vector2.up * 230f * intensity;
        IsJumping = true;
        // Clearing CanLand stops this jump from landing before the player starts to fall.
        CanPressJumpAgain = false;
        CanLand = false;
        PlayerRB.gravityScale = 1f;
        ActualDashTime = 0;
        // Ends any dash and drops any remaining additional force.
        ActualVanishTime = 1;
    }

    /// <summary>
    /// Facing is a world-scale x of -1 for left and 1 for right. Other code reads
    /// transform.localScale.x as the facing sign.
    /// </summary>
    public void SwitchPosition(bool left)
    {
        if (left)
        {
            Helper.SetGlobalScale(PlayerRB.transform, new Vector3(-1f, 1f, 1f));
        }
        else
        {
            Helper.SetGlobalScale(PlayerRB.transform, new Vector3(1f, 1f, 1f));
        }
    }

    void JoypadSwitch()
    {
        // With no horizontal input the facing is left unchanged.
        if (joypad.x > 0f)
        {
            SwitchPosition(false);
        }
        else if (joypad.x < 0f)
        {
            SwitchPosition(true);
        }
    }

    /// <summary>
    /// A dash lock comes first. Off ladders, facing follows velocity during cutscenes and the first
    /// 0.1 s of a dash, and follows input otherwise. On ground or while jumping near a ladder, the
    /// same rules apply without the cutscene case. Hanging on a climbing surface, the player faces
    /// it, or turns away from it early in a dash. Hanging on a ladder, the player faces right.
    /// </summary>
    void RotateCharacter()
    {
        if (ForcedDashRotation)
        {
            if (ActualDashTime <= DashTimeLimit)
            {
                ForcedDashRotation = false;
            }
            else
            {
                return;
            }
        }
        if (LadderContact.InContact <= 0)
        {
            if (Cutscene || ActualDashTime > 0.4f)
            {
                if (PlayerRB.velocity.x > 0)
                {
                    SwitchPosition(false);
                }
                else if (PlayerRB.velocity.x < 0)
                {
                    SwitchPosition(true);
                }
            }
            else
            {
                JoypadSwitch();
            }
        }
        else
        {
            if (GroundContact.InContact > 0 || IsJumping)
            {
                if (ActualDashTime > 0.4f)
                {
                    if (PlayerRB.velocity.x > 0)
                    {
                        SwitchPosition(false);
                    }
                    else if (PlayerRB.velocity.x < 0)
                    {
                        SwitchPosition(true);
                    }
                }
                else
                {
                    JoypadSwitch();
                }
            }
            else
            {
                if (LadderContact.InContact > 0 && LadderContact.Tag == "Climbing")
                {
                    // The surface is on the player's left, so the player faces left, or faces
                    // right early in a dash so the dash leaves the surface.
                    if (LadderContact.ParentContactPosition.x < transform.position.x)
                    {
                        if (ActualDashTime <= .4)
                        {
                            SwitchPosition(true);
                        }
                        else
                        {
                            SwitchPosition(false);
                        }
                    }
                    else
                    {
                        if (ActualDashTime <= .4)
                        {
                            SwitchPosition(false);
                        }
                        else
                        {
                            SwitchPosition(true);
                        }
                    }
                }
                else
                {
                    SwitchPosition(false);
                }
            }
        }
    }

    /// <summary>
    /// Drives joypad.x toward the target at full speed. Arrival is when the sign of the remaining
    /// distance differs from the start sign, or the distance is exactly 0. The player is then
    /// snapped onto the target x and the target is cleared.
    /// </summary>
    void CutSceneManager()
    {
        if (GoToPositionIsSet())
        {
            //finish cutscene when reached or went past the target position
            if (Mathf.Sign(GoToPosition.x - transform.position.x) != Mathf.Sign(GoToDirection) || GoToPosition.x == transform.position.x)
            {
                transform.position = new Vector2(GoToPosition.x, transform.position.y);
                ResetGoToPosition();
                joypad.x = 0f;
                return;
            }
            if (transform.position.x > GoToPosition.x)
            {
                joypad.x = -1f;
            }
            if (transform.position.x <= GoToPosition.x)
            {
                joypad.x = 1f;
            }
        }
    }

    /// <summary>
    /// Runs after the base velocity is set. In order it sets the animator phase, toggles layer
    /// collision, arms landing, sets facing and places the ladder sensor. It then handles ladder,
    /// air and ground states and dash start, ticks the timers, and adds the fading force and dash
    /// motion. Finally it sends the chosen trigger, forced when canPressStateChange is set.
    /// </summary>
    void SetPlayerStates(float deltaTime, bool linked)
    {
        bool canPressStateChange = false;
        AnimStates updateState = AnimState;

        if (AnimState == AnimStates.Ladder)
        {
            // Animation phase from height, repeating every 32 units on ladders, 40 on climbing
            // surfaces and 16 elsewhere: y = 100 on a ladder gives 4 / 32 = 0.125. C# % keeps the
            // sign, so negative heights give negative values.
            PlayerAnimator.SetFloat("YLadder", Mathf.Round(transform.position.y) % 32 / 32f);
        }
        else if (AnimState == AnimStates.Climbing)
        {
            WallSlidingTime = 0.3f;
            PlayerAnimator.SetFloat("YLadder", Mathf.Round(transform.position.y) % 40 / 40f);
        }
        else
        {
            PlayerAnimator.SetFloat("YLadder", Mathf.Round(transform.position.y) % 16 / 16f);
        }

        if (Crunching && GroundContact.InContact > 0)
        {
            // Crouching on ground ignores collisions between the player layer and layer 29. They
            // come back once grounded without crouching, or in the air once gravity passes 1.3,
            // about 0.3 s after leaving the ground at gravity 1.
            Physics2D.IgnoreLayerCollision((int)PhysicsLayer.PLAYER, 29, true);
        }
        else
        {
            if (PlayerRB.gravityScale > 1.3f || GroundContact.InContact > 0)
            {
                Physics2D.IgnoreLayerCollision((int)PhysicsLayer.PLAYER, 29, false);
            }
        }

        // Landing is armed when falling, or when a rising platform carries the player up after
        // gravity has grown past 1.1.
        if (PlayerRB.velocity.y < 0f || (ActualParentVelocity.y > 0 && GroundContact.InContact > 0 && PlayerRB.gravityScale > 1.1f))
        {
            if (IsJumping)
            {
                if (!CanLand)
                {
                    CanLand = true;
                }
            }
        }

        RotateCharacter();

        bool playerLinkedLadder = false;
        // Moves the ladder sensor sideways with input, so it checks for a ladder or surface where
        // the player is steering. With no input on a ladder it sits at the centre.
        Vector2 ladderContactPos = LadderContact.transform.localPosition;
        if (LadderContact.Tag == "Climbing")
        {
            if (ActualDashTime > 0)
            {
                ladderContactPos.y = 0f;
                ladderContactPos.x = 4f;
            }
            else
            {
                ladderContactPos.y = 0f;
                ladderContactPos.x = joypad.x * 4f * transform.localScale.x;
            }
        }
        else if (LadderContact.Tag == "Ladder")
        {
            if (ActualDashTime > DashTimeLimit)
            {
                ladderContactPos = Vector2.zero;
                ladderContactPos.x = 4f * transform.localScale.x;
            }
            else
            {
                ladderContactPos = Vector2.zero;
                ladderContactPos.x = joypad.x * 4f * transform.localScale.x;
            }
        }
        else
        {
            ladderContactPos = Vector2.zero;
            ladderContactPos.x = 4f;
        }
        LadderContact.transform.localPosition = ladderContactPos;

        // Pushing up past the top of a ladder gives a small hop: an InitialImpuls of 13 gives 65
        // upward. Priority 1 keeps priority-0 forces from replacing it. Clearing
        // ParentContactPosition makes it fire once.
        if (LadderContact.ParentContactPosition != Vector2.zero
            && LadderContact.InContact <= 0
            && joypad.y > 0f
            && !IsJumping
            && GroundContact.InContact <= 0
            && LadderContact.Tag == "Ladder"
            && LadderContact.ParentContactPosition.y < transform.position.y)
        {
            LadderContact.ParentContactPosition = Vector2.zero;
            AddForce(Vector2.up * 13, .5f, ForceField.Impact.InitialImpuls, 1);
            updateState = AnimStates.Jump;
            IsJumping = true;
            PlayerRB.gravityScale = 0f;
            Helper.Log("Automatic Jump from Ladder");
        }
        else if (LadderContact.InContact > 0)
        {
            CanPressDoubleJump = true;
            PerformedDoubleJump = false;

            // Jumping off a ladder shows no dust particle, and the forced trigger replays the jump
            // animation.
            if (PressedJump && CanPressJumpAgain && !IsJumping)
            {
                Helper.Log("Jump From Ladder");
                Jump(false);
                updateState = AnimStates.Jump;
                canPressStateChange = true;
            }
            else if ((CanLand && IsJumping) || !IsJumping)
            {
                // The player attaches when landing or not jumping, but during a dash only if the
                // dash began off the ladder or is past its first 0.1 s. Attaching from such a dash
                // ends the dash.
                if (DashToLadder || ActualDashTime <= 0.4f)
                {
                    if (DashToLadder)
                    {
                        ActualDashTime = 0f;
                    }
                    PlayerRB.gravityScale = 0f;
                    IsJumping = false;
                    playerLinkedLadder = true;
                    if (LadderContact.Tag == "Climbing")
                    {
                        updateState = AnimStates.Climbing;
                    }
                    else
                    {
                        if (DashToLadder)
                        {
                            if (AnimState != AnimStates.Ladder && GroundContact.InContact <= 0)
                            {
                                // A dash into a ladder in mid-air snaps the player onto the
                                // ladder's x.
                                Vector2 parentPos = LadderContact.ParentContactPosition;
                                parentPos.y = PlayerRB.transform.position.y;
                                PlayerRB.MovePosition(parentPos);
                            }
                        }
                        updateState = AnimStates.Ladder;
                    }
                }
                canPressStateChange = true;
            }
        }
        else
        {
            if (PlayerRB.gravityScale < 1)
            {
                // Leaving a ladder restores any reduced gravity to 1.
                PlayerRB.gravityScale = 1f;
            }
        }

        // During ladder entry the player is treated as on the ladder, so gravity does not grow and
        // free fall does not start.
        if (EnteringLadder)
        {
            playerLinkedLadder = true;
        }

        if (GroundContact.InContact <= 0)
        {
            if (!playerLinkedLadder)
            {
                // Airborne gravity grows by 1 per second: 0.5 s after gravity 1 it is 1.5, which
                // makes falls speed up over time.
                PlayerRB.gravityScale += deltaTime;
                CanPressDoubleJump = true;
                if (!PressedJump)
                {
                    if (LongJump)
                    {
                        LongJump = false;
                    }
                }
            }
            if (PlayerRB.gravityScale > 1.1f)
            {
                // The player leaves the platform once gravity passes 1.1, about 0.1 s after
                // leaving it.
                if (transform.parent != null)
                {
                    transform.SetParent(null);
                }
            }

            WallSlidingTime -= deltaTime;
            if (WallSlidingTime < 0)
            {
                WallSlidingTime = 0;
            }

            if (PressedJump && CanPressJumpAgain && !IsJumping)
            {
                // A normal jump is still allowed in the air while gravity is below 1.2, that is
                // for about 0.2 s after walking off an edge without jumping.
                if (PlayerRB.gravityScale < 1.2f)
                {
                    if (ActualDashTime <= .15f && !JumpProtected)
                    {
                        Jump(false);
                        updateState = AnimStates.Jump;
                    }
                }
            }

            if (PressedDoubleJump && CanPressJumpAgain && !PerformedDoubleJump)
            {
                if (LadderContact.InContact <= 0)
                {
                    // A double jump needs no ladder contact, and the double-jump sensor must be
                    // clear unless the player is still rising.
                    if (DoubleJumpContact.InContact <= 0 || PlayerRB.velocity.y > 0)
                    {
                        if (ActualDashTime <= .15f && !JumpProtected)
                        {
                            if (WallSlidingTime > 0)
                            {
                                Jump(false);
                                updateState = AnimStates.Jump;
                            }
                            else
                            {
                                if (!JumpProtected)
                                {
                                    Jump(false);
                                    GameObject jumpParticle = Instantiate(ParticleJumpDoublePrefab);
                                    jumpParticle.transform.position = transform.position;
                                    Destroy(jumpParticle, 1);

                                    // Starts the jump trace at full strength; it fades to 0 over
                                    // 0.2 s below.
                                    JumpTraceIntensity = 4f;

                                    updateState = AnimStates.DoubleJump;
                                    PerformedDoubleJump = true;
                                    canPressStateChange = true;
                                }
                            }
                        }
                    }
                }
            }

            if (!IsJumping)
            {
                // Walking off an edge: once gravity reaches 1.1 the state becomes FreeFall and
                // counts as a jump, so landing plays the impact effects.
                if (PlayerRB.gravityScale >= 1.1f)
                {
                    if (!playerLinkedLadder)
                    {
                        Helper.Log("Going to free fall When gravity is larger than limit, CanLand: " + CanLand + ", Is Jumping: " + IsJumping + ", LadderContact = " + LadderContact.InContact);
                        IsJumping = true;
                        updateState = AnimStates.FreeFall;
                    }
                }
            }

            if (!IsJumping)
            {
                if (PlayerRB.velocity.y < 0f)
                {
                    if (!playerLinkedLadder)
                    {
                        Helper.Log("Free fall Anim State when going down, CanLand: " + CanLand + ", Is Jumping: " + IsJumping + ", LadderContact = " + LadderContact.InContact);
                        updateState = AnimStates.FreeFall;
                        ActualParentVelocity = Vector3.zero;
                        CanLand = true;
                    }
                }
            }
        }
        else
        {
            // The ladder tag is cleared on ground only when no ladder is touched, so a ladder
            // standing on the ground keeps its tag.
            if (LadderContact.InContact == 0)
            {
                LadderContact.Tag = "";
            }
            PlayerRB.gravityScale = 1f;
            // The double jump is locked while grounded; leaving the ground re-enables it.
            CanPressDoubleJump = false;
            PerformedDoubleJump = false;

            if (CanLand && IsJumping)
            {
                if (!Cutscene)
                {
                    // Impact effects play once per air phase and are skipped during cutscenes.
                    MusicJukebox.Get().PlaySound(ImpactSounds, transform.position);
                    GameObject jumpParticle = Instantiate(ParticleJumpImpactPrefab);
                    jumpParticle.transform.position = transform.position;
                    Destroy(jumpParticle, 1);
                }
                IsJumping = false;
                CanLand = false;
            }

            if (PressedJump)
            {
                if (GroundContact.InContact > 0)
                {
                    // While crouching on ground tagged FromTopCollider the jump is blocked.
                    if (!Crunching || GroundContact.Tag != "FromTopCollider")
                    {
                        if (CanPressJumpAgain)
                        {
                            if (ActualDashTime <= .15f && !JumpProtected)
                            {
                                Jump(true);
                                updateState = AnimStates.Jump;
                                canPressStateChange = true;
                            }
                        }
                    }
                }
            }

            if (!IsJumping)
            {
                // Walk states and the jump count reset only once the dash is almost over.
                if (ActualDashTime <= .15f)
                {
                    NumberOfJumps = 0;

                    updateState = GetWalkState();
                }
            }
        }

        // A dash needs a fresh press, no running dash and no Zeroing protection. On a climbing
        // surface it faces and launches away from the surface. On a ladder in the Ladder state it
        // follows the stick sign, and Mathf.Sign(0) is 1, so no input dashes right. Otherwise it
        // uses the current facing. Velocity and gravity drop to 0, and the dash counts as a jump
        // when started in the air.
        if (PressedDash)
        {
            if (CanPressDashAgain)
            {
                if (ActualDashTime <= 0)
                {
                    if (!DashProtected)
                    {
                        CanPressDashAgain = false;
                        ActualDashTime = 0.5f;
                        JumpTraceIntensity = 0f;
                        ForcedDashRotation = true;
                        if (LadderContact.InContact <= 0)
                        {
                            ActualDashVector = new Vector2(transform.localScale.x, 0) * 400f;
                            if (transform.localScale.x > 0f)
                            {
                                SwitchPosition(false);
                            }
                            else
                            {
                                SwitchPosition(true);
                            }
                        }
                        else if (LadderContact.Tag == "Climbing")
                        {
                            if (transform.localScale.x > 0f)
                            {
                                SwitchPosition(true);
                            }
                            else
                            {
                                SwitchPosition(false);
                            }
                            ActualDashVector = new Vector2(transform.localScale.x, 0) * 400f;
                            // Moves the sensor 10 units out so it leaves the surface the dash is
                            // pushing off from.
                            LadderContact.transform.localPosition = new Vector2(10, 0f);
                        }
                        else
                        {
                            if (AnimState == AnimStates.Ladder)
                            {
                                ActualDashVector = new Vector2(Mathf.Sign(joypad.x), 0) * 400f;
                            }
                            else
                            {
                                ActualDashVector = new Vector2(transform.localScale.x, 0) * 400f;
                            }
                            if (ActualDashVector.x > 0f)
                            {
                                SwitchPosition(false);
                            }
                            else
                            {
                                SwitchPosition(true);
                            }
                        }
                        IsJumping = false;
                        updateState = AnimStates.Dash;
                        PlayerRB.velocity = Vector2.zero;
                        PlayerRB.gravityScale = 0f;
                        canPressStateChange = true;

                        if (GroundContact.InContact <= 0)
                        {
                            IsJumping = true;
                            CanLand = true;
                        }
                        if (LadderContact.InContact > 0)
                        {
                            DashToLadder = false;
                        }
                        else
                        {
                            // Only a dash started off a ladder may snap onto one.
                            DashToLadder = true;
                        }

                        GameObject dashParticle = Instantiate(ParticleDashStartPrefab, transform);
                        // The start particle is reparented to the level so it stays where the dash
                        // began; the ghost stays on the sprite.
                        dashParticle.transform.parent = LevelDefinitionScript.transform;
                        Destroy(dashParticle, 1);

                        GameObject dashGhostParticle = Instantiate(ParticleDashGhostPrefab, PlayerSprite.transform);
                        dashGhostParticle.transform.localScale = transform.lossyScale;
                        Destroy(dashGhostParticle, 1);
                    }
                }
            }
        }

        if (WallContact.InContact > 0)
        {
            if (ActualDashTime > 0)
            {
                // Touching a wall near the end of a dash raises gravity to 2. During the active
                // phase the dash code below sets gravity back to 0.
                PlayerRB.gravityScale = 2;
            }
        }

        SetJumpTraceParticles(JumpTraceIntensity);
        JumpTraceIntensity -= deltaTime * 20f;
        if (JumpTraceIntensity < 0)
        {
            JumpTraceIntensity = 0;
        }

        SetWalkTime();

        if (!linked)
        {
            // Standing on static ground with no input freezes the body and turns gravity off.
            // Platforms skip this because their movement is carried through velocity.
            if (GroundContact.InContact > 0 && Mathf.Abs(GetXJoypad()) < .1f && !IsJumping && !playerLinkedLadder)
            {
                PlayerRB.velocity = Vector2.zero;
                PlayerRB.gravityScale = 0f;
            }
        }

        ActualDashTime -= deltaTime;
        if (ActualDashTime < 0)
        {
            ActualDashTime = 0;
        }

        // At a 0.02 s step and rate 2, progress rises 0.04 per step.
        ActualVanishTime += deltaTime * AdditionalForceVanish;
        if (ActualVanishTime > 1)
        {
            ActualVanishTime = 1;
            AdditionalForcePriority = -1;
            DashProtected = false;
            JumpProtected = false;
        }

        // The ratio is vanish progress divided by the vanish rate, not a share of the vanish time.
        // With a vanish of 2, dash protection clears once ActualVanishTime reaches 0.6 and jump
        // protection once it reaches 0.8. Above a rate of 2.5 both clear only when the force has
        // fully vanished.
        if ((ActualVanishTime / AdditionalForceVanish) >= 0.3f)
        {
            DashProtected = false;
        }
        if ((ActualVanishTime / AdditionalForceVanish) >= 0.4f)
        {
            JumpProtected = false;
        }

        // Lerp by the progress, taken every step, multiplies the force by (1 - progress) each
        // time. At rate 2 that is ×0.96, then ×0.92, so it falls faster than linearly and is zero
        // at 1.
        AdditionalForce = Vector2.Lerp(AdditionalForce, Vector2.zero, ActualVanishTime);

        Vector2 DashVector = Vector2.zero;
        if (ActualDashTime > DashTimeLimit)
        {
            // Dash speed scales with the time left: 0.48 left gives 400 × 0.48 × 2 = 384, and 0.21
            // left gives 168.
            DashVector = ActualDashVector * ActualDashTime;
            PlayerRB.gravityScale = 0;
        }

        // The airborne branch of PlayerRbMovement starts from this velocity on the next step, so
        // the force added here builds up over steps until it fades.
        PlayerRB.velocity = PlayerRB.velocity + AdditionalForce + DashVector * 2;

        PlayAnimTriggers(updateState, canPressStateChange);
    }

    void SetCameraShift()
    {
    }

    void Update()
    {
        // In the other forms their own DeathProtection counts the time.
        if (ProtectedFromDeath && PlayerVisible && PlayerStates.Instance.ActualForm == PlayerStates.Type.Robot)
        {
            ActualProtectedTime += Time.deltaTime;
            if (Mathf.Sin(ActualProtectedTime * 50) < 0f)
            {
                ShowPlayer(false, false);
            }
            else
            {
                ShowPlayer(true, false);
            }
            if (ActualProtectedTime >= ProtectedTime)
            {
                ProtectedFromDeath = false;
            }
        }
        else
        {
            if (PlayerVisible)
            {
                ShowPlayer(true, false);
            }
        }

        AnimateExtraJumpIndicator();
        SetCameraShift();
        // During cutscenes the walk logic replaces input entirely.
        if (Cutscene)
        {
            CutSceneManager();
            return;
        }

        SetControlValues();
    }

    float ActualWalkTime;
    /// <summary>
    /// Walk-cycle phase from 0 to 1 sent to the animator. The rate is speed / 90, clamped to 0.5..1
    /// and scaled by 1.1. At 45 or slower a cycle takes about 1.8 s; at 90 or faster about 0.91 s.
    /// </summary>
    void SetWalkTime()
    {
        float speedMagnitude = Mathf.Abs(PlayerRB.velocity.x / 90);

        // legs speed stays between 0.5 and 1
        if (speedMagnitude > 1.0f)
            speedMagnitude = 1f;
        else if (speedMagnitude < 0.5f)
            speedMagnitude = 0.5f;

        ActualWalkTime += speedMagnitude * Time.fixedDeltaTime * 1.1f;
        if (ActualWalkTime > 1)
        {
            ActualWalkTime -= 1;
        }

        PlayerAnimator.SetFloat("X", ActualWalkTime);
    }

    /// <summary>
    /// Any non-zero horizontal input counts as running. Crouching comes from the flag GetXJoypad
    /// updates.
    /// </summary>
    AnimStates GetWalkState()
    {
        AnimStates r = AnimState;
        if (joypad.x != 0)
        {
            if (Crunching)
            {
                r = AnimStates.CrunchRun;
            }
            else
            {
                r = AnimStates.Run;
            }
        }
        else
        {
            if (Crunching)
            {
                r = AnimStates.CrunchIdle;
            }
            else
            {
                r = AnimStates.Idle;
            }
        }

        return r;
    }

    /// <summary>
    /// Polled every frame outside cutscenes. While paused, in another form or hidden it returns
    /// early, leaving joypad and the pressed flags at their last values.
    /// </summary>
    void SetControlValues()
    {
        //Exit
        if (Main.Get().CancelWasPressed)
        {
            if (!Main.Get().Pause && !Main.Get().ConfirmationDialogInstance.isActiveAndEnabled && !Main.Get().SettingsInstance.isActiveAndEnabled && !Main.Get().RedefineKeysInstance.isActiveAndEnabled)
            {
                // Clears the cancel flag so that one press opens one pause dialog.
                Main.Get().CancelWasPressed = false;
                Main.Get().PauseGame(true);
                Main.Get().ConfirmationDialogInstance.ShowDialog(MenuType.ID.GamePause);
            }
        }
        //Fail Safe
        if (Main.Get().Pause || PlayerStates.Instance.ActualForm != PlayerStates.Type.Robot || !PlayerVisible)
        {
            return;
        }

        //Restart
        if (Main.Get().InputAdapter.actions.RestartLevel.WasPressed)
        {
            //por si es el nivel demo, no dejar q funcione la restart
            if (!Main.Get().Pause && !Main.Get().ConfirmationDialogInstance.isActiveAndEnabled && !Main.Get().SettingsInstance.isActiveAndEnabled && !Main.Get().RedefineKeysInstance.isActiveAndEnabled && Main.Get().ActualLevelId > 0)
            {
                // Quick restart is refused while menus are open and on levels with id 0 or below.
                KillPlayer(PlayerStates.Kill.QuickRestart, transform.position);
            }
        }

        //Left & Right
        InControl.InputDevice device = InControl.InputManager.ActiveDevice;
        joypad.x = device.LeftStickX.Value;
        joypad.y = device.LeftStickY.Value;
        if (Mathf.Abs(joypad.x) >= 0.5)
        {
            // Once the stick is at least half over, x takes the full stick length with its sign,
            // capped at 1. A stick at (0.6, 0.6) gives x ≈ 0.85.
            joypad.x = Mathf.Sign(joypad.x) * joypad.magnitude;
            if (Mathf.Abs(joypad.x) > 1)
            {
                joypad.x = Mathf.Sign(joypad.x);
            }
        }
        // Digital directions are read only when the stick is fully centred.
        if (joypad.magnitude == 0)
        {
            joypad = Vector2.zero;
            if (Main.Get().InputAdapter.actions.Left.IsPressed)
            {
                joypad.x = -1;
            }
            if (Main.Get().InputAdapter.actions.Right.IsPressed)
            {
                joypad.x = 1;
            }
            if (Main.Get().InputAdapter.actions.Up.IsPressed)
            {
                joypad.y = 1;
            }
            if (Main.Get().InputAdapter.actions.Down.IsPressed)
            {
                joypad.y = -1;
            }
        }
        if (Mathf.Abs(joypad.y) < 0.5f)
        {
            joypad.y = 0;
        }
        if (Mathf.Abs(joypad.x) < .2)
        {
            joypad.x = 0;
        }

        //Jumps
        if (Main.Get().InputAdapter.actions.Jump.IsPressed)
        {
            PressedJump = true;
            // A double-jump press counts only while the double jump is available and unlocked.
            if (CanPressDoubleJump && AbilityDoubleJump)
            {
                PressedDoubleJump = true;
            }
            LongJump = true;
        }
        if (!Main.Get().InputAdapter.actions.Jump.IsPressed)
        {
            PressedJump = false;
            // Releasing jump re-arms the next press, and brings back the double jump if it was not
            // used in this air phase.
            CanPressJumpAgain = true;
            PressedDoubleJump = false;
            if (!PerformedDoubleJump && AbilityDoubleJump)
            {
                CanPressDoubleJump = true;
            }
        }

        if (Main.Get().InputAdapter.actions.Dash.IsPressed && AbilityDash)
        {
            PressedDash = true;
        }

        // Without the dash ability, PressedDash is never changed here.
        if (!Main.Get().InputAdapter.actions.Dash.IsPressed && AbilityDash)
        {
            PressedDash = false;
            CanPressDashAgain = true;
        }
    }
}
